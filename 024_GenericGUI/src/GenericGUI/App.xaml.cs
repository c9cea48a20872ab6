/*
 * Sets up the Prism application: ScopeView is registered with the container under a name, the main
 * window is the Shell resolved from the container, and twelve modules are added to the module
 * catalog. The constructor hooks a handler for exceptions no code caught. That handler appends a
 * timestamped entry to an error log stored next to the current IC's XML data. The entry holds the
 * GUI version and the exception's message and stack trace.
 */
using BarModule;
using CalibrationIQS624_5Module;
using CommonModule;
using CTManagerModule;
using ButtonsModule;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using ScopeModule;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using TreeSettingsModule;
using EventsModule;
using HallFlagsModule;
using SliderModule;
using TemperatureModule;
using TrackpadModule;
using XYModule;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register with a name maps the key "ScopeRegion" to ScopeView, so resolving by that
            // key gives a ScopeView instance.
            containerRegistry.Register<ScopeView>("ScopeRegion");
        }//end of RegisterTypes

        //Creating main shell
        protected override Window CreateShell()
        {
            return Container.Resolve<Shell>();
        }//end of CreateShell

        public App()
        {
            // AppDomain.UnhandledException is raised for exceptions left uncaught on any thread;
            // the handler only writes a log entry and cannot stop the process from ending.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);
            moduleCatalog.AddModule<BarModule1>();
            moduleCatalog.AddModule<ScopeModule1>();
            moduleCatalog.AddModule<CTManagerModule1>();
            moduleCatalog.AddModule<TreeSettingsModule1>();
            moduleCatalog.AddModule<EventsModule1>();
            moduleCatalog.AddModule<ButtonsModule1>();
            moduleCatalog.AddModule<CalibrationIQS624_5Module.CalibrationIQS624_5Module>();
            moduleCatalog.AddModule<SliderModule1>();
            moduleCatalog.AddModule<XYModule.XYModule>();
            moduleCatalog.AddModule<TemperatureModule1>();
            moduleCatalog.AddModule<HallFlagsModule1>();
            moduleCatalog.AddModule<TrackpadModule1>();
        }

        

        static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // The path is built by plain concatenation, so XMLDataPath needs a trailing separator;
            // for example a data path ending in "\Data\" and device name "IQS626" give
            // "...\Data\IQS626_errorlog.txt".
            string file = ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt"; 
            Exception e = (Exception)args.ExceptionObject;
            var now = DateTime.Now.ToString();

            File.AppendAllText(file, Environment.NewLine + "[" + now + "]: GUI V" +
                Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." +
                Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." +
                Assembly.GetExecutingAssembly().GetName().Version.Build.ToString() +
                Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
        }
    }//end of Application
}
