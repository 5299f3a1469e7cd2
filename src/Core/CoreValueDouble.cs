/*
 * Wraps one double behind the shared value interface, converting it to and from strings, other
 * numeric types and booleans. Every write goes through the Value setter, which marks the value as
 * set and reliable and raises Changed. As a result, each setter or arithmetic call raises exactly
 * one event.
 */
using System;
using System.Globalization;

namespace HMI.Core
{
    public class CoreValueDouble : CoreValue
    {
        /// <summary>
        /// Writing this field directly would skip the flags and the Changed event that the Value
        /// setter supplies.
        /// </summary>
        protected double _value;

        protected double Value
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
        public CoreValueDouble(String name, double initialValue, CoreObject parent = null)
            : base(name, "Double", parent)
        {
            // Using the setter makes a new value count as set and raises Changed during
            // construction.
            Value = initialValue;
        }

        // Duplicator
        public override CoreValue Duplicate()
        {
            // Copy name as a reference to the original name, just in case.
            return new CoreValueDouble(this.Name, this.Value);
        }

        public override String ValueAsString(Boolean localized = false)
        {
            if (localized == false)
            {
                // Unlocalised text always uses '.' as the decimal point, matching the invariant
                // parse in SetStringValue. For example, 1.5 gives "1.5", while the localised form
                // in a comma-decimal culture gives "1,5".
                return Value.ToString(CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                return Value.ToString();
            }
        }
        public override int ValueAsInt()
        {
            // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
            return (int)Value;
        }
        public override long ValueAsLong()
        {
            return (long)Value;
        }
        public override float ValueAsFloat()
        {
            return (float)Value;
        }
        public override double ValueAsDouble()
        {
            return Value;
        }
        public override bool ValueAsBool()
        {
            // NaN compares unequal to 0, so it reads as true.
            return (Value != 0);
        }

        public override void SetStringValue(String newValue)
        {
            try
            {
                // Text that fails to parse throws before the setter runs, so the value stays
                // unchanged and no event fires.
                Value = Double.Parse(newValue, CultureInfo.InvariantCulture);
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
            Value = newValue;
        }
        public override void SetDoubleValue(double newValue)
        {
            Value = newValue;
        }
        public override void SetBoolValue(Boolean newValue)
        {
            Value = newValue ? 1 : 0;
        }

        public override void SetValue(IValue otherValue)
        {
            // The other value's double view is used, so an int source converts exactly.
            Value = otherValue.ValueAsDouble();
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
            Value += amount;
        }
        public override void Add(IValue operand)
        {
            // Compound assignment reads Value and writes it back once, so each operation raises a
            // single Changed event.
            Value += operand.ValueAsDouble();
        }

        public override void Subtract(IValue operand)
        {
            Value -= operand.ValueAsDouble();
        }
        public override void Multiply(IValue operand)
        {
            Value *= operand.ValueAsDouble();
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
            // Any nonzero value, negative or fractional, becomes 0; only exactly 0 becomes 1.
            Value = Value == 0 ? 1 : 0;
        }

        public override bool IsEqualTo(IValue newValue)
        {
            // Equality is exact: the sum 0.1 + 0.2 stored here is not equal to an operand of 0.3.
            return (Value == newValue.ValueAsDouble());
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return (Value != newValue.ValueAsDouble());
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            return (Value > newValue.ValueAsDouble());
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return (Value >= newValue.ValueAsDouble());
        }
        public override bool IsLessThan(IValue newValue)
        {
            return (Value < newValue.ValueAsDouble());
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return (Value <= newValue.ValueAsDouble());
        }

        public override String DebugString()
        {
            // String.Format writes Value in the current culture, unlike the unlocalised
            // ValueAsString.
            return String.Format("{0} {1} = {2}\n", Type, Name, Value);
        }

    }
}
