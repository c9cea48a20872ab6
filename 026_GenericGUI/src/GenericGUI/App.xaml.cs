/*
 * Boots a Prism WPF application on the Unity container. It registers the scope view by key,
 * resolves Shell as the main window and adds the feature modules to the catalog. The constructor
 * hooks a process-wide crash handler. The startup handler reads a settings XML path from the first
 * command-line argument and stores the device name, folder paths and loaded document on
 * ICModel.CurrentIC. The crash handler later reads that shared state to name its session and
 * error-log files, so those paths must be set before it can write to the intended place.
 */
using CalibrationIQS624_5Module;
using CommonModule;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using BarModule;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using ScopeModule;
using XYModule;
using TextModule;
using System.Windows;
using EventsModule;
using CTManagerModule;
using RotaryDisplayModule;
using TrackpadModule;
using TreeSettingsModule;
using ButtonsModule;
using SliderModule;
using TemperatureModule;
using HallFlagsModule;
using KeyboardModule;

namespace GenericGUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {

            // Registers ScopeView in the container under the key "ScopeRegion", so it can be
            // resolved by that name rather than only by type.
            containerRegistry.Register<ScopeView>("ScopeRegion");
        }

        protected override Window CreateShell()
        {
            
            // Resolving through the container lets Shell's constructor dependencies be injected.
            return Container.Resolve<Shell>();
        }

        public App()
        {
            // Subscribes in the constructor, before startup runs, so unhandled exceptions from any
            // thread after this point reach MyHandler.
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
            // The namespace prefix is needed here and for XYModule because each class has the same
            // name as its namespace, and the bare name would resolve to the namespace.
            moduleCatalog.AddModule<CalibrationIQS624_5Module.CalibrationIQS624_5Module>();
            moduleCatalog.AddModule<SliderModule1>();
            moduleCatalog.AddModule<XYModule.XYModule>();
            moduleCatalog.AddModule<TemperatureModule1>();
            moduleCatalog.AddModule<HallFlagsModule1>();
            moduleCatalog.AddModule<RotaryDisplayModule1>();
            moduleCatalog.AddModule<TrackpadModule1>();
            moduleCatalog.AddModule<TextModule1>();
            moduleCatalog.AddModule<KeyboardModule1>();
        }



        /// <summary>
        /// Saves the session as JSON, releases the session's devices, then appends a crash entry.
        /// Both files are named by plain concatenation, so XMLDataPath and AppDataPath must end in
        /// a separator. For example, DeviceName "IQS7222A" gives "IQS7222A_session.json" and
        /// "IQS7222A_errorlog.txt".
        /// </summary>
        static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {

            if (CommonModule.Session.thisSession != null)
            {
                string resultSession = JsonConvert.SerializeObject(CommonModule.Session.thisSession);
                File.WriteAllText(ICModel.CurrentIC.XMLDataPath + ICModel.CurrentIC.DeviceName + "_session.json", resultSession);
            }
            BackEnd.BackEnd.Instance.RemoveCurrentSessionDevs();

            string path;
            path = ICModel.CurrentIC.AppDataPath + ICModel.CurrentIC.DeviceName + "_errorlog.txt";
            Exception e = (Exception)args.ExceptionObject;

            string dateTimeNow = DateTime.Now.ToString();

            string connectedTool = "None";
            // Slot 1 of the device dictionary holds the connected tool. "None" is logged when the
            // slot is empty.
            if(BackEnd.DeviceDictionary.GetDevDict(1) != null)
            {
                connectedTool = BackEnd.DeviceDictionary.GetDevDict(1).TypeOfTool;
            }
            // The tool type is matched case-insensitively. For a CT210 with version entries 1, 2
            // and 3 at indexes 6 to 8, the line reads "CT210A v1.2.3".
            if(connectedTool.ToLower().Contains("ds200"))
            {
                connectedTool = connectedTool + " " + BackEnd.DeviceDictionary.GetDevDict(1).ds200.buildInfo.Gittag;
            }
            else if(connectedTool.ToLower().Contains("ct210"))
            {
                connectedTool = connectedTool + "A v" + RalveVik.STFirmwareUpgrader.Version_CurrentDev[6]+"."+ RalveVik.STFirmwareUpgrader.Version_CurrentDev[7] + "." + RalveVik.STFirmwareUpgrader.Version_CurrentDev[8];
            }

            // Appends rather than overwrites, so entries build up across crashes. Only
            // major.minor.build of the GUI version is logged.
            File.AppendAllText(path, Environment.NewLine + "[" + dateTimeNow + "]: GUI V"  + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString() + Environment.NewLine +  "Device Used: " + connectedTool + Environment.NewLine + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);

        }


        private void PrismApplication_Startup(object sender, StartupEventArgs e)
        {
            // Does nothing unless at least one argument is given. Only the first argument is used.
            if (e.Args != null)
            {
                if (e.Args.Length != 0)
                {
                    // Splitting on backslash and taking the last piece yields the bare file name.
                    string[] temp = e.Args[0].Split('\\');
                    ICModel.CurrentIC.FileName = e.Args[0];

                    string fileNameLast = temp[temp.Count() - 1];

                    string fileNameNew = "";

                    fileNameNew = fileNameLast;

                    string strSearch = "_GUI.xml";
                    string strSearch2 = ".xml";
                    
                    // "_GUI.xml" is tested before ".xml" because it also ends in ".xml". In the
                    // reverse order the name would keep "_GUI". For example,
                    // "C:\Data\IQS7222A_GUI.xml" gives "IQS7222A", "foo.xml" gives "foo", and any
                    // other name is kept whole.
                    if (fileNameNew.EndsWith(strSearch))
                    {
                        ICModel.CurrentIC.DeviceName = fileNameNew.Substring(0, fileNameNew.Length - strSearch.Length);
                    }
                    else if(fileNameNew.EndsWith(strSearch2)) 
                    {
                        ICModel.CurrentIC.DeviceName = fileNameNew.Substring(0, fileNameNew.Length - strSearch2.Length);
                    }
                    else
                    {
                        ICModel.CurrentIC.DeviceName = fileNameNew;
                    }
                    // TrimEnd removes trailing characters found anywhere in the file name, not the
                    // exact suffix. The file name holds no backslash, so trimming stops at the
                    // last one. "C:\Data\IQS7222A_GUI.xml" becomes "C:\Data\", and a bare
                    // "foo.xml" becomes empty.
                    char[] charsToTrim = (fileNameNew).ToCharArray();
                    ICModel.CurrentIC.XMLDataPath = e.Args[0].ToString().TrimEnd(charsToTrim);

                    // Ends in a backslash so device file names can be appended directly.
                    ICModel.CurrentIC.AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Azoteq\Generic Software\";
                    ICModel.CurrentIC.IsGUIOpenedWithFile = true;

                    XmlDocument settingsDoc = new XmlDocument();
                    // Load throws on a missing or malformed file, after the name and path fields
                    // above are already set.
                    settingsDoc.Load(e.Args[0].ToString());



                    ICModel.CurrentIC.ICDocument = settingsDoc;

                }
            }
        }
    }
}
