/*
 * Sets up the Prism application: the Shell is the main window, one view is registered under a
 * region name, and a fixed list of modules is added to the catalog. At startup, an XML file path
 * given as the first argument is loaded into CommonModule.ICModel.CurrentIC, which also gets the
 * device name and the data paths. The unhandled-exception handler reads those same CurrentIC
 * values to name its log and session files. Each of its steps (primary log, fallback log, session
 * save, device removal) is wrapped in its own empty catch, so a failure in one does not stop the
 * ones after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System.Windows;
using System.Reflection;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The view type is registered under the name "ScopeRegion", so code that resolves or
            // navigates by that name gets a ScopeView.
            containerRegistry.Register<ScopeModule.ScopeView>("ScopeRegion");
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<Shell>();
        }

        /// <summary>
        /// The handler is attached in the constructor so that it is already in place while Prism
        /// runs its own initialization.
        /// </summary>
        public App()
        {
            //Logging error
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            base.ConfigureModuleCatalog(moduleCatalog);

            // Only the modules listed here are put in the catalog; removing a line here removes
            // that module from the application.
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

        //Logging error
        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception, so the cast can yield null; the message
            // below then falls back to the object's own ToString, or to "Unknown exception" if
            // that is null too.
            Exception e = args.ExceptionObject as Exception;
            string timestamp = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            string guiVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString().TrimEnd('0').TrimEnd('.') ?? "Unknown";
            // The log and session are named after the device, as "Open Error Log" and StartGUI look
            // for them; "Unknown" before a chip is opened.
            string safeErrorFileName = string.IsNullOrWhiteSpace(CommonModule.ICModel.CurrentIC.DeviceName) ? "Unknown" : CommonModule.ICModel.CurrentIC.DeviceName;

            // These are set by the startup handler only when a file argument was given, so the
            // null or blank checks below decide whether they can be used.
            string appDataDirectory = CommonModule.ICModel.CurrentIC.AppDataPath;
            string xmlDataDirectory = CommonModule.ICModel.CurrentIC.XMLDataPath;

            string message = e != null
                ? e.ToString()
                : args.ExceptionObject?.ToString() ?? "Unknown exception";

            // Each entry starts with a blank line, then a timestamp and GUI version line, then a
            // device line, then the full exception text. This means appended entries stay
            // separated in one file.
            string errorBody =
                Environment.NewLine +
                $"[{timestamp}]: GUI V{guiVersion}" + Environment.NewLine +
                $"Device Used: {GetDeviceTextSafely()}" + Environment.NewLine +
                message + Environment.NewLine;

            // This is set only after the device-named log has been written, so the fallback log
            // below is used when that write fails or no AppData path is known.
            bool isErrorLogged = false;

            try
            {
                if (!string.IsNullOrWhiteSpace(appDataDirectory))
                {
                    // For a DeviceName of "Dev1", the entry is appended to "Dev1_errorlog.txt" in
                    // the AppData folder.
                    string path = Path.Combine(appDataDirectory, $"{safeErrorFileName}_errorlog.txt");
                    File.AppendAllText(path, errorBody);
                    isErrorLogged = true;
                }
            }
            catch
            {
            }

            if (!isErrorLogged)
            {
                try
                {
                    // The fallback is the same folder that startup assigns as AppDataPath, but
                    // with a fixed file name. It is built here because AppDataPath may never have
                    // been set.
                    string fallbackRoot = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Obvevo", "Generic Software");

                    // File.AppendAllText does not create missing folders, so the folder is created
                    // first.
                    Directory.CreateDirectory(fallbackRoot);

                    string path = Path.Combine(fallbackRoot, "GenericSoftware_errorlog.txt");
                    File.AppendAllText(path, errorBody);
                }
                catch
                {
                }
            }

            try
            {
                // The session is written only when there is one and an XML folder is known.
                // WriteAllText replaces any earlier session file for the same device name.
                if (CommonModule.Session.thisSession != null && !string.IsNullOrWhiteSpace(xmlDataDirectory))
                {
                    string sessionPath = Path.Combine(xmlDataDirectory, $"{safeErrorFileName}_session.json");
                    string sessionJson = JsonConvert.SerializeObject(CommonModule.Session.thisSession);
                    File.WriteAllText(sessionPath, sessionJson);
                }
            }
            catch
            {
            }

            try
            {
                // This runs last, after logging and saving. The null-conditional call skips it
                // when no back end instance exists.
                BackEnd.BackEnd.Instance?.RemoveCurrentSessionDevs();
            }
            catch
            {
            }


        }

        /// <summary>
        /// Builds the "Device Used" text from device dictionary entry 1. It returns "None" if there
        /// is no entry and "Unknown" if anything throws, so the error handler itself never throws
        /// from here.
        /// </summary>
        private static string GetDeviceTextSafely()
        {
            try
            {
                var device = BackEnd.DeviceDictionary.GetDevDict(1);
                if (device == null)
                {
                    return "None";
                }

                string deviceText = device.TypeOfTool ?? "Unknown";

                // The tool type is matched case-insensitively as a substring, so for example
                // "DS200-x" also gets the git tag appended.
                if (deviceText.IndexOf("ds200", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string gitTag = device.ds200?.buildInfo?.Gittag;
                    if (!string.IsNullOrWhiteSpace(gitTag))
                    {
                        deviceText = $"{deviceText} {gitTag}";
                    }
                }
                else if (deviceText.IndexOf("ct210", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Indices 6 to 8 are read, so at least nine bytes are needed; a shorter or
                    // null array leaves the tool type as it is.
                    byte[] version = RalveVik.STFirmwareUpgrader.Version_CurrentDev;
                    if (version != null && version.Length > 8)
                    {
                        deviceText = $"{deviceText} A v{version[6]}.{version[7]}.{version[8]}";
                    }
                }

                return deviceText;
            }
            catch
            {
                return "Unknown";
            }
        }


        private void PrismApplication_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments, CurrentIC is left untouched here and IsGUIOpenedWithFile is not
            // set.
            if (e.Args != null && e.Args.Length > 0)
            {
                CommonModule.ICModel.CurrentIC.FileName = e.Args[0];
                // The last segment after a backslash is taken as the file name; an argument with
                // no backslash is used whole.
                var elems = e.Args[0].Split('\\');
                var filename = elems[elems.Count() - 1];

                string toremove1 = "_GUI.xml";
                string toremove2 = "_GUIS.xml";
                string toremove3 = ".xml";

                // "_GUI.xml" and "_GUIS.xml" are checked before ".xml" because both also end in
                // ".xml". For example, "Dev_GUI.xml" gives "Dev", while "Dev.xml" gives "Dev"
                // through the third branch.
                if (filename.EndsWith(toremove1))
                {
                    //Strip Off _GUI;
                    CommonModule.ICModel.CurrentIC.DeviceName = (filename.Substring(0, filename.Length - toremove1.Length));
                }
                else if (filename.EndsWith(toremove2))
                {
                    //GUIS  support
                    //Strip Off _GUIS;
                    CommonModule.ICModel.CurrentIC.DeviceName = (filename.Substring(0, filename.Length - toremove2.Length));
                }
                else if (filename.EndsWith(toremove3))
                {
                    //Strip Off .xml
                    CommonModule.ICModel.CurrentIC.DeviceName = (filename.Substring(0, filename.Length - toremove3.Length));
                }
                else
                {
                    // A name with none of the known endings is used unchanged as the device name.
                    CommonModule.ICModel.CurrentIC.DeviceName = filename;
                }
                CommonModule.ICModel.CurrentIC.XMLDataPath = e.Args[0].TrimEnd(filename.ToCharArray());
                CommonModule.ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obvevo\\Generic Software\\";

                XmlDocument xmlDoc = new XmlDocument();
                // Load is not caught here, so a missing or malformed file throws out of the
                // startup handler.
                xmlDoc.Load(e.Args[0]);

                CommonModule.ICModel.CurrentIC.ICDocument = xmlDoc;
                // This flag is set only after the document has loaded without throwing.
                CommonModule.ICModel.CurrentIC.IsGUIOpenedWithFile = true;
            }
        }



    }
}
