// Replacement for SimpleJSON.NET (not served): only the members the game calls.
using System.Collections.Generic;

namespace SimpleJSON
{
    /// <summary>One node of a decoded JSON tree.</summary>
    public class JObject
    {
        public JObjectKind Kind { get; private set; }

        public Dictionary<string, JObject> ObjectValue { get; private set; }

        /// <summary>The array's items; the list itself may be changed in place.</summary>
        public List<JObject> ArrayValue { get; private set; }

        public string StringValue { get; private set; }
        public bool BooleanValue { get; private set; }

        /// <summary>True when the number was written with a fraction or an exponent.</summary>
        public bool IsFractional { get; private set; }

        /// <summary>The integer value; 0 for fractional numbers and integers beyond the long range.</summary>
        public long LongValue { get; private set; }

        public double DoubleValue { get; private set; }

        private JObject(JObjectKind kind)
        {
            Kind = kind;
        }

        public static JObject CreateString(string str)
        {
            return new JObject(JObjectKind.String) { StringValue = str };
        }

        public static JObject CreateBoolean(bool b)
        {
            return new JObject(JObjectKind.Boolean) { BooleanValue = b };
        }

        public static JObject CreateNull()
        {
            return new JObject(JObjectKind.Null);
        }

        public static JObject CreateArray(List<JObject> list)
        {
            return new JObject(JObjectKind.Array) { ArrayValue = list };
        }

        public static JObject CreateObject(Dictionary<string, JObject> dict)
        {
            return new JObject(JObjectKind.Object) { ObjectValue = dict };
        }

        internal static JObject CreateInteger(long value)
        {
            return new JObject(JObjectKind.Number) { LongValue = value, DoubleValue = value };
        }

        internal static JObject CreateHugeInteger(double value)
        {
            return new JObject(JObjectKind.Number) { DoubleValue = value };
        }

        internal static JObject CreateFractional(double value)
        {
            return new JObject(JObjectKind.Number) { IsFractional = true, DoubleValue = value };
        }
    }
}
