/*
 * Runs the normal WPF startup, then hands control to the Prism bootstrapper that creates and shows
 * the main window.
 */
using System.Windows;
using Prism.Unity;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Bootstrapper().Run();
        }
    }
}
