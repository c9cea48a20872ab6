using Prism.Mvvm;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KeyboardModule;

/// <summary>
/// State of one key, stored under "ByteIndex-BitIndex" in KeyboardModel.KeyDictionary.
/// </summary>
public class SingleKeyModel:INotifyPropertyChanged
{

		public event PropertyChangedEventHandler? PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Starts as the Color_ObvevoBlue resource, the idle colour that the tick and
		/// StopKeyboard also restore. Application.Current must exist when this is created.
		/// </summary>
		private SolidColorBrush backgroundColor = (SolidColorBrush)Application.Current.Resources["Color_ObvevoBlue"];
		public SolidColorBrush BackgroundColor
		{
		get { return backgroundColor; }
		set
		{
				backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor));
		}
		}

	private ObservableCollection<int> keyStreamingValues = new();

	public ObservableCollection<int> KeyStreamingValues
	{
		get { return keyStreamingValues; }
		set
		{
			keyStreamingValues = value; OnPropertyChanged(nameof(KeyStreamingValues));
		}
	}


}
