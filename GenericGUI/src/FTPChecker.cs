/*
 * Checks an FTP update server for a newer build of the running program. GetLatestVersion connects
 * to FTPHost with 1.5 s timeouts and lists the .exe files in the prelim and release folders under
 * BasePath. It then parses a version out of each file name. CheckForGenGUIUpdate compares the
 * result with the executing assembly's version. The highest version seen is kept in the static
 * field latest, and that file's FullName and Name are published through LatestUpdateURL and
 * LatestFileName. The two IsFTPAccessible methods only test whether a connection opens, and one of
 * them shows an error dialog on failure.
 */
using FluentFTP;
using FluentFTP.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

public class FTPChecker
{
    /// <summary>
    /// Shared by every GetLatestExeVersion call and only ever raised. The value returned for the
    /// release folder therefore already includes the prelim maximum, and a later check starts from
    /// the highest version found by earlier checks.
    /// </summary>
    static Version latest = new Version(0, 0, 0, 0);


    public string UpdateURL;


    // The update server's hosts are settings of the program (GenericGUI.exe.config).
    public static string FTPHost = AlvoLio.Properties.Settings.Default.UpdateCheckFTPHost;
    public static string DownloadFTPHost = AlvoLio.Properties.Settings.Default.UpdateDownloadFTPHost;
    private const string BasePath = "/gui-development/obvevo-generic-gui/";
    public static string LatestUpdateURL;

    public static string LatestFileName;

    public static bool IsFTPAccessible()
    {
        using (var client = new FtpClient(FTPHost))// direct connection
            {
                client.Config.ConnectTimeout = 1500; // 1.5 sec
                client.Config.ReadTimeout = 1500;
                client.Config.DataConnectionConnectTimeout = 1500;
                
            try
            {
                client.Connect();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not connect to FTP server '{FTPHost}': {ex.Message}", "ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }
        // The using block disposes the client on both paths, and true is reached only after
        // Connect succeeded.
        return true;
    }

    public static bool IsFTPAccessible_NoVisibleError()
    {
        using (var client = new FtpClient(FTPHost))// direct connection
        {
            client.Config.ConnectTimeout = 1500; // 1.5 sec
            client.Config.ReadTimeout = 1500;
            client.Config.DataConnectionConnectTimeout = 1500;

            try
            {
                client.Connect();
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }
    public static async Task<Version> GetLatestVersion(Version currentVersion)
    {
        try
        {
            using (var client = new FtpClient(FTPHost))// direct connection
            {
                client.Config.ConnectTimeout = 1500; // 1.5 sec
                client.Config.ReadTimeout = 1500;
                client.Config.DataConnectionConnectTimeout = 1500;

                try
                {
                    client.Connect();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not connect to FTP server '{FTPHost}': {ex.Message}", "ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // A failed connect only shows the dialog and execution goes on to the listings.
                // Any exception they throw lands in the outer catch, which reports currentVersion.
                Version latestPrelim = GetLatestExeVersion(client, BasePath + "prelim");
                Version latestRelease = GetLatestExeVersion(client, BasePath + "release");

                Version latestKnown = MaxVersion(latestPrelim, latestRelease);
                // Never returns less than currentVersion, so a server holding only older builds
                // reads as no update.
                return latestKnown > currentVersion ? latestKnown : currentVersion;
            }
        }
        catch
        {
            return currentVersion;
        }
    }


    private static Version GetLatestExeVersion(FtpClient client, string path)
    {
        var items = client.GetListing(path);

        foreach (var item in items
            .Where(x => x.Type == FtpObjectType.File)
            .Where(x => x.Name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
        {
            if (TryExtractVersion(item.Name, out Version version))
            {
                // The comparison is strictly greater, so among files with equal versions the first
                // one listed keeps LatestUpdateURL and LatestFileName.
                if (version > latest)
                {
                    latest = version;
                    LatestUpdateURL = item.FullName;
                    LatestFileName = item.Name;
                }
            }
        }

        return latest;
    }
    private static Version MaxVersion(Version a, Version b)
    {
        return a > b ? a : b;
    }

    private static bool TryExtractVersion(string fileName, out Version version)
    {
        version = new Version(0, 0, 0, 0);

        try
        {
            // Takes the base name up to the first underscore and uses its fourth space-separated
            // word as the version. For example, "A B C 1.2.3-beta_x.exe" gives "A B C 1.2.3-beta",
            // then "1.2.3-beta", and then "1.2.3" once the "-beta" postfix is removed.
            string name = Path.GetFileNameWithoutExtension(fileName).Split('_')[0];

            string[] parts = name.Split(' ');


            string versionString = parts[3];

            if (parts[3].Contains("-beta"))
            {
                versionString = parts[3].RemovePostfix("-beta");
            }
                return Version.TryParse(versionString, out version);
        }
        catch
        {
            // A name with fewer than four words indexes past the end of parts and lands here, so
            // that file is skipped.
            return false;
        }
    }

    internal static async Task<bool> CheckForGenGUIUpdate()
    {


        // Get the currently running version of your application
        Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        Version latestVersion = await FTPChecker.GetLatestVersion(currentVersion);

        // True only for a strictly newer server version. Because GetLatestVersion never returns
        // less than currentVersion, connection failures and up-to-date installs both come out
        // false.
        if (latestVersion > currentVersion)
        {
            return true;
        }
        else
        {
            return false;
        }
    }


}
