/*
 * Holds one device's streaming-option texts; the view binds each value TextBlock to one index and
 * seeds it, and the keyboard model's tick writes "true" or "false" there.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KeyboardModule;

public class SingleDeviceModel : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;
	protected virtual void OnPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	private ObservableCollection<string> customStreamingDisplayValues = new();

	public ObservableCollection<string> CustomStreamingDisplayValues { 
		get { return customStreamingDisplayValues; } 
		set {
			customStreamingDisplayValues = value; 
			OnPropertyChanged(nameof(CustomStreamingDisplayValues));
	} }
}
