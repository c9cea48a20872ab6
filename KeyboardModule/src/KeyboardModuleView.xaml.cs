/*
 * Builds the keyboard UI from the IC document's /IC/Modules/Keyboard node: each device gets a
 * SingleDeviceControl in SettingsPanel listing its streaming options, and each key becomes a
 * KeyControl placed on MainCanvas. Every value text and key border is bound to an entry added to
 * the shared KeyboardModel's DevDictionary or KeyDictionary, which the model's timer later
 * updates. Drawing happens once, on first load or when the draw event is published; the done flag
 * blocks repeats until ReloadButton re-reads the file, clears everything and redraws.
 */
using CommonModule;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using static CommonModule.CommonFunctions;
using static CommonModule.ICModel;

namespace KeyboardModule;

public partial class KeyboardModuleView : UserControl
{

	/// <summary>
	/// Read while the view is constructed; ICDocument must already be loaded or construction
	/// throws.
	/// </summary>
	XmlNode KeyboardNode = CommonModule.ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");
	/// <summary>
	/// Set after the first draw, and by Loaded even when no keyboard node was found, so later
	/// events and loads add no second set of controls or duplicate dictionary keys.
	/// </summary>
	bool done = false;
	public KeyboardModuleView()
	{

		InitializeComponent();
		this.DataContext = KeyboardModel.keyboardModel;
		// DrawKeyboard does its work through Application.Current.Dispatcher.Invoke, so the event
		// may be published from a non-UI thread.
		EventAg.DrawKeyboardEventAggregator.GetEvent<Prism.Events.PubSubEvent>().Subscribe(DrawKeyboard);
	}

	private void UserControl_Loaded(object sender, RoutedEventArgs e)
	{
		if (!done)
		{
			if (KeyboardNode != null)
			{
				DrawKeyboard();
			}
			done = true;
		}
	}

	public void DrawKeyboard()
	{
		if(!done)
			Application.Current.Dispatcher.Invoke(() =>
			{
				// Re-reads the node so a reload picks up the new document, and gives it to the
				// model so the tick walks the same nodes the controls were built from.
				KeyboardNode = CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Keyboard");
				KeyboardModel.keyboardModel.KeyboardNode = KeyboardNode;

				// Change hieghts here...
				MainCanvas.Height = int.Parse(KeyboardNode.Attributes["CanvasHeight"]?.Value ?? "1000");
				// Missing canvas sizes default to 1000.
				MainCanvas.Width = int.Parse(KeyboardNode.Attributes["CanvasWidth"]?.Value ?? "1000");

				int devNumber = 0;
				int keyNumber = 0;

				// For all devices
				foreach (XmlNode device in KeyboardNode.SelectSingleNode("Devices").ChildNodes)
				{
					keyNumber = 0;

					SingleDeviceControl singleDevice = new SingleDeviceControl();
					singleDevice.Margin = new Thickness(2, 0, 1, 0);
					singleDevice.MinWidth = 100;

					// Row 0 holds the heading; streaming option n sits in row n + 1, which is why
					// counter starts at 1.
					singleDevice.MainGrid.RowDefinitions.Add(new RowDefinition());


					TextBlock headingText = new TextBlock() { Text = $"Device {devNumber}", HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, FontWeight = System.Windows.FontWeights.Bold };
					headingText.SetValue(Grid.RowProperty, 0);
					headingText.SetValue(Grid.ColumnSpanProperty, 2);
					singleDevice.MainGrid.Children.Add(headingText);

					SettingsPanel.Children.Add(singleDevice);





					// Create GUIs for streamingoptions controls
					int counter = 1;
					// Need a new keyboard single device model object per
					// Add throws if this device key already exists, which is why a reload clears
					// both dictionaries first.
					KeyboardModel.keyboardModel.DevDictionary.Add($"{devNumber}", new SingleDeviceModel());

					// For each device, redraw streaming options
					foreach (XmlNode stream in device.SelectSingleNode("DeviceStreamingOptions"))
					{
						singleDevice.MainGrid.RowDefinitions.Add(new RowDefinition());

						TextBlock labelText = new TextBlock() { Text = stream.Attributes["Label"].Value + ":", HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(1, 0, 2, 0) };

						
						// Create controls
						// Get type of control, for now default to only Bool

						var displaytype = stream.Attributes["Display"]?.Value ?? "bool";
						// TextBlock
						TextBlock valueText = new TextBlock() { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) };
						// Add to device collection
						KeyboardModel.keyboardModel.DevDictionary[$"{devNumber}"].CustomStreamingDisplayValues.Add("-");

						// Bind to correct streamingoptions slot
						CommonModule.CommonFunctions.BindData(KeyboardModel.keyboardModel.DevDictionary[$"{devNumber}"], valueText, $"CustomStreamingDisplayValues[{counter - 1}]", TextBlock.TextProperty);

						// reset value
						if (displaytype == "bool")
						{
							// Bool options start at "false"; other display types keep the "-"
							// placeholder.
							KeyboardModel.keyboardModel.DevDictionary[$"{devNumber}"].CustomStreamingDisplayValues[counter - 1] = "false";
						}


						// Add control to UI
						labelText.SetValue(Grid.RowProperty, counter);
						valueText.SetValue(Grid.RowProperty, counter);
						// Labels stay in column 0 and values go in column 1 of the same row.
						valueText.SetValue(Grid.ColumnProperty, 1);


						singleDevice.MainGrid.Children.Add(labelText);
						singleDevice.MainGrid.Children.Add(valueText);
						counter++;

					}

					foreach (XmlNode key in device.SelectSingleNode("Keys").ChildNodes)
					{
						KeyControl keyCtrl = new KeyControl();



						keyCtrl.MainKeyText.Text = key.Attributes["Text"]?.Value ?? "";
						// Selects border thickness all at once
						double thickness = double.Parse(KeyboardNode.Attributes["KeyBorderThickness"]?.Value ?? "4", System.Globalization.CultureInfo.InvariantCulture);
						// The thickness is shared by all keys, default 4, and the corner radius is
						// half of it, e.g. 4 gives radius 2.
						keyCtrl.KeyBorder.BorderThickness = new Thickness(thickness);
						keyCtrl.KeyBorder.CornerRadius= new System.Windows.CornerRadius(thickness/2);


						// Missing Height or Width default to 50; XOffset and YOffset are required,
						// and all are parsed with the invariant culture, so decimals use a dot.
						keyCtrl.Height = double.Parse(key.Attributes["Height"]?.Value ?? "50", System.Globalization.CultureInfo.InvariantCulture);
						keyCtrl.Width = double.Parse(key.Attributes["Width"]?.Value ?? "50", System.Globalization.CultureInfo.InvariantCulture);
						
						Canvas.SetLeft(keyCtrl, double.Parse(key.Attributes["XOffset"].Value, System.Globalization.CultureInfo.InvariantCulture));
						Canvas.SetTop(keyCtrl, double.Parse(key.Attributes["YOffset"].Value, System.Globalization.CultureInfo.InvariantCulture));





						// Add throws on a repeated ByteIndex-BitIndex pair, also across devices,
						// because one dictionary holds every key.
						KeyboardModel.keyboardModel.KeyDictionary.Add(key.Attributes["ByteIndex"].Value + "-"+ key.Attributes["BitIndex"].Value, new SingleKeyModel());

						// The border's background follows the model's BackgroundColor, which the
						// tick switches between pressed and idle brushes.
						CommonModule.CommonFunctions.BindData(KeyboardModel.keyboardModel.KeyDictionary[key.Attributes["ByteIndex"].Value + "-" + key.Attributes["BitIndex"].Value], keyCtrl.KeyBorder, "BackgroundColor", Border.BackgroundProperty);


						MainCanvas.Children.Add(keyCtrl);
						keyNumber++;
					}
					devNumber++;
				}

				done = true;

			});

	}


	/// <summary>
	/// If loading the file throws, the current keyboard stays drawn because nothing has been
	/// cleared yet; clearing both panels also removes the old controls and their bindings before
	/// the redraw.
	/// </summary>
	private void ReloadButton_Click(object sender, RoutedEventArgs e)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(CurrentIC.FileName);
		CurrentIC.ICDocument = doc;

		SettingsPanel.Children.Clear();
		MainCanvas.Children.Clear();
		KeyboardModel.keyboardModel.DevDictionary.Clear();
		KeyboardModel.keyboardModel.KeyDictionary.Clear();

		done = false;
			DrawKeyboard();
	}
}
