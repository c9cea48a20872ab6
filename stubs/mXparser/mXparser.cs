// Stand-in for mXparser (org.mariuszgromada.math.mxparser, NuGet MathParser.org-mXparser), which
// NuGet does not serve here. Only the members that the program calls, written from its callers.
// NCalc evaluates; this file maps mXparser syntax onto it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using NCalc;
using NCalc.Handlers;

namespace org.mariuszgromada.math.mxparser
{
    /// <summary>
    /// A named number that an expression can use.
    /// </summary>
    public class Argument
    {
        public Argument(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public double Value { get; internal set; }
    }

    /// <summary>
    /// An expression in mXparser syntax. calculate() gives NaN instead of throwing.
    /// </summary>
    public class Expression
    {
        private const ExpressionOptions Options =
            ExpressionOptions.IgnoreCaseAtBuiltInFunctions   // sqrt, abs, ln, round, ... as in mXparser
            | ExpressionOptions.AllowBooleanCalculation      // (value > 5) * 2
            | ExpressionOptions.LongAsDefault                // 65536 * 65536 does not wrap
            | ExpressionOptions.OverflowProtection;          // a long overflow throws, giving NaN

        private readonly string ncalcText;
        private readonly List<Argument> arguments = new List<Argument>();

        public Expression(string expressionString)
        {
            ncalcText = Translate(expressionString);
        }

        public void addArguments(params Argument[] newArguments)
        {
            if (newArguments == null)
            {
                return;
            }
            foreach (Argument argument in newArguments)
            {
                if (argument != null)
                {
                    arguments.Add(argument);
                }
            }
        }

        /// <summary>
        /// Sets every argument of that name; a name that was never added is ignored.
        /// </summary>
        public void setArgumentValue(string name, double value)
        {
            foreach (Argument argument in arguments)
            {
                if (argument.Name == name)
                {
                    argument.Value = value;
                }
            }
        }

        /// <summary>
        /// The first argument of that name, or null.
        /// </summary>
        public Argument getArgument(string name)
        {
            return arguments.Find(argument => argument.Name == name);
        }

        /// <summary>
        /// The value, with true/false as 1/0; NaN for an empty text, a syntax error, an unknown
        /// name, a division by zero or any other failure.
        /// </summary>
        public double calculate()
        {
            if (ncalcText == null)
            {
                return double.NaN;
            }
            try
            {
                var ncalc = new NCalc.Expression(ncalcText, CultureInfo.InvariantCulture) { Options = Options };
                ncalc.EvaluateParameter += SupplyParameter;
                ncalc.Functions["log"] = LogBaseFirst;
                ncalc.Functions["ceil"] = data => Math.Ceiling(ToDouble(data.Evaluate(0)));
                return ToResult(ncalc.Evaluate());
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        /// <summary>
        /// mXparser's operators that NCalc writes otherwise, longest first: bitwise "@<<", "@>>",
        /// "@&", "@|"; logical "&&", "||", not-equal "~=", not "~", and "&", "|" (logical in
        /// mXparser, bitwise in NCalc); power "^" (NCalc's "^" is XOR) and modulo "#".
        /// </summary>
        private static readonly string[,] Operators =
        {
            { "@<<", "<<" }, { "@>>", ">>" }, { "@&", "&" }, { "@|", "|" }, { "&&", "&&" }, { "||", "||" },
            { "~=", "!=" }, { "~", "!" }, { "&", "&&" }, { "|", "||" }, { "^", "**" }, { "#", "%" },
        };

        /// <summary>
        /// Rewrites the Operators in NCalc's form; all other text goes to NCalc as written.
        /// </summary>
        private static string Translate(string mxparserText)
        {
            if (string.IsNullOrWhiteSpace(mxparserText))
            {
                return null;
            }
            var ncalcText = new StringBuilder();
            for (int i = 0; i < mxparserText.Length;)
            {
                int found = 0;
                while (found < Operators.GetLength(0) && string.CompareOrdinal(mxparserText, i, Operators[found, 0], 0, Operators[found, 0].Length) != 0)
                {
                    found++;
                }
                bool isOperator = found < Operators.GetLength(0);
                ncalcText.Append(isOperator ? Operators[found, 1] : mxparserText[i].ToString());
                i += isOperator ? Operators[found, 0].Length : 1;
            }
            return ncalcText.ToString();
        }

        /// <summary>
        /// Names are case-sensitive. An added argument comes before the constants pi and e; an
        /// unknown name gets no result, so NCalc throws.
        /// </summary>
        private void SupplyParameter(string name, ParameterEventArgs args)
        {
            Argument argument = getArgument(name);
            if (argument != null)
            {
                args.Result = argument.Value;
            }
            else if (name == "pi")
            {
                args.Result = Math.PI;
            }
            else if (name == "e")
            {
                args.Result = Math.E;
            }
        }

        /// <summary>
        /// mXparser's log(base, x); NCalc's own Log takes the base second.
        /// </summary>
        private static object LogBaseFirst(FunctionData data)
        {
            if (data.Count != 2)
            {
                throw new ArgumentException("log takes (base, x)");
            }
            return Math.Log(ToDouble(data.Evaluate(1)), ToDouble(data.Evaluate(0)));
        }

        private static double ToDouble(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static double ToResult(object result)
        {
            if (result is bool flag)
            {
                return flag ? 1 : 0;
            }
            if (result == null || result is string)
            {
                return double.NaN;
            }
            double number = ToDouble(result);
            // NCalc gives Infinity for x/0 where mXparser gives NaN.
            return double.IsInfinity(number) ? double.NaN : number;
        }
    }

    public static class License
    {
        /// <summary>
        /// The program confirms non-commercial use at start; the stand-in has no licence to check.
        /// </summary>
        public static void iConfirmNonCommercialUse(string signature)
        {
        }
    }
}
