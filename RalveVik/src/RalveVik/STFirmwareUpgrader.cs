using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace RalveVik
{
    /// <summary>
    /// Firmware state of the connected tool and the window in which its firmware is upgraded. The
    /// CT210A is compared with the firmware bundled with the program (Resources.CT210A_v1_00_08),
    /// the DS200 with the firmware version the program expects; the DS200 upgrade itself runs in
    /// BackEnd.Stm32cli, which writes its progress into this window through ViewModel.Instance.
    /// </summary>
    public static class STFirmwareUpgrader
    {
        // Version of the bundled CT210A firmware, as its resource name CT210A_v1_00_08 gives it.
        const byte BUNDLED_CT210A_V_MA = 1;
        const byte BUNDLED_CT210A_V_MB = 0;
        const byte BUNDLED_CT210A_V_MC = 8;

        // Where the version stands in the CT210A's version reply; callers show it as [6].[7].[8].
        const int VERSION_INDEX_MA = 6;
        const int VERSION_INDEX_MB = 7;
        const int VERSION_INDEX_MC = 8;

        // The DS200 firmware release that this program expects. The code names no DS200 firmware
        // release; the one DS200 upgrade version it requires is that of the "DS200 Firmware
        // Upgrader Tools" package that carries the firmware, V1.0.4 (CTManagerModule CTManagerView.xaml.cs,
        // UpdateCTButton_Click), so that is the version a DS200 tag is held against.
        const int DS200_EXPECTED_V_MA = 1;
        const int DS200_EXPECTED_V_MB = 0;
        const int DS200_EXPECTED_V_MC = 4;

        // A build tag holds its version as major.minor[.patch], with or without a prefix such as
        // "v" or a suffix such as "-3-g1a2b3c4"; the first such group is taken.
        const string GITTAG_VERSION_PATTERN = @"(\d+)\.(\d+)(?:\.(\d+))?";

        /// <summary>
        /// The upgrade window. It is made on first use, so it must first be reached on the UI
        /// thread (callers show it from a click, and Stm32cli hides it through the dispatcher).
        /// Closing it only hides it, so the same window can be shown again.
        /// </summary>
        public static Window UpdateWindow
        {
            get { return UpgradeWindow.Instance; }
        }

        /// <summary>
        /// The bundled CT210A firmware image (Resources.CT210A_v1_00_08). The shipped file is an empty placeholder, so
        /// this is empty and the CT210A upgrade stops before it reaches DfuSe.
        /// </summary>
        public static byte[] CT210AImage
        {
            get { return Resources.CT210A_v1_00_08 ?? new byte[0]; }
        }

        /// <summary>
        /// The connected CT210A's firmware version reply, as the code that connects the tool reads
        /// it; bytes [6], [7] and [8] are major, minor and patch. Null while no version is known.
        /// </summary>
        public static byte[] Version_CurrentDev { get; set; }

        /// <summary>
        /// True when the connected CT210A's firmware is older than the bundled v1.00.08. An
        /// unknown version (none read, or a reply too short to hold one) counts as out of date,
        /// so the upgrade stays on offer.
        /// </summary>
        public static bool IsOutOfDate()
        {
            byte[] version = Version_CurrentDev;
            if (version == null || version.Length <= VERSION_INDEX_MC)
            {
                return true;
            }

            Version current = new Version(version[VERSION_INDEX_MA], version[VERSION_INDEX_MB], version[VERSION_INDEX_MC]);
            Version bundled = new Version(BUNDLED_CT210A_V_MA, BUNDLED_CT210A_V_MB, BUNDLED_CT210A_V_MC);
            return current.CompareTo(bundled) < 0;
        }

        /// <summary>
        /// True when the DS200 firmware named by its build tag (BuildInfo.Gittag) is older than the
        /// version this program expects. A missing tag, or one without a version in it, counts as
        /// out of date, so the upgrade stays on offer.
        /// </summary>
        public static bool IsOutOfDate_DS200(string gitTag)
        {
            if (string.IsNullOrWhiteSpace(gitTag))
            {
                return true;
            }

            Match match = Regex.Match(gitTag, GITTAG_VERSION_PATTERN);
            if (!match.Success)
            {
                return true;
            }

            int versionA;
            int versionB;
            int versionC = 0;
            if (!int.TryParse(match.Groups[1].Value, out versionA) ||
                !int.TryParse(match.Groups[2].Value, out versionB) ||
                (match.Groups[3].Success && !int.TryParse(match.Groups[3].Value, out versionC)))
            {
                return true;
            }

            Version current = new Version(versionA, versionB, versionC);
            Version expected = new Version(DS200_EXPECTED_V_MA, DS200_EXPECTED_V_MB, DS200_EXPECTED_V_MC);
            return current.CompareTo(expected) < 0;
        }
    }
}
