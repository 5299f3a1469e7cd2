/*
 * Wraps a CoreStruct as a typed variable whose value lives in the struct's "Value" member.
 * PostInitialize adds that member with a storage type chosen from DataType at that moment.
 * UpdateMember fills DataType, byte length and encoding from other struct members. Every mutator
 * changes the Value member and then runs the registered conditional events against it, while the
 * conversion and comparison methods only read it. CanParse and CheckDataRange test text input
 * against the type and the optional MinValue and MaxValue members.
 */
using System;
using HMI.Actions;
using HMI.Core;
using HMI.DataHandling;
using HMI.Events;
using HMI.Utils;
using HMI.Views;
using System.Collections.Generic;
using System.Globalization;

namespace HMI.Variables
{
    public class Variable : CoreObjectView, IValue
    {
        #region Properties
        /// <summary>
        /// Public flag set by Lock and cleared by Unlock, and this class only sets it and never
        /// reads it.
        /// </summary>
        public bool IsLocked;
        public DataType DataType { get; set; }
        public int DataLength { get; set; }
        public string CharacterEncoding { get; set; }
        /// <summary>
        /// Reads the core struct's name, and the setter discards any value.
        /// </summary>
        public string Name { get { return this.coreStruct.Name; } private set { } }
        public CoreValue Value
        {
            // Fetched from the core struct on every access, so a replaced member is seen at once,
            // and the setter discards assignments.
            get { return (CoreValue)coreStruct.GetMember("Value"); }
            protected set { }
        }
        /// <summary>
        /// The as casts yield null when the member is not an IValue, and CheckDataRange treats null
        /// as no bound.
        /// </summary>
        public IValue MinValue { get { return coreStruct.GetMember("MinValue") as IValue; } }
        public IValue MaxValue { get { return coreStruct.GetMember("MaxValue") as IValue; } }
        #endregion
        /// <summary>
        /// Events offered the value after each local mutation, held in a list that stays null until
        /// Initialize runs.
        /// </summary>
        List<ConditionalEvent> conditionalEvents;
        #region Methods
        public Variable(CoreStruct theCoreStruct) : base(theCoreStruct)
        {
			
        }
        protected override void Initialize()
        {
            base.Initialize();
            conditionalEvents = new List<ConditionalEvent>();
        }

        /// <summary>
        /// Replaces the base step entirely by adding the Value member, without calling
        /// base.PostInitialize.
        /// </summary>
        protected override void PostInitialize()
        {
            AddValueFieldByDataType();
        }

        /// <summary>
        /// Storage types: BOOL maps to bool, and Integer, INT, DINT and UINT map to int. UDINT maps
        /// to long because its unsigned range exceeds int. REAL maps to float, and STRING and any
        /// other type map to an empty string.
        /// </summary>
        protected virtual void AddValueFieldByDataType()
        {
            switch (DataType)
            {
                case DataType.BOOL: 
                    coreStruct.AddMember(new CoreValueBool("Value", false));
                    break;
                case DataType.Integer:
                case DataType.INT:
                case DataType.DINT:
                case DataType.UINT:
                    coreStruct.AddMember(new CoreValueInt("Value", 0));
                    break;
                case DataType.UDINT:
                    coreStruct.AddMember(new CoreValueLong("Value", 0));
                    break;
                case DataType.REAL:
                    coreStruct.AddMember(new CoreValueFloat("Value", 0));
                    break;
                case DataType.STRING:
                    coreStruct.AddMember(new CoreValueString("Value", ""));
                    break;
                default:
                    coreStruct.AddMember(new CoreValueString("Value", ""));
                    break;
            }
        }

        /// <summary>
        /// After the base handling, copies the DataType, NoOfBytes and Encoding members into
        /// properties. Other names are ignored, and exceptions from parsing are caught and only
        /// traced.
        /// </summary>
        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);

            try
            {
                String memberName = member.Name;

                switch (memberName)
                {
                    case "DataType":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            // Changing DataType here does not replace an existing Value member,
                            // which keeps the storage type it was created with.
                            DataType = Enums.ParseDataType(theValue.ValueAsString());
                        } 
                        break;
                    case "NoOfBytes":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            DataLength = theValue.ValueAsInt();
                        } 
                        break;
                    case "Encoding":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            CharacterEncoding = theValue.ValueAsString();
                        } 
                        break;
					case "Value":
                        break;
                }
            }
            catch (Exception)
            {
                Trace.Debug("Error in UpdateMember() for Variable");
            }
        }

        /// <summary>
        /// Conversions and comparisons delegate to the Value member and never trigger conditional
        /// events.
        /// </summary>
        public virtual string ValueAsString(bool localized = false)
        {
            return Value.ValueAsString(localized);
        }
        public virtual int ValueAsInt()
        {
            return Value.ValueAsInt();
        }
        public virtual long ValueAsLong()
        {
            return Value.ValueAsLong();
        }
        public virtual float ValueAsFloat()
        {
            return Value.ValueAsFloat();
        }
        public virtual double ValueAsDouble()
        {
            return Value.ValueAsDouble();
        }
        public virtual bool ValueAsBool()
        {
            return Value.ValueAsBool();
        }
        /// <summary>
        /// Each mutator changes Value first and then offers the updated Value to every conditional
        /// event, and RemoteVariable overrides these to queue device writes instead.
        /// </summary>
        public virtual void SetStringValue(string newValue)
        {
            Value.SetStringValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetIntValue(int newValue)
        {
            Value.SetIntValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetLongValue(long newValue)
        {
            Value.SetLongValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetFloatValue(float newValue)
        {
            Value.SetFloatValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetDoubleValue(double newValue)
        {
            Value.SetDoubleValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetBoolValue(bool newValue)
        {
            Value.SetBoolValue(newValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetValue(IValue otherValue)
        {
            Value.SetValue(otherValue);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void Increment()
        {
            Value.Increment();
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void Decrement()
        {
            Value.Decrement();
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void AddInt(int amount)
        {
            Value.AddInt(amount);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void AddLong(long amount)
        {
            Value.AddLong(amount);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void AddFloat(float amount)
        {
            Value.AddFloat(amount);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void AddDouble(double amount)
        {
            Value.AddDouble(amount);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void Add(IValue operand)
        {
            Value.Add(operand);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void Subtract(IValue operand)
        {
            Value.Subtract(operand);
            TryProcessConditionalEventsWithValue(Value);
        }
        /// <summary>
        /// RemoteVariable has no Multiply override, so on a RemoteVariable this still changes the
        /// local value directly rather than queuing a device write.
        /// </summary>
        public virtual void Multiply(IValue operand)
        {
            Value.Multiply(operand);
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetTrue()
        {
            Value.SetTrue();
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void SetFalse()
        {
            Value.SetFalse();
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual void Toggle()
        {
            Value.Toggle();
            TryProcessConditionalEventsWithValue(Value);
        }
        public virtual bool IsEqualTo(IValue newValue)
        {
            return Value.IsEqualTo(newValue);
        }
        public virtual bool IsNotEqualTo(IValue newValue)
        {
            return Value.IsNotEqualTo(newValue);
        }
        public virtual bool IsGreaterThan(IValue newValue)
        {
            return Value.IsGreaterThan(newValue);
        }
        public virtual bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return Value.IsGreaterThanOrEqualTo(newValue);
        }
        public virtual bool IsLessThan(IValue newValue)
        {
            return Value.IsLessThan(newValue);
        }
        public virtual bool IsLessThanOrEqualTo(IValue newValue)
        {
            return Value.IsLessThanOrEqualTo(newValue);
        }
        /// <summary>
        /// Reliability and set-state are kept on the Value member rather than on the variable, so
        /// both need Value to exist.
        /// </summary>
        public virtual bool IsUnreliable
        {
            get { return Value.IsUnreliable; }
            set { Value.IsUnreliable = value; }
        }
        public virtual bool HasBeenSet
        {
            get { return Value.HasBeenSet; }
            set { Value.HasBeenSet = value; }
        }
        /// <summary>
        /// When decimalDigits is positive, the text is checked as a float whatever DataType is.
        /// Otherwise the parse type mirrors the storage width: INT accepts -32768..32767 via short,
        /// UINT accepts 0..65535 via ushort, and UDINT accepts 0..4294967295 via uint, and the
        /// result must then pass CheckDataRange. BOOL accepts only "0" or "1", while STRING and
        /// other types accept anything. Parsing uses the current culture. For example, an INT
        /// variable given "40000" fails short.TryParse and returns false.
        /// </summary>
        public virtual bool CanParse(string s, int decimalDigits = 0) 
        {
            if (decimalDigits > 0)
            {
                float floatResult;
                if (!float.TryParse(s, out floatResult)) { return false; }
                if (!CheckDataRange(new CoreValueFloat(null, floatResult))) { return false; }
                return true;
            }
            switch (DataType)
            {
                case DataType.BOOL:
                    if (s == "0" || s == "1") { return true; }
                    else { return false; }
                case DataType.Integer:
                case DataType.DINT:
                    int intResult;
                    if (!int.TryParse(s, out intResult)) { return false; }
                    if (!CheckDataRange(new CoreValueInt(null, intResult))) { return false; }
                    return true;
                case DataType.INT:
                    short shortResult;
                    if (!short.TryParse(s, out shortResult)) { return false; }
                    if (!CheckDataRange(new CoreValueInt(null, shortResult))) { return false; }
                    return true;
                case DataType.REAL:
                    float realResult;
                    if (!float.TryParse(s, out realResult)) { return false; }
                    if (!CheckDataRange(new CoreValueFloat(null, realResult))) { return false; }
                    return true;
                case DataType.UDINT:
                    uint uintResult;
                    if (!uint.TryParse(s, out uintResult)) { return false; }
                    if (!CheckDataRange(new CoreValueLong(null, uintResult))) { return false; }
                    return true;
                case DataType.UINT:
                    ushort ushortResult;
                    if (!ushort.TryParse(s, out ushortResult)) { return false; }
                    if (!CheckDataRange(new CoreValueInt(null, ushortResult))) { return false; }
                    return true;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Returns false when v exceeds MaxValue or falls below MinValue; a value equal to a bound
        /// passes, and a missing bound is not checked. For example, with MinValue 0 and MaxValue
        /// 100, 100 passes and 101 fails.
        /// </summary>
        public bool CheckDataRange(IValue v)
        {
            if (MaxValue != null)
            {
                if (v.IsGreaterThan(MaxValue)) { return false; }
            }
            if (MinValue != null)
            {
                if (v.IsLessThan(MinValue)) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Normalizes REAL text to the invariant culture by parsing with the current culture and
        /// printing with a period separator, so "1,5" under a comma culture becomes "1.5".
        /// Unparsable REAL text throws, and other types return s unchanged.
        /// </summary>
        public string GetInvariantString(string s)
        {
            if (DataType == DataType.REAL)
            {
                return float.Parse(s).ToString(NumberFormatInfo.InvariantInfo);
            }
            else { return s; }
        }
        public void Lock()
        {
            IsLocked = true;
        }
        public void Unlock()
        {
            IsLocked = false;
        }
        /// <summary>
        /// Only the integer family counts, so STRING and other types return false.
        /// </summary>
        public bool IsInteger()
        {
            switch (DataType)
            {
                case DataType.BOOL:
                case DataType.REAL:
                    return false;
                case DataType.Integer:
                case DataType.INT:
                case DataType.UINT:
                case DataType.DINT:
                case DataType.UDINT:
                    return true;
                default:
                    return false;
            }
        }
        public void AddConditionalEvent(ConditionalEvent conditionalEvent)
        {
            conditionalEvents.Add(conditionalEvent);
        }
        /// <summary>
        /// Every event whose condition matches is executed in registration order, and all events
        /// are checked even after one fires. Returns whether at least one ran. If an event adds to
        /// the list during Execute, the foreach throws.
        /// </summary>
        public bool TryProcessConditionalEventsWithValue(IValue newValue)
        {
            bool eventExecutionOccurred = false;
            foreach (ConditionalEvent evt in conditionalEvents)
            {
                if (evt.TryMatchCondition(newValue))
                {
                    evt.Execute();
                    eventExecutionOccurred = true;
                }
            }
            return eventExecutionOccurred;
        }
        #endregion
    }
}
