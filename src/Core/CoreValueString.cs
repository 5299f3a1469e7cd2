/*
 * Holds a value as text and converts it on demand. Numeric reads parse the text as a double with
 * invariant formatting and then cast it down, and numeric writes format the number back into text.
 * Arithmetic reads and parses the text, computes, then writes the result back. Every write goes
 * through the Value setter, which marks the value as set and reliable and then fires the change
 * notification. Equality checks compare the text, while ordering checks compare the parsed
 * numbers.
 */
using System;

namespace HMI.Core
{
    public class CoreValueString : CoreValue
    {
        protected string _value;
        /// <summary>
        /// The setter has no same-value check, so assigning identical text still calls FireChanged.
        /// </summary>
        protected string Value 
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

                FireChanged();
            }
        }

        public CoreValueString(string name, string initialValue, CoreObject parent = null)
            : base(name, "String", parent)
        {
            // Assigning through the property means even the initial text counts as set and raises
            // a change.
            Value = initialValue;
        }

        public override CoreValue Duplicate()
        {
            // No parent is passed, so the copy keeps the name and text but has a null parent.
            return new CoreValueString(Name, Value);
        }

        public override string ValueAsString(bool localized = false)
        {
            return Value;
        }

        public override int ValueAsInt()
        {
            // Parsing as a double before the cast truncates toward zero: "3.9" gives 3 and "-3.9"
            // gives -3. Text that is not a number makes double.Parse throw.
            return (int)double.Parse(Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        public override long ValueAsLong()
        {
            return (long)double.Parse(Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        public override float ValueAsFloat()
        {
            return (float)double.Parse(Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        public override double ValueAsDouble()
        {
            return double.Parse(Value, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        public override bool ValueAsBool()
        {
            // The empty, "false" and "true" (as SetBoolValue writes) checks come first because
            // double.Parse would throw on each. Any other text must parse as a number. The int
            // check truncates, so "0.5" reads as false.
            if (Value.ToLower() == "true")
                return true;
            if (Value.Length == 0 || Value.ToLower() == "false" || ValueAsInt() == 0.0 || ValueAsFloat() == 0)
                return false;
            return true;
        }

        public override void SetStringValue(string newValue) { Value = newValue; }
        public override void SetIntValue(int newValue) { Value = newValue.ToString(); }
        public override void SetLongValue(long newValue) { Value = newValue.ToString(); }
        // Written with '.' as the decimal point, as the ValueAs readers parse it.
        public override void SetFloatValue(float newValue) { Value = newValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo); }
        public override void SetDoubleValue(double newValue) { Value = newValue.ToString(System.Globalization.NumberFormatInfo.InvariantInfo); }
        /// <summary>
        /// Writes "True" or "False", which ValueAsBool reads back through its lower-case
        /// comparison.
        /// </summary>
        public override void SetBoolValue(bool newValue) { Value = newValue.ToString(); }

        public override void SetValue(IValue otherValue)
        {
            // Only the other value's unlocalized text is copied, whatever its type.
            Value = otherValue.ValueAsString();
        }

        public override void Increment()
        {
            // This round trip goes through long, so "2.7" is truncated to 2 and becomes "3".
            SetLongValue(ValueAsLong() + 1);
        }
        public override void Decrement()
        {
            SetLongValue(ValueAsLong() - 1);
        }
        public override void AddInt(int amount)
        {
            SetIntValue(ValueAsInt() + amount);
        }
        public override void AddLong(long amount)
        {
            SetLongValue(ValueAsLong() + amount);
        }
        public override void AddFloat(float amount)
        {
            SetFloatValue(ValueAsFloat() + amount);
        }
        public override void AddDouble(double amount)
        {
            SetDoubleValue(ValueAsDouble() + amount);
        }
        public override void Add(IValue operand)
        {
            // The operand's concrete type picks the width of the arithmetic. An int operand
            // truncates this value to int first, so "2.5" plus 1 gives "3". An operand of any
            // other type, including another string value, leaves the value unchanged.
            if (operand is CoreValueInt)
                AddInt(operand.ValueAsInt());
            else
            if (operand is CoreValueLong)
                AddLong(operand.ValueAsLong());
            else
            if (operand is CoreValueFloat)
                AddFloat(operand.ValueAsFloat());
            else
            if (operand is CoreValueDouble)
                AddDouble(operand.ValueAsDouble());
        }
        public override void Subtract(IValue operand)
        {
            // Negates the operand and reuses the Add methods, so the same type rules and
            // truncation apply.
            if (operand is CoreValueInt)
                AddInt(-operand.ValueAsInt());
            else
            if (operand is CoreValueLong)
                AddLong(-operand.ValueAsLong());
            else
            if (operand is CoreValueFloat)
                AddFloat(-operand.ValueAsFloat());
            else
            if (operand is CoreValueDouble)
                AddDouble(-operand.ValueAsDouble());
        }
        public override void Multiply(IValue operand)
        {
            // Always uses doubles, whatever the operand's type: "2" times 1.5 gives "3".
            Value = (ValueAsDouble() * operand.ValueAsDouble()).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        public override void SetTrue()
        {
            Value = "1";
        }
        public override void SetFalse()
        {
            Value = "0";
        }
        public override void Toggle()
        {
            // Writes "1" or "0" rather than words, so "True" toggles to "0".
            if (ValueAsBool())
                Value = "0";
            else
                Value = "1";
        }

        public override bool IsEqualTo(IValue newValue)
        {
            // The comparison is exact text, so "1" and "1.0" are unequal even though both ordering
            // checks treat them as the same number.
            return Value == newValue.ValueAsString();
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return Value != newValue.ValueAsString();
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            // Both sides are parsed as doubles, so text that is not numeric on either side throws.
            return ValueAsDouble() > newValue.ValueAsDouble();
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return ValueAsDouble() >= newValue.ValueAsDouble();
        }
        public override bool IsLessThan(IValue newValue)
        {
            return ValueAsDouble() < newValue.ValueAsDouble();
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return ValueAsDouble() <= newValue.ValueAsDouble();
        }

        public override string DebugString()
        {
            // Ends with a newline, so successive outputs each take their own line when joined.
            return $"{Type} {Name} = {Value}\n";
        }
    }
}
