/*
 * Holds the live keyboard state: raw byte frames queued in KeyboardCollection are polled by a
 * dispatcher timer, and the newest frame is decoded against the Keyboard XML node into key colours
 * and streaming-option texts. The view fills KeyDictionary and DevDictionary and hands over
 * KeyboardNode when it draws; the tick looks entries up by the same keys, so every key must be
 * drawn before a frame is decoded. StopKeyboard stops the timer and resets all keys and values.
 * One shared instance lives in the static keyboardModel field.
 */
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using static BackEnd.Constants;
using BackEnd;
using static CommonModule.CommonFunctions;
using static CommonModule.ICModel;
using CommonModule;

namespace KeyboardModule;

public class KeyboardModel:INotifyPropertyChanged
{
	public DeviceWrapper RPi;

	private bool _doKeyScanning = true;

	public event PropertyChangedEventHandler? PropertyChanged;
	protected virtual void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public bool DoKeyScanning
	{
		get { return _doKeyScanning; }
		set
		{
			_doKeyScanning = value;
			OnPropertyChanged(nameof(DoKeyScanning));
		}
	}

	/// <summary>
	/// Only the constructor sets this, from the child count of the Devices node.
	/// </summary>
	public int AmountOfDevices { get; set; }

	private Visibility _engineeringbuttonvisibility = Visibility.Collapsed;
	/// <summary>
	/// Each entry is one raw input frame; a frame must be long enough for every ByteIndex the keys
	/// and streaming options read.
	/// </summary>
	public ConcurrentQueue<List<Byte>> KeyboardCollection = new();
	/// <summary>
	/// Keyed "ByteIndex-BitIndex", e.g. byte 2 bit 5 gives "2-5"; one dictionary holds the keys of
	/// all devices.
	/// </summary>
	public Dictionary<string,SingleKeyModel> KeyDictionary = new();
	/// <summary>
	/// Keyed by device position as text, "0", "1" and so on, in document order of the Devices
	/// children.
	/// </summary>
	public Dictionary<string, SingleDeviceModel> DevDictionary = new();

	public Visibility EngineeringButtonVisibility
	{
		get { return _engineeringbuttonvisibility; }
		set { _engineeringbuttonvisibility = value; OnPropertyChanged(nameof(EngineeringButtonVisibility)); }
	}

	private DispatcherTimer _keyScanTimer = new();
	private DispatcherTimer _keyboardTimer = new();
	/// <summary>The node the keys were last drawn from; the view hands it over when it draws.</summary>
	public XmlNode KeyboardNode;
	/// <summary>
	/// Shared instance the view binds to and fills; its constructor runs on first use of the class,
	/// so CurrentIC should be loaded by then.
	/// </summary>
	public static KeyboardModel keyboardModel = new();
	
	/// <summary>
	/// Any failure here, such as no current IC or no Devices child, is swallowed, leaving
	/// KeyboardNode null or AmountOfDevices at 0.
	/// </summary>
	public KeyboardModel()
	{
		try
		{
			KeyboardNode = ICModel.CurrentIC.ICDocument?.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");

			if (KeyboardNode != null)
			{
				AmountOfDevices = KeyboardNode.SelectSingleNode("Devices").ChildNodes.Count;
			}
		}
		catch
		{
		}
	}

	public void StopKeyScanning()
	{
		_keyScanTimer.Stop();
	}
	public void StartKeyboard()
	{
		// KeyScanRefreshRate is used as the interval in milliseconds.
		_keyboardTimer.Interval = new TimeSpan(0, 0, 0, 0, ICModel.CurrentIC.KeyScanRefreshRate);
		_keyboardTimer.Tick += KeyboardTimer_Tick;
		_keyboardTimer.Start();
	}

	/// <summary>
	/// Dequeues exactly the frames counted at the start of the tick and decodes only the last one,
	/// so older frames are dropped; frames queued during the loop wait for the next tick.
	/// </summary>
	private void KeyboardTimer_Tick(object? sender, EventArgs e)
	{
			int Count = KeyboardCollection.Count;

			if (Count == 0) return;

			for (int i = 0; i < Count; i++)
			{
				List<Byte> input = new();

			// Only grab the last one for nows
				if (KeyboardCollection.TryDequeue(out input))
				{
					// An empty last frame is discarded without touching the display.
					if (i == Count - 1 && input.Count != 0)
					{
						// Counts devices in document order, matching the DevDictionary keys the
						// view created.
						int devNumber = 0;
						// For all devices
						foreach (XmlNode device in KeyboardNode.SelectSingleNode("Devices").ChildNodes)
						{
							// First looping trough all keys
							foreach(XmlNode key in device.SelectSingleNode("Keys").ChildNodes)
							{
								// if the key is pressed 
								if (CommonFunctions.IsBitSet(input[int.Parse(key.Attributes["ByteIndex"].Value)], int.Parse(key.Attributes["BitIndex"].Value)))
								{
									KeyDictionary[key.Attributes["ByteIndex"].Value + "-" + key.Attributes["BitIndex"].Value].BackgroundColor = Brushes.LightBlue;
								}
								else
								{
									KeyDictionary[key.Attributes["ByteIndex"].Value + "-" + key.Attributes["BitIndex"].Value].BackgroundColor = (SolidColorBrush)Application.Current.Resources["Color_ObvevoBlue"];
								}
							}

						// The option's position under DeviceStreamingOptions, the same slot the
						// view bound as counter - 1.
						int valueindex = 0;
						// One loop trough all streaming options to get the bits
						foreach (XmlNode streamoption in device.SelectSingleNode("DeviceStreamingOptions").ChildNodes)
						{
							string? signedvalue = streamoption.Attributes["SignedValue"]?.Value;
							string? endian = streamoption.Attributes["Endian"]?.Value;
							// Missing SignedValue and Endian attributes default to "false" and
							// "little".
							var value = CommonFunctions.CalculateValueFromBytes(input, streamoption.Attributes["ByteIndex"].Value, signedvalue ?? "false", endian ?? "little");

							// Only options displayed as bool (the default, compared
							// case-insensitively) are written; other options keep their slot index
							// but are left untouched.
							if ((streamoption.Attributes["Display"]?.Value ?? "bool").ToLower() == "bool")
							{
								// The computed value is narrowed to a byte before BitIndex is
								// tested.
								if (IsBitSet((byte)value, int.Parse(streamoption.Attributes["BitIndex"].Value)) == true)
								{
										keyboardModel.DevDictionary[$"{devNumber}"].CustomStreamingDisplayValues[valueindex] = "true";
								}
								else
								{
									keyboardModel.DevDictionary[$"{devNumber}"].CustomStreamingDisplayValues[valueindex] = "false";
								}
							}
							valueindex++;
						}
						devNumber++;
							}
					}
				}
			}
	}
	/// <summary>
	/// Stops the tick and returns every key to the idle brush and every streaming slot to "false",
	/// whatever its display type.
	/// </summary>
	public void StopKeyboard()
	{
		_keyboardTimer.Stop();

		foreach (var pair in KeyDictionary)
		{
			pair.Value.BackgroundColor = (SolidColorBrush)Application.Current.Resources["Color_ObvevoBlue"];
		}

		foreach (var pair in DevDictionary)
		{
			for (int i = 0; i < pair.Value.CustomStreamingDisplayValues.Count; i++)
			{
				pair.Value.CustomStreamingDisplayValues[i] = "false";
			}
		}
	}
}
