/*
 * Wraps one float behind the shared value interface, converting it to and from strings, other
 * numeric types and booleans. Every write goes through the Value setter, which marks the value as
 * set and reliable and raises Changed. Wider inputs, whether doubles, longs or another value's
 * float view, are rounded to float precision before they are stored or compared.
 */
using System;
using System.Globalization;

namespace HMI.Core
{
    public class CoreValueFloat : CoreValue
    {
        /// <summary>
        /// Writing this field directly would skip the flags and the Changed event that the Value
        /// setter supplies.
        /// </summary>
        protected float _value;

        protected float Value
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
        public CoreValueFloat(String name, float initialValue, CoreObject parent = null)
            : base(name, "Float", parent)
        {
            Value = initialValue;
        }

        // Duplicator
        public override CoreValue Duplicate()
        {
            // Copy name as a reference to the original name, just in case.
            return new CoreValueFloat(this.Name, this.Value);
        }

        public override String ValueAsString(Boolean localized = false)
        {
            if (localized == false)
            {
                // Unlocalised text always uses '.' as the decimal point, so it can be read back by
                // the invariant parse in SetStringValue.
                return Value.ToString(CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                return Value.ToString();
            }
        }
        public override int ValueAsInt()
        {
            // The cast truncates toward zero: 2.9f gives 2 and -2.9f gives -2.
            return (int)Value;
        }
        public override long ValueAsLong()
        {
            return (long)Value;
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
            return (Value != 0f);
        }

        public override void SetStringValue(String newValue)
        {
            try
            {
                // Text that fails to parse throws before the setter runs, so the value stays
                // unchanged and no event fires.
                Value = float.Parse(newValue, CultureInfo.InvariantCulture);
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
            // Large longs lose precision in the conversion: 16777217 is stored as 16777216.
            Value = newValue;
        }
        public override void SetFloatValue(float newValue)
        {
            Value = newValue;
        }
        public override void SetDoubleValue(double newValue)
        {
            // The narrowing keeps about seven significant digits, so a double such as 0.1 is
            // stored as the nearest float.
            Value = (float)newValue;
        }
        public override void SetBoolValue(Boolean newValue)
        {
            Value = newValue ? 1f : 0f;
        }

        public override void SetValue(IValue otherValue)
        {
            Value = otherValue.ValueAsFloat();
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
            Value += amount;
        }
        public override void AddDouble(double amount)
        {
            // The amount is narrowed to float before the addition, not after it.
            Value += (float)amount;
        }
        public override void Add(IValue operand)
        {
            // Compound assignment reads Value and writes it back once, so each operation raises a
            // single Changed event.
            Value += operand.ValueAsFloat();
        }

        public override void Subtract(IValue operand)
        {
            Value -= operand.ValueAsFloat();
        }
        public override void Multiply(IValue operand)
        {
            Value *= operand.ValueAsFloat();
        }

        public override void SetTrue()
        {
            Value = 1f;
        }
        public override void SetFalse()
        {
            Value = 0f;
        }
        public override void Toggle()
        {
            // Any nonzero value becomes 0f; only exactly 0f becomes 1f.
            Value = Value == 0f ? 1f : 0f;
        }

        public override bool IsEqualTo(IValue newValue)
        {
            // Operands are compared through their float view, so a double is rounded to float
            // first; a double 0.1 therefore equals a stored 0.1f.
            return (Value == newValue.ValueAsFloat());
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return (Value != newValue.ValueAsFloat());
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            return (Value > newValue.ValueAsFloat());
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return (Value >= newValue.ValueAsFloat());
        }
        public override bool IsLessThan(IValue newValue)
        {
            return (Value < newValue.ValueAsFloat());
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return (Value <= newValue.ValueAsFloat());
        }

        public override String DebugString()
        {
            // String.Format writes Value in the current culture, unlike the unlocalised
            // ValueAsString.
            return String.Format("{0} {1} = {2}\n", Type, Name, Value);
        }

    }
}
