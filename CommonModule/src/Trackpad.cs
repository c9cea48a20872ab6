namespace CommonModule
{
    /// <summary>
    /// Trackpad display options for a session. Every value, flags included, is held as a string.
    /// For example, the calibration notice flag defaults to the text "false".
    /// </summary>
    public class Trackpad
    {
        /// <summary>
        /// True if Touch streaming is enabled
        /// </summary>
        public string StreamTouch { get; set; }

        /// <summary>
        /// True if Snap streaming is enabled
        /// </summary>
        public string StreamSnap { get; set; }

        /// <summary>
        /// Trackpad line thickness.
        /// </summary>
        public string LineThickness { get; set; }

        /// <summary>
        /// Trackpad line colours.
        /// </summary>
        public string LineColors { get; set; }

        /// <summary>
        /// Trackpad streaming options
        /// </summary>
        public string StreamingOption { get; set; }

        /// <summary>
        /// Used to not show the calibration notification message again.
        /// </summary>
        public string DoNotShowCalibNotifAgain { get; set; } = "false";
    }
}
