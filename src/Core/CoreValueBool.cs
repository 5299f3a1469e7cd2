using System;
using HMI.Utils;

namespace HMI.Core
{
  /// <summary>
  /// Numbers map 0 to false and any nonzero value to true. Numeric reads give 1 or 0.
  /// </summary>
  public class CoreValueBool : CoreValue
  {
		protected bool _value;
    protected bool Value {
			get { return _value; }
			// Every set, even to the same value, marks the value as set, clears the unreliable
			// flag and fires Changed.
			set {
				_value = value; _HasBeenSet = true; _IsUnreliable = false; FireChanged();
			}
		}
      
    public CoreValueBool(string name, bool initialValue, CoreObject parent = null)
      : base(name, "Bool", parent)
    {
      // Goes through the property, so a new instance already has HasBeenSet true and has fired
      // Changed.
      Value = initialValue;
    }

    /// <summary>
    /// This function makes a copy of the IValue
    /// This is required by CoreValueRefs that take on values "dirty"
    /// </summary>
    public override CoreValue Duplicate()
    {
      // The copy keeps only the name and the value. Its parent is not carried over, and its flags
      // come out as set and reliable.
      return new CoreValueBool(this.Name, Value);
    }

    /// <summary>
    /// This function returns number of 0 (or 1).
    /// </summary>
    public override string ValueAsString(bool localized = false)
    {
      // Returns "1" or "0" rather than "True" or "False", and ignores localized.
      return Value ? "1" : "0";
    }

    /// <summary>
    /// This function returns a signed 32-bit integer.
    /// </summary>
    public override int ValueAsInt()
    {
      return Value ? 1 : 0;
    }
    /// <summary>
    /// This function returns a signed 64-bit integer.
    /// </summary>
    public override long ValueAsLong()
    {
      return Value ? 1 : 0;
    }

    /// <summary>
    /// This function returns a 32-bit floating-point number.
    /// </summary>
    public override float ValueAsFloat()
    {
      return Value ? 1f : 0f;
    }

    /// <summary>
    /// This function returns a 64-bit floating-point number.
    /// </summary>
    public override double ValueAsDouble()
    {
      return Value ? 1d : 0d;
    }

    /// <summary>
    /// This function returns the boolean value.
    /// </summary>
    public override bool ValueAsBool()
    {
      return Value;
    }

    /// <summary>
    /// This function supports setting boolean values as strings
    /// </summary>
    public override void SetStringValue(string newValue)
    {
      try
      {
        // Text rejected by Util.ParseBool leaves the value and flags untouched and fires nothing.
        Value = Util.ParseBool(newValue);
      }
      catch (Exception)
      {
        // unparsable value--ignore change
      }
    }
    /// <summary>
    /// This function supports setting 32-bit values as integers; 0 is false, nonzero is true
    /// </summary>
    public override void SetIntValue(int newValue)
    {
      Value = !(newValue == 0);
    }
    /// <summary>
    /// This function supports setting 64-bit values as longs; 0 is false, nonzero is true
    /// </summary>
    public override void SetLongValue(long newValue)
    {
      Value = !(newValue == 0);
    }

    /// <summary>
    /// This function supports setting 32-bit floating point values as floats; 0 is false, nonzero is true
    /// </summary>
    public override void SetFloatValue(float newValue) {
      // NaN gives true. -0f equals 0f, so it gives false.
      Value = float.IsNaN(newValue) || (newValue != 0f);
    }

    /// <summary>
    /// This function supports setting 64-bit floating point values as doubles; 0 is false, nonzero is true
    /// </summary>
    public override void SetDoubleValue(double newValue)
    {
      Value = double.IsNaN(newValue) || (newValue != 0.0);
    }

    /// <summary>
    /// This function supports setting booleans as booleans
    /// </summary>
    public override void SetBoolValue(bool newValue)
    {
      Value = newValue;
    }

    /// <summary>
    /// This function supports copying one value to another (this value is changed)
    /// </summary>
    public override void SetValue(IValue otherValue)
    {
      Value = otherValue.ValueAsBool();
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void Increment()
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void Decrement()
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void AddInt(int amount)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void AddLong(long amount)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void AddFloat(float amount)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void AddDouble(double amount)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void Add(IValue operand)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void Subtract(IValue operand)
    {
    }

    /// <summary>
    /// Has no effect on a boolean value
    /// </summary>
    public override void Multiply(IValue operand)
    {
    }

    /// <summary>
    /// Quick setter to true value
    /// </summary>
    public override void SetTrue()
    {
      SetBoolValue(true);
    }

    /// <summary>
    /// Quick setter to false value
    /// </summary>
    public override void SetFalse()
    {
      SetBoolValue(false);
    }

    /// <summary>
    /// Quick setter to the opposite truth value
    /// </summary>
    public override void Toggle()
    {
      // Goes through SetBoolValue, so it fires Changed like any other set.
      SetBoolValue(!(this.ValueAsBool()));
    }

    /// <summary>
    /// Tests for equality to the specified IValue
    /// </summary>
    public override bool IsEqualTo(IValue newValue)
    {
      return Value == newValue.ValueAsBool();
    }

    /// <summary>
    /// Tests for inequality to the specified IValue
    /// </summary>
    public override bool IsNotEqualTo(IValue newValue)
    {
      return Value != newValue.ValueAsBool();
    }

    /// <summary>
    /// Tests for greater-than semantics to the specified IValue
    /// </summary>
    public override bool IsGreaterThan(IValue newValue)
    {
      // Returns true only when this value is true and the operand is false.
      return (Value && !newValue.ValueAsBool());
    }

    /// <summary>
    /// Tests for greater-than or equality semantics to the specified IValue
    /// </summary>
    public override bool IsGreaterThanOrEqualTo(IValue newValue)
    {
      return (Value || !newValue.ValueAsBool());
    }

    /// <summary>
    /// Tests for less-than semantics to the specified IValue
    /// </summary>
    public override bool IsLessThan(IValue newValue)
    {
      return (!Value && newValue.ValueAsBool());
    }

    /// <summary>
    /// Tests for less-than or equality semantics to the specified IValue
    /// </summary>
    public override bool IsLessThanOrEqualTo(IValue newValue)
    {
      return !Value || newValue.ValueAsBool();
    }

    /// <summary>
    /// This function returns a debug string
    /// </summary>
    public override string DebugString()
    {
      // Prints the value through bool's ToString as "True" or "False", unlike ValueAsString.
      return String.Format("{0} {1} = {2}\n", this.Type, this.Name, Value);
    }
  }
}
