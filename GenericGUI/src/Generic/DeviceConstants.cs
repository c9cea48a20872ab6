/*
 * Collects, as constants, the device name strings the program uses.
 */
namespace Generic
{
    public class DeviceConstants
    {
        /// <summary>
        /// The only values that differ from their identifiers are Generic ("Generic Software") and
        /// PXSxTWS ("PXS2TWS_3TWS"). Code that compares names must therefore use the value, not the
        /// constant's name.
        /// </summary>
        public const string Generic = "Generic Software";
        public const string IQS223 = "IQS223";
        public const string IQS626 = "IQS626";

        public const string IQS269A = "IQS269A";
        public const string IQS3TWS = "IQS3TWS";
        public const string PXSxTWS = "PXS2TWS_3TWS";
        public const string AZQ700 = "AZQ700";
        public const string IQS630 = "IQS630";

        public const string IQS7210 = "IQS7210";
        public const string IQS7210A = "IQS7210A";
        public const string IQS7211A = "IQS7211A";
        public const string IQS7211E = "IQS7211E";
        public const string IQS7221 = "IQS7221";
        public const string IQS7221A = "IQS7221A";
        public const string IQS7221D = "IQS7221D";
        public const string IQS7221E = "IQS7221E";
        public const string IQS7222A = "IQS7222A";
        public const string IQS7222B = "IQS7222B";
        public const string IQS7222C = "IQS7222C";
        public const string IQS7222E = "IQS7222E";
        public const string IQS7223B = "IQS7223B";
        public const string IQS7223C = "IQS7223C";
        /// <summary>
        /// IQS72xx and IQS5xx carry a literal "xx" in their values.
        /// </summary>
        public const string IQS72xx = "IQS72xx";
        public const string IQS7218A = "IQS7218A";
        public const string IQS7219A = "IQS7219A";
        public const string IQS7219B = "IQS7219B";
        public const string IQS7228A = "IQS7228A";

        public const string IQS5TWS = "IQS5TWS";
        public const string IQS5xx = "IQS5xx";
    }
}
