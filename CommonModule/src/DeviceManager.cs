namespace CommonModule
{
    /// <summary>
    /// Device manager options for a session. The pop-up flag is held as text.
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// do not show pop up.
        /// </summary>
        public string DoNotShowPopUp { get; set; }
    }
}
