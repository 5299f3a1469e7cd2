using HMI.Utils;

namespace HMI.Core
{
	/// <summary>
	/// Defines common abstract methods for all CoreValue classes
	/// </summary>
	public abstract class CoreValue : CoreObject, IValue {
		/// <summary>
		/// This field is true iff this CoreValue was set by a device but this value is believed to be unreliable
		/// </summary>
		protected bool _IsUnreliable;
		/// <summary>
		/// Setting either flag fires Changed, even when the stored flag is unchanged.
		/// </summary>
		public virtual bool IsUnreliable { get { return _IsUnreliable; } set { _IsUnreliable = value; FireChanged(); } }
		
		/// <summary>
		/// This field is true iff this CoreValue has been set by a device since its instantiation.
		/// This field is used to mitigate cascading element visual updates when wrong/default values are sent during connection setup.
		/// </summary>
		protected bool _HasBeenSet;
		public virtual bool HasBeenSet { get { return _HasBeenSet; } set { _HasBeenSet = value; FireChanged(); } }

		// IValue and constructor members
		public abstract CoreValue Duplicate();
		
		public abstract string ValueAsString(bool localized = false);
		public abstract int ValueAsInt();
		public abstract long ValueAsLong();
		public abstract float ValueAsFloat();
		public abstract double ValueAsDouble();
		public abstract bool ValueAsBool();
		
		public abstract void SetStringValue(string newValue);
		public abstract void SetIntValue(int newValue);
		public abstract void SetLongValue(long newValue);
		public abstract void SetFloatValue(float newValue);
		public abstract void SetDoubleValue(double newValue);
		public abstract void SetBoolValue(bool newValue);
		
		public abstract void SetValue(IValue otherValue);
		public abstract void Increment();
		public abstract void Decrement();
		public abstract void AddInt(int amount);
		public abstract void AddLong(long amount);
		public abstract void AddFloat(float amount);
		public abstract void AddDouble(double amount);
		public abstract void Add(IValue operand);
		public abstract void Subtract(IValue operand);
		public abstract void Multiply(IValue operand);
		public abstract void SetTrue();
		public abstract void SetFalse();
		public abstract void Toggle();
		public abstract bool IsEqualTo(IValue newValue);
		public abstract bool IsNotEqualTo(IValue newValue);
		public abstract bool IsGreaterThan(IValue newValue);
		public abstract bool IsGreaterThanOrEqualTo(IValue newValue);
		public abstract bool IsLessThan(IValue newValue);
		public abstract bool IsLessThanOrEqualTo(IValue newValue);
		
		/// <summary>
		/// This constructor initializes a CoreValue with a name and a type.
		/// </summary>
		public CoreValue(string name, string type, CoreObject parent = null) : base(name, type, parent) { }
		
		/// <summary>
		/// This function initializes a CoreValue with a name, type, and a string value representing its value.
		/// </summary>
		public CoreValue(string name, string type, string s, CoreObject parent = null) : base(name, type, parent) {
			// Calls the abstract SetStringValue from the base constructor. It runs before the
			// subclass constructor body, and any Changed it fires happens during construction.
			this.SetStringValue(s);
		}
	}
}
