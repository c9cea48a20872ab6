/*
 * Holds string constants naming the supported devices plus one for the generic software entry,
 * each value equal to its name except Generic.
 */
namespace Generic
{
    public class DeviceConstants
    {
        public const string Generic = "Generic Software";
        public const string IQS223 = "IQS223";
        public const string IQS626 = "IQS626";
        public const string IQS269A = "IQS269A";
        public const string IQS3TWS = "IQS3TWS";
        public const string PXSxTWS = "PXSxTWS";
        public const string AZQ700 = "AZQ700";
        public const string IQS630 = "IQS630";
        public const string IQS7210 = "IQS7210";
    }
}
