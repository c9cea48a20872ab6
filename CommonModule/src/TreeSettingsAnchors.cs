namespace CommonModule
{
    // Types that the settings tree (TreeSettingsModule TreeSettingsModel.cs) names in a using directive only:
    // nothing of them is used, so they hold no members.

    /// <summary>Named by the alias FirmwareClass.</summary>
    public class FirmwareModel { }

    /// <summary>Named by the alias WarningClass.</summary>
    public class DialogClass { }

    /// <summary>Imported with using static.</summary>
    public static class PanelNavigation { }

    /// <summary>Imported with using static.</summary>
    public static class ResetMaximumNoiseClass { }
}
