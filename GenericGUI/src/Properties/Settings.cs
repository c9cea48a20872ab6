using System.Configuration;

namespace AlvoLio.Properties
{
    /// <summary>
    /// The program's settings (GenericGUI.exe.config): the FTP hosts of the update server. The
    /// defaults are the hosts the program shipped with; the config file may name others.
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>
        /// Lists the released and preliminary installers (FTPChecker).
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("ftp://203.0.113.10")]
        public string UpdateCheckFTPHost => (string)this[nameof(UpdateCheckFTPHost)];

        /// <summary>
        /// Serves the installer that "Download" and "Download and Install" fetch.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("ftp://192.168.11.109")]
        public string UpdateDownloadFTPHost => (string)this[nameof(UpdateDownloadFTPHost)];
    }
}
