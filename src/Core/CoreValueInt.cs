/*
 * Wraps one int behind the shared value interface. Strings are accepted in hex with a "0x" or "#"
 * prefix, or in decimal. Wider and fractional inputs are truncated to an int before storing. Every
 * write goes through the Value setter, which marks the value as set and reliable and raises
 * Changed once per operation.
 */
using System;

namespace HMI.Core
{
    public class CoreValueInt:CoreValue
    {
        /// <summary>
        /// Writing this field directly would skip the flags and the Changed event that the Value
        /// setter supplies.
        /// </summary>
        protected int _value;

        protected int Value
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
        public CoreValueInt(String name, int initialValue, CoreObject parent = null)
            : base( name, "Int", parent)
        {
            Value = initialValue;
        }

        // Duplicator
        public override CoreValue Duplicate()
        {
            // Copy name as a reference to the original name, just in case.
            return new CoreValueInt(this.Name, this.Value);
        }
        
        public override String ValueAsString(Boolean localized = false)
        {
            // The localized flag is ignored; formatting always uses the current culture.
            return Value.ToString();
        }
        public override int ValueAsInt()
        {
            return Value;
        }
        public override long ValueAsLong()
        {
            return Value;
        }
        public override float ValueAsFloat()
        {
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
                Int32 tmp;
                // Examples: "0x1F" and "#1F" both give 31, "0xFFFFFFFF" gives -1, and "42" gives
                // 42.
                if (newValue.StartsWith("0x"))
                {
                    // Convert.ToInt32 with base 16 accepts the "0x" prefix and reads up to eight
                    // hex digits as two's complement.
                    tmp = Convert.ToInt32(newValue,16);
                }
                else if (newValue.StartsWith("#"))
                {
                    String Color = newValue.Substring(1);
                    tmp = System.Convert.ToInt32(Color, 16);
                }
                else
                {
                    // Int32.Parse here uses the current culture, whereas the long, float and
                    // double classes parse with the invariant culture.
                    tmp =  Int32.Parse(newValue);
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
            // The cast keeps only the low 32 bits: 4294967297 becomes 1.
            Value = (int)newValue;
        }
        public override void SetFloatValue(float newValue)
        {
            // Truncates toward zero: 2.7f gives 2 and -2.7f gives -2.
            Value = (int)newValue;
        }
        public override void SetDoubleValue(double newValue)
        {
            Value = (int)newValue;
        }
        public override void SetBoolValue(Boolean newValue)
        {
            Value = newValue ? 1 : 0;
        }

        public override void SetValue(IValue otherValue)
        {
            Value = otherValue.ValueAsInt();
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
            // In the default unchecked context, int overflow wraps: int.MaxValue plus 1 gives
            // int.MinValue.
            Value += amount;
        }
        public override void AddLong(long amount)
        {
            Value += (int)amount;
        }
        public override void AddFloat(float amount)
        {
            // The amount is truncated before adding, so AddFloat(0.9f) adds 0 but still raises
            // Changed.
            Value += (int)amount;
        }
        public override void AddDouble(double amount)
        {
            Value += (int)amount;
        }
        public override void Add(IValue operand)
        {
            // Add, Subtract and Multiply use the operand's int view, so a double operand is
            // truncated first.
            Value += operand.ValueAsInt();
        }

        public override void Subtract(IValue operand)
        {
            Value -= operand.ValueAsInt();
        }
        public override void Multiply(IValue operand)
        {
            Value *= operand.ValueAsInt();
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
            // The operand is truncated to int before comparing, so a double 2.5 compares equal to
            // a stored 2.
            return (Value == newValue.ValueAsInt());
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return (Value != newValue.ValueAsInt());
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            return (Value > newValue.ValueAsInt());
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return (Value >= newValue.ValueAsInt());
        }
        public override bool IsLessThan(IValue newValue)
        {
            return (Value < newValue.ValueAsInt());
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return (Value <= newValue.ValueAsInt());
        }

        public override String DebugString()
        {
            // Unlike ValueAsString, this output carries the type and name as well as the value.
            return String.Format("{0} {1} = {2}\n", Type, Name, Value);
        }

    }
}
