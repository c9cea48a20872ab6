/*
 * Sets up the Prism application on the Unity container: it creates the shell, makes it the visible
 * main window, and registers the feature modules in the catalog. The base bootstrapper calls these
 * overrides during Run, filling the catalog before modules load and creating the shell before
 * InitializeShell uses it.
 */
using System.Windows;
using BarModule;
using CalibrationIQS624_5Module;
using ScopeModule;
using TreeSettingsModule;
using Prism.Modularity;
using Prism.Unity;
using EventsModule;
using ButtonsModule;
using CTManagerModule;
using SliderModule;

namespace GenericGUI
{
    internal class Bootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return new Shell();
        }

        protected override void InitializeShell()
        {
            base.InitializeShell();
            // The shell must be a Window, or this cast throws.
            Application.Current.MainWindow = (Window)Shell;
            Application.Current.MainWindow.Show();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();

            // This cast assumes the default catalog is a ModuleCatalog; any other catalog type
            // would throw InvalidCastException.
            ModuleCatalog moduleCatalog = (ModuleCatalog)ModuleCatalog;

            moduleCatalog.AddModule(typeof(BarModule1));
            moduleCatalog.AddModule(typeof(ScopeModule1));
            moduleCatalog.AddModule(typeof(CTManagerModule1));
            moduleCatalog.AddModule(typeof(TreeSettingsModule1));
            moduleCatalog.AddModule(typeof(EventsModule1));
            moduleCatalog.AddModule(typeof(ButtonsModule1));
            moduleCatalog.AddModule(typeof(CalibrationIQS624_5Module.CalibrationIQS624_5Module));
            moduleCatalog.AddModule(typeof(SliderModule.SliderModule));

        }
    }
}
