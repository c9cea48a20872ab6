using System;
using System.Collections.Generic;

namespace CommonModule
{
    /// <summary>
    /// The arguments of a chip XML Math node, as the modules that show or log a streamed value use
    /// them: "name=i:range" is read from the streamed sample (signed where SignedArguments names
    /// it), "name=Tree setting path" takes the setting's value that the tree keeps in
    /// SettingPathsForMath_Logging; "name=number" keeps the value it was added with. Each value goes
    /// to setArgumentValue, the expression's own (mXparser's Expression.setArgumentValue).
    /// </summary>
    public static class MathArguments
    {
        public static void SetFromSample(Action<string, double> setArgumentValue, List<string> mathArguments, List<string> signedArguments, List<byte> sample, string endian)
        {
            foreach (string argument in mathArguments)
            {
                string name = argument.Split('=')[0];
                string source = argument.Split('=')[1];
                if (argument.Contains("i:"))
                {
                    string signed = signedArguments.Contains(name) ? "true" : "false";
                    setArgumentValue(name, CommonFunctions.CalculateValueFromBytes(sample, source.Split(':')[1], signed, endian));
                }
                else if (ICModel.CurrentIC.SettingPathsForMath_Logging.TryGetValue(source, out int setting))
                {
                    setArgumentValue(name, setting);
                }
            }
        }
    }
}
