/*
 * Sets up the Prism application and records which device file the GUI was opened with. The
 * constructor hooks a process-wide handler for unhandled exceptions. On startup, the first
 * command-line argument is read as an XML path, and the device name, folder paths and parsed
 * document are stored on ICModel.CurrentIC. Prism then registers the scope view, loads each listed
 * module and resolves Shell as the main window. When an unhandled exception occurs, the handler
 * builds its session-file and error-log paths from the same CurrentIC fields, so they depend on
 * what startup stored.
 */
using AlvoLio;
using BackEnd;
using CommonModule;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Prism.Unity.PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The "ScopeRegion" name is the key under which ScopeView can later be resolved or
            // navigated to.
            containerRegistry.Register<ScopeModule.ScopeView>("ScopeRegion");
            
        }


        protected override Window CreateShell()
        {
            // Shell comes from the container, so its constructor dependencies are injected rather
            // than created here.
            return Container.Resolve<Shell>();
        }

        public App()
        {
            // Subscribed in the constructor so that exceptions thrown during startup and module
            // loading also reach MyHandler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            // The base catalog setup runs first, then each module below is added, in this order.
            base.ConfigureModuleCatalog(moduleCatalog);
            moduleCatalog.AddModule<BarModule.BarModule1>();
            moduleCatalog.AddModule<ScopeModule.ScopeModule1>();
            moduleCatalog.AddModule<CTManagerModule.CTManagerModule1>();
            moduleCatalog.AddModule<TreeSettingsModule.TreeSettingsModule1>();
            moduleCatalog.AddModule<EventsModule.EventsModule1>();
            moduleCatalog.AddModule<ButtonsModule.ButtonsModule1>();
            moduleCatalog.AddModule<CalibrationIQS624_5Module.CalibrationIQS624_5Module>();
            moduleCatalog.AddModule<SliderModule.SliderModule1>();
            moduleCatalog.AddModule<XYModule.XYModule>();
            moduleCatalog.AddModule<TemperatureModule.TemperatureModule1>();
            moduleCatalog.AddModule<HallFlagsModule.HallFlagsModule1>();
            moduleCatalog.AddModule<RotaryDisplayModule.RotaryDisplayModule1>();
            moduleCatalog.AddModule<TrackpadModule.TrackpadModule1>();
            moduleCatalog.AddModule<TextModule.TextModule1>();
            moduleCatalog.AddModule<KeyboardModule.KeyboardModule1>();
            moduleCatalog.AddModule<GridModule.GridModule1>();
        }

        private static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // The session is only written when one exists. Otherwise the handler goes straight to
            // device cleanup and logging.
            if (Session.thisSession != null)
            {
                //Write our session to json
                var thisSessionJson = JsonConvert.SerializeObject(Session.thisSession);
                System.IO.File.WriteAllText(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json", thisSessionJson);
            }

            // Session devices are removed before the log is written. The log line still reads
            // device 1's info from DeviceDictionary afterwards.
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();
            string filepath = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            Exception e = (Exception)args.ExceptionObject;
            string timeoferror = DateTime.Now.ToString();
            string typeofdevice = "None";

            // Device 1 is looked up twice, once for the null check and again for its TypeOfTool.
            if (DeviceDictionary.GetDevDict(1) != null)
                typeofdevice = DeviceDictionary.GetDevDict(1).TypeOfTool;

            // The match ignores case. A ds200 tool gets its build Gittag appended. A ct210 tool
            // gets "A v" and the version entries at indexes 6, 7 and 8 joined with dots.
            if (typeofdevice.ToLower().Contains("ds200"))
                typeofdevice = typeofdevice + " " + DeviceDictionary.GetDevDict(1).ds200.buildInfo.Gittag;
            else if (typeofdevice.ToLower().Contains("ct210"))
                typeofdevice = typeofdevice + "A v" + RalveVik.STFirmwareUpgrader.Version_CurrentDev[6] + "." + RalveVik.STFirmwareUpgrader.Version_CurrentDev[7] + "." + RalveVik.STFirmwareUpgrader.Version_CurrentDev[8];

            // Each crash appends a block with the time, the GUI major.minor.build version, the
            // device, the message and the stack trace. Earlier entries in the file are kept.
            System.IO.File.AppendAllText(filepath, Environment.NewLine + "[" + timeoferror + "]: GUI V" + Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor + "." + Assembly.GetExecutingAssembly().GetName().Version.Build +
                Environment.NewLine + "Device Used: " + typeofdevice + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
        }

        //When the GUI is opened with an xml file
        private void PrismApplication_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments, CurrentIC is left untouched and IsGUIOpenedWithFile keeps its
            // previous value.
            if (e.Args != null && e.Args.Length != 0)
            {
                ICModel.CurrentIC.FileName = e.Args[0];
                //Split the last folder follered by '\\'
                string[] splitfolders = e.Args[0].Split('\\');
                //The device name that will be opened
                string thisDeviceName = splitfolders[splitfolders.Count() - 1];


                string selectedDeviceToStart = "";
                selectedDeviceToStart = thisDeviceName;
                // "_GUI.xml" and "_GUIS.xml" are tested before plain ".xml", so "IQS624_GUI.xml"
                // yields "IQS624" instead of "IQS624_GUI".
                string guiLast = "_GUI.xml";
                string guisLast = "_GUIS.xml";
                string xmlLast = ".xml";

                //Remove the trailing part of the xml so the pure device type remains
                if (selectedDeviceToStart.EndsWith(guiLast))
                {
                    ICModel.CurrentIC.DeviceName = selectedDeviceToStart.Substring(0, selectedDeviceToStart.Length - guiLast.Length);
                }
                else if (selectedDeviceToStart.EndsWith(guisLast))
                {
                    ICModel.CurrentIC.DeviceName = selectedDeviceToStart.Substring(0, selectedDeviceToStart.Length - guisLast.Length);
                }
                else if (selectedDeviceToStart.EndsWith(xmlLast))
                {
                    ICModel.CurrentIC.DeviceName = selectedDeviceToStart.Substring(0, selectedDeviceToStart.Length - xmlLast.Length);
                }
                else
                {
                    ICModel.CurrentIC.DeviceName = selectedDeviceToStart;
                }

                //Store the folder path where the xml exists
                char[] charsToTrim = { };
                charsToTrim = selectedDeviceToStart.ToCharArray();
                // TrimEnd drops trailing characters as long as they occur anywhere in the file
                // name. A backslash cannot occur in it, so "C:\Data\IQS624_GUI.xml" becomes
                // "C:\Data\". A bare file name with no backslash is trimmed to an empty string.
                ICModel.CurrentIC.XMLDataPath = e.Args[0].ToString().TrimEnd(charsToTrim);
                ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";

                //Store current IC xml 
                XmlDocument doc = new XmlDocument();
                // The whole file is parsed here. A missing or malformed file throws during
                // startup.
                doc.Load(e.Args[0].ToString());
                ICModel.CurrentIC.ICDocument = doc;
                ICModel.CurrentIC.IsGUIOpenedWithFile = true;
            }
        }
    }
}
