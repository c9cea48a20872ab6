/*
 * Groups the per-area settings objects under one Session, reachable through the static thisSession
 * property.
 */
namespace CommonModule
{
    public class Session
    {
        /// <summary>
        /// this session
        /// </summary>
        public static Session thisSession { get; set; }

        /// <summary>
        /// scope values
        /// </summary>
        public Scope Scope { get; set; }
        /// <summary>
        /// Each section stays null until assigned.
        /// </summary>
        public Trackpad Trackpad { get; set; }
        public DeviceManager DeviceManager { get; set; }
        public EngineeringSettings EngineeringSettings { get; set; }
    }
}
