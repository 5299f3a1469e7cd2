/*
 * Turns value changes on a variable into write requests for a remote device instead of changing
 * the local value. The plain form of each mutator forwards to an overload with queueRemoteWrite
 * set to true. That overload wraps the operation in an HMIAction, packs it into an
 * ActionWriteRequest with this variable and the owning core struct as sender, and enqueues it on
 * Device at normal priority. Passing false runs the inherited Variable logic on the local value.
 * UpdateMember maps core-struct members onto device, address and format properties, and an
 * optional 100 ms pause limits how often writes are queued.
 */
using System;
using HMI.Actions;
using HMI.Core;
using HMI.DataHandling;
using HMI.Devices;
using HMI.Requests;
using System.Timers;
using HMI.Utils;

namespace HMI.Variables
{
    public class RemoteVariable : Variable
    {
        /// <summary>
        /// Target of every queued write, assigned in UpdateMember by looking up the device named in
        /// the "Device" member.
        /// </summary>
        public Device Device { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Rebuilt from the address text and the current DataType each time the "Address" member is
        /// processed.
        /// </summary>
        public RegisterAddress RegisterAddress { get; set; }
        public DataFormat DataFormat { get; set; }
        public SignFormat SignFormat { get; set; }
        public int BitOffset { get; set; }
        public int BitWidth { get; set; }
        /// <summary>
        /// True while members are loaded from the communications layer, so OnChanged skips
        /// UpdateMember for those loads.
        /// </summary>
        protected bool isUpdating = false;
        /// <summary>
        /// Throttle switch: while false, every write request is sent; while true, sending also
        /// depends on readyToEnqueue.
        /// </summary>
        protected bool queueTimerEnabled = false;
        /// <summary>
        /// Shows whether a request may be sent under throttling. It is cleared when a request
        /// starts a 100 ms pause and set again by the timer when the pause ends.
        /// </summary>
        protected bool readyToEnqueue = true;

        public RemoteVariable(CoreStruct theCoreStruct) : base(theCoreStruct)
        {
        }

        /// <summary>
        /// Sets isUpdating around the base call only, so once base initialization returns,
        /// OnChanged handles member changes again.
        /// </summary>
        public override void InitializeAllMembers()
        {
            // Do not send data to the device when only changes are made from the communications layer
            isUpdating = true;
            base.InitializeAllMembers();
            isUpdating = false;
        }

        /// <summary>
        /// The base step adds the Value member, which must exist before IsUnreliable and HasBeenSet
        /// are written because both store their state on Value. The value then starts marked
        /// unreliable and not set.
        /// </summary>
        protected override void PostInitialize()
        {
            base.PostInitialize();
            IsUnreliable = true;
            HasBeenSet = false;
        }

        /// <summary>
        /// Locks the current Value member object so callers locking the same object are serialized
        /// with this update, and ignores the change while isUpdating is true.
        /// </summary>
        protected void OnChanged(CoreObject member)
        {
            lock (this.Value)
            {
                // Do not send data to the device when only changes are made from the communications layer
                if (!isUpdating)
                {
                    UpdateMember(member);
                }
            }
        }

        /// <summary>
        /// The base call handles DataType, NoOfBytes and Encoding first, and then the member is
        /// matched by name. Members that are not CoreValue are skipped and unknown names fall
        /// through. Any exception is caught and only traced, so properties set before it keep their
        /// new values.
        /// </summary>
        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);

            try
            {
                string memberName = member.Name;

                switch (memberName)
                {
                    case "Device":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            // Resolved by name each time, and the found device becomes the target
                            // of EnqueueDeviceRequest and is used by CreateAddress below.
                            Device = Device.FindDeviceByName(theValue.ValueAsString());
                        }
                        break;
                    case "Address":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            Address = theValue.ValueAsString();
                            // The register address depends on DataType. A later DataType change
                            // therefore leaves this RegisterAddress built for the old type until
                            // Address is processed again.
                            RegisterAddress = Device.CreateAddress(Address, DataType);
                        }
                        break;
                    case "DataFormat":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            DataFormat = Enums.ParseDataFormat(theValue.ValueAsString());
                        }
                        break;
                    case "SignFormat":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            SignFormat = Enums.ParseSignFormat(theValue.ValueAsString());
                        }
                        break;
                    case "BitOffset":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            // Bit offset and width are stored as plain ints with no range check
                            // here.
                            BitOffset = theValue.ValueAsInt();
                        }
                        break;
                    case "BitWidth":
                        if (member is CoreValue)
                        {
                            CoreValue theValue = (CoreValue)member;
                            BitWidth = theValue.ValueAsInt();
                        }
                        break;
                    // The Value member needs no mapping because the Value property reads it from
                    // the core struct directly.
                    case "Value":
                        break;
                }
            }
            catch (Exception)
            {
                Trace.Debug("Error in UpdateMember() for RemoteVariable");
            }
        }
        /// <summary>
        /// By default a string assignment becomes a queued device write, not a local change.
        /// </summary>
        public override void SetStringValue(string newValue)
        {
            SetStringValue(newValue, true);
        }
        /// <summary>
        /// With queueRemoteWrite true, the current value is snapshotted as a string, paired with
        /// the new operand in a SetValueAction and queued, and the local Value is left as it is.
        /// For example, on a value of 10, SetStringValue("12") queues an action holding "10" and
        /// "12", and the variable still reads 10. With false, the inherited setter changes Value
        /// and runs conditional events.
        /// </summary>
        public virtual void SetStringValue(string newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueString("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetStringValue(newValue); }
        }
        public override void SetIntValue(int newValue)
        {
            SetIntValue(newValue, true);
        }
        /// <summary>
        /// Same path as the string setter except that the operand is a CoreValueInt, while the
        /// snapshot of the old value is still a string.
        /// </summary>
        public virtual void SetIntValue(int newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueInt("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetIntValue(newValue); }
        }
        public override void SetLongValue(long newValue)
        {
            SetLongValue(newValue, true);
        }
        /// <summary>
        /// Queues a SetValueAction with a CoreValueLong operand, so values beyond the int range
        /// reach the request intact.
        /// </summary>
        public virtual void SetLongValue(long newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueLong("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetLongValue(newValue); }
        }
        public override void SetFloatValue(float newValue)
        {
            SetFloatValue(newValue, true);
        }
        /// <summary>
        /// Queues a SetValueAction with a CoreValueFloat operand, while false sets the local value
        /// through the base.
        /// </summary>
        public virtual void SetFloatValue(float newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueFloat("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetFloatValue(newValue); }
        }
        public override void SetDoubleValue(double newValue)
        {
            SetDoubleValue(newValue, true);
        }
        /// <summary>
        /// Queues a SetValueAction with a CoreValueDouble operand, keeping double precision in the
        /// request.
        /// </summary>
        public virtual void SetDoubleValue(double newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueDouble("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetDoubleValue(newValue); }
        }
        public override void SetBoolValue(bool newValue)
        {
            SetBoolValue(newValue, true);
        }
        /// <summary>
        /// Queues a SetValueAction with a CoreValueBool operand; SetTrue, SetFalse and Toggle build
        /// their own actions instead.
        /// </summary>
        public virtual void SetBoolValue(bool newValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                CoreValue operand = new CoreValueBool("Operand", newValue);
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetBoolValue(newValue); }
        }
        public override void SetValue(IValue otherValue)
        {
            SetValue(otherValue, true);
        }
        /// <summary>
        /// The caller's IValue is handed to the action as the operand without being wrapped in a
        /// new CoreValue.
        /// </summary>
        public virtual void SetValue(IValue otherValue, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                IValue oldValue = new CoreValueString("_Temp", Value.ValueAsString());
                HMIAction action = new SetValueAction("SetValueAction", "SetValueAction", oldValue, otherValue);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetValue(otherValue); }
        }
        public override void Increment()
        {
            Increment(true);
        }

        /// <summary>
        /// Unlike the setters, this overload and the arithmetic and boolean overloads below give
        /// the action the live Value member instead of a string snapshot of it.
        /// </summary>
        public virtual void Increment(bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new IncrementAction("IncrementAction", "IncrementAction", Value);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.Increment(); }
        }
        public override void Decrement()
        {
            Decrement(true);
        }
        public virtual void Decrement(bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new DecrementAction("DecrementAction", "DecrementAction", Value);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.Decrement(); }
        }
        public override void AddInt(int amount)
        {
            AddInt(amount, true);
        }
        /// <summary>
        /// amount is wrapped in a CoreValueInt operand for an AddAction on the live Value, and the
        /// Long, Float and Double variants differ only in the operand type.
        /// </summary>
        public virtual void AddInt(int amount, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                CoreValue operand = new CoreValueInt("Operand", amount);
                HMIAction action = new AddAction("AddAction", "AddAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.AddInt(amount); }
        }
        public override void AddLong(long amount)
        {
            AddLong(amount, true);
        }
        public virtual void AddLong(long amount, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                CoreValue operand = new CoreValueLong("Operand", amount);
                HMIAction action = new AddAction("AddAction", "AddAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.AddLong(amount); }
        }
        public override void AddFloat(float amount)
        {
            AddFloat(amount, true);
        }
        public virtual void AddFloat(float amount, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                CoreValue operand = new CoreValueFloat("Operand", amount);
                HMIAction action = new AddAction("AddAction", "AddAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.AddFloat(amount); }
        }
        public override void AddDouble(double amount)
        {
            AddDouble(amount, true);
        }
        public virtual void AddDouble(double amount, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                CoreValue operand = new CoreValueDouble("Operand", amount);
                HMIAction action = new AddAction("AddAction", "AddAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.AddDouble(amount); }
        }
        public override void Add(IValue operand)
        {
            Add(operand, true);
        }
        /// <summary>
        /// The operand is passed through unchanged to the AddAction.
        /// </summary>
        public virtual void Add(IValue operand, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new AddAction("AddAction", "AddAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.Add(operand); }
        }
        public override void Subtract(IValue operand)
        {
            Subtract(operand, true);
        }
        /// <summary>
        /// Builds a SubtractAction from the live Value and the operand, while false subtracts
        /// locally and runs conditional events.
        /// </summary>
        public virtual void Subtract(IValue operand, bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new SubtractAction("SubtractAction", "SubtractAction", Value, operand);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.Subtract(operand); }
        }
        public override void SetTrue()
        {
            SetTrue(true);
        }
        /// <summary>
        /// SetTrue, SetFalse and Toggle each build a one-argument action on the live Value, with no
        /// operand.
        /// </summary>
        public virtual void SetTrue(bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new SetTrueAction("SetTrueAction", "SetTrueAction", Value);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetTrue(); }
        }
        public override void SetFalse()
        {
            SetFalse(true);
        }
        public virtual void SetFalse(bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new SetFalseAction("SetFalseAction", "SetFalseAction", Value);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.SetFalse(); }
        }
        public override void Toggle()
        {
            Toggle(true);
        }
        public virtual void Toggle(bool queueRemoteWrite)
        {
            if (queueRemoteWrite)
            {
                HMIAction action = new ToggleAction("ToggleAction", "ToggleAction", Value);
                ActionWriteRequest actionWriteRequest = new ActionWriteRequest(this, action, coreStruct);
                if (actionWriteRequest != null) { EnqueueDeviceRequest(actionWriteRequest); }
            }
            else { base.Toggle(); }
        }

        /// <summary>
        /// With throttling off, every request goes to the Device. With throttling on, a request is
        /// sent only when readyToEnqueue is true, and sending starts a 100 ms pause. Requests
        /// arriving during the pause are dropped, not delayed. For example, writes at 0, 50 and 120
        /// ms send the ones at 0 and 120.
        /// </summary>
        private void EnqueueDeviceRequest(ActionWriteRequest actionWriteRequest)
        {
            if (!queueTimerEnabled || readyToEnqueue)
            {
                if (queueTimerEnabled) { ScheduleQueueTimer(); }
                Device.EnqueueRequest(actionWriteRequest, RequestPriority.Normal);
            }
        }
        /// <summary>
        /// The readyToEnqueue check prevents a second timer while a pause is running. The timer is
        /// one-shot (AutoReset false) and raises Elapsed on a thread-pool thread after 100 ms.
        /// </summary>
        private void ScheduleQueueTimer()
        {
            if (readyToEnqueue)
            {
                readyToEnqueue = false;
                Timer timer = new Timer();
                timer.Elapsed += new ElapsedEventHandler(ExpireQueueTimer);
                timer.Interval = 100;
                timer.AutoReset = false;
                timer.Start();
            }
        }
        /// <summary>
        /// Ends the pause, so the next EnqueueDeviceRequest call sends its request and starts a new
        /// timer.
        /// </summary>
        private void ExpireQueueTimer(object source, ElapsedEventArgs e)
        {
            readyToEnqueue = true;
        }
        /// <summary>
        /// Disabling takes effect at once, even mid-pause, because readyToEnqueue is only consulted
        /// while throttling is on.
        /// </summary>
        public void EnableQueueTimer() { queueTimerEnabled = true; }
        public void DisableQueueTimer() { queueTimerEnabled = false; }
    }
}
