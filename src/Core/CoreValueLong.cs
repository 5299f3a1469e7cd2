/*
 * Wraps one long behind the shared value interface. Strings are accepted in hex with a "0x" or "#"
 * prefix, or as invariant-culture decimal. Fractional inputs are truncated before storing. Every
 * write goes through the Value setter, which marks the value as set and reliable and raises
 * Changed once per operation. The narrower views, int and float, can lose bits or precision.
 */
using System;
using System.Globalization;

namespace HMI.Core
{
    public class CoreValueLong : CoreValue
    {
        /// <summary>
        /// Writing this field directly would skip the flags and the Changed event that the Value
        /// setter supplies.
        /// </summary>
        protected long _value;

        protected long Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _HasBeenSet = true;
                _IsUnreliable = false;
                // Fires on every assignment, including one that leaves the number unchanged.
                FireChanged();
            }
        }

        // CoreValue Constructor
        public CoreValueLong(String name, long initialValue, CoreObject parent = null)
            : base(name, "Long", parent)
        {
            Value = initialValue;
        }

        // Duplicator
        public override CoreValue Duplicate()
        {
            // Copy name as a reference to the original name, just in case.
            return new CoreValueLong(this.Name, this.Value);
        }

        public override String ValueAsString(Boolean localized = false)
        {
            // The localized flag is ignored; formatting always uses the current culture.
            return Value.ToString();
        }
        public override int ValueAsInt()
        {
            // The cast keeps only the low 32 bits: 0x100000005 gives 5.
            return (int)Value;
        }
        public override long ValueAsLong()
        {
            return Value;
        }
        public override float ValueAsFloat()
        {
            // The float conversion rounds large values: 16777217 becomes 16777216.
            return Value;
        }
        public override double ValueAsDouble()
        {
            return Value;
        }
        public override bool ValueAsBool()
        {
            return (Value != 0);
        }

        public override void SetStringValue(String newValue)
        {
            try
            {
                Int64 tmp;
                if (newValue.StartsWith("0x"))
                {
                    // Convert.ToInt64 with base 16 accepts the "0x" prefix and reads up to sixteen
                    // hex digits as two's complement, so "0xFFFFFFFFFFFFFFFF" gives -1.
                    tmp = Convert.ToInt64(newValue, 16);
                }
                else if (newValue.StartsWith("#"))
                {
                    String Color = newValue.Substring(1);
                    // "#FF" drops the '#' and gives 255.
                    tmp = System.Convert.ToInt64(Color, 16);
                }
                else
                {
                    // Decimal text is parsed with the invariant culture, independent of the
                    // machine's settings.
                    tmp = Int64.Parse(newValue, CultureInfo.InvariantCulture);
                }
                
                // This line is reached only after a successful parse, so bad text leaves the value
                // unchanged and raises no event.
                Value = tmp;
            }
            catch (Exception)
            {
                // Swallow exceptions
            }
        }
        public override void SetIntValue(int newValue)
        {
            Value = newValue;
        }
        public override void SetLongValue(long newValue)
        {
            Value = newValue;
        }
        public override void SetFloatValue(float newValue)
        {
            // Truncates toward zero: 2.9f gives 2 and -2.9f gives -2.
            Value = (long)newValue;
        }
        public override void SetDoubleValue(double newValue)
        {
            Value = (long)newValue;
        }
        public override void SetBoolValue(Boolean newValue)
        {
            Value = newValue ? 1 : 0;
        }

        public override void SetValue(IValue otherValue)
        {
            Value = otherValue.ValueAsLong();
        }

        public override void Increment()
        {
            Value += 1;
        }
        public override void Decrement()
        {
            Value -= 1;
        }

        public override void AddInt(int amount)
        {
            Value += amount;
        }
        public override void AddLong(long amount)
        {
            Value += amount;
        }
        public override void AddFloat(float amount)
        {
            // The amount is truncated before adding, so AddFloat(2.9f) adds 2.
            Value += (long)amount;
        }
        public override void AddDouble(double amount)
        {
            Value += (long)amount;
        }
        public override void Add(IValue operand)
        {
            // Add, Subtract and Multiply use the operand's long view, so a double operand is
            // truncated first.
            Value += operand.ValueAsLong();
        }

        public override void Subtract(IValue operand)
        {
            Value -= operand.ValueAsLong();
        }
        public override void Multiply(IValue operand)
        {
            Value *= operand.ValueAsLong();
        }

        public override void SetTrue()
        {
            Value = 1;
        }
        public override void SetFalse()
        {
            Value = 0;
        }
        public override void Toggle()
        {
            // Any nonzero value becomes 0; only 0 becomes 1.
            Value = Value == 0 ? 1 : 0;
        }

        public override bool IsEqualTo(IValue newValue)
        {
            // The operand is truncated to long before comparing, so a double 2.5 compares equal to
            // a stored 2.
            return (Value == newValue.ValueAsLong());
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return (Value != newValue.ValueAsLong());
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            return (Value > newValue.ValueAsLong());
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return (Value >= newValue.ValueAsLong());
        }
        public override bool IsLessThan(IValue newValue)
        {
            return (Value < newValue.ValueAsLong());
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return (Value <= newValue.ValueAsLong());
        }

        public override String DebugString()
        {
            return String.Format("{0} {1} = {2}\n", Type, Name, Value);
        }

    }
}
