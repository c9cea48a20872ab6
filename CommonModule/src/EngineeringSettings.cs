namespace CommonModule
{
    /// <summary>
    /// Engineering options kept for a session, such as the generated header prefix.
    /// </summary>
    public class EngineeringSettings
    {

        /// <summary>
        /// Prefix for the .h file that gets generated after exporting an IRL File
        /// </summary>
        public string HFilePrefix { get; set; }
    }
}
