/*
 * Forwards every value operation to a target, which is either given at construction or found later
 * from a reference string through CoreObjectFactory. For a deferred reference, the first read of
 * ReferencedObject performs the lookup and caches both the target and its kind. When notifications
 * are wanted, OnChanged is attached to the target's Changed event so that this reference raises
 * its own Changed in turn. Per-kind counters record those subscriptions so that Dispose can remove
 * them. With no target, reads return defaults, writes are dropped and comparisons are false.
 */
using System;
using System.Collections.Generic;
using HMI.Variables;

namespace HMI.Core
{
    public class CoreValueRef:CoreValue
    {
        /// <summary>
        /// UnevaluatedRef means refStr has not been looked up yet; the ReferencedObject getter
        /// replaces it with the kind the lookup reports.
        /// </summary>
        public CoreValueRefType RefType { get; set; }
        /// <summary>
        /// Lookup text for a deferred reference; only the deferred constructor sets it.
        /// </summary>
        public string refStr;
        /// <summary>
        /// Passed to the lookup as context; set by the deferred constructor and cleared by Dispose.
        /// </summary>
        public CoreStruct Part {get; set;}
        public CoreStruct Panel {get; set;}
        /// <summary>
        /// Recorded by the first constructor only; on the deferred path,
        /// CoreObjectFactory.IsReferenceNotificationRequested decides whether to subscribe.
        /// </summary>
        public bool NotificationsEnabled;
        /// <summary>
        /// Counts the OnChanged subscriptions of each kind for Dispose to remove. Subscribing
        /// happens only while the matching counter is 0, so each counter stays at 0 or 1.
        /// </summary>
        int refCounterCoreValue;
        int refCounterRemoteVariable;
        int refCounterLocalVariable;

        /// <summary>
        /// Cached target; null before resolution or when the lookup found nothing.
        /// </summary>
        protected IValue _referencedObject = null;

        public override String Type
        {
            get
            {
                // Reading ReferencedObject here can trigger the lookup, so even asking for Type
                // may resolve a deferred reference.
                if (ReferencedObject is CoreValue)
                {
                    return ((CoreValue)ReferencedObject).Type;
                }                
                return base.Type;
            }
            set
            {
                base.Type = value;                  
            }
        }

        public virtual IValue ReferencedObject
        {
            get
            {
                // Resolution waits for the first read, so the target only has to exist by the time
                // the value is first used.
                if (RefType == CoreValueRefType.UnevaluatedRef)
                {
                    CoreValueRefType type = CoreValueRefType.InvalidRef;
                    // The lookup supplies both the target and its kind. Once the kind is anything
                    // but UnevaluatedRef, later reads return the cache without searching again.
                    _referencedObject = CoreObjectFactory.FindReferencedCoreValue(refStr, out type, Part, Panel);
                    RefType = type;
                    // Subscribes only when the lookup found a target and the reference text asks
                    // for notifications.
                    if ((_referencedObject != null) && (CoreObjectFactory.IsReferenceNotificationRequested(refStr)))
                    {
                        // The CoreValue test comes before the kind tests, so any CoreValue target
                        // is subscribed directly, whatever kind was reported.
                        if (_referencedObject is CoreValue)
                        {
                            if (refCounterCoreValue == 0)
                            {
                                ((CoreValue)ReferencedObject).Changed += new ChangedEventHandler(this.OnChanged);
                                refCounterCoreValue++;
                            }
                        }
                        else if (type == CoreValueRefType.RemoteVarRef)
                        {
                            // For variables, the event is raised by their Value, not by the
                            // variable object itself.
                            if (refCounterRemoteVariable == 0)
                            {
                                ((RemoteVariable)_referencedObject).Value.Changed += new ChangedEventHandler(this.OnChanged);
                                refCounterRemoteVariable++;
                            }
                        }
                        else if (type == CoreValueRefType.LocalVarRef)
                        {
                            if (refCounterLocalVariable == 0)
                            {
                                ((Variable)_referencedObject).Value.Changed += new ChangedEventHandler(this.OnChanged);
                                refCounterLocalVariable++;
                            }
                        }
                    }
                }

                return _referencedObject;
            }

            // Assigned values are ignored; the target changes only through the constructors, lazy
            // resolution and ReReferenceValue.
            set
            {
            }
        }

        /// <summary>
        /// Follows a chain of references down to the final non-reference value: if A refers to B
        /// and B to an int value C, both A and B yield C. Returns null for a null argument, or when
        /// any link's target is not a CoreValue, such as a variable or a target that did not
        /// resolve.
        /// </summary>
        public static CoreValue DereferenceValue(CoreValue obj)
        {
            CoreValue returnVal = null;
            if (obj is CoreValueRef)
            {
                //recursive call to get to the very bottom referenced object
                CoreValueRef cRef = (CoreValueRef)obj;

                if (cRef.ReferencedObject is CoreValue)
                {
                    return DereferenceValue(cRef.ReferencedObject as CoreValue);
                }
			}
			else if(obj != null)
			{
				return obj;
			}

            return returnVal;
        }

        // CoreValue Constructor
		public CoreValueRef(IValue refObj, String name, String type, bool enableNotifications, CoreValueRefType refType, CoreObject parent = null)
            : base(name, type, parent)
        {
            _referencedObject = refObj;
            RefType = refType;
            NotificationsEnabled = enableNotifications;
            refCounterCoreValue = 0;
            refCounterRemoteVariable = 0;
            refCounterLocalVariable = 0;
            // With notifications on, at most one branch subscribes. The counters were just zeroed,
            // so that branch subscribes exactly once.
            if(enableNotifications)
            {
                if (ReferencedObject is CoreValue)
                {
                    if (refCounterCoreValue == 0)
                    {
                        ((CoreValue)ReferencedObject).Changed += new ChangedEventHandler(this.OnChanged);
                        refCounterCoreValue++;
                    }
                }
                else if (refType == CoreValueRefType.RemoteVarRef)
                {
                    if (refCounterRemoteVariable == 0)
                    {
                        ((RemoteVariable)ReferencedObject).Value.Changed += new ChangedEventHandler(this.OnChanged);
                        refCounterRemoteVariable++;
                    }
                }
                else if (refType == CoreValueRefType.LocalVarRef)
                {
                    if (refCounterLocalVariable == 0)
                    {
                        ((Variable)ReferencedObject).Value.Changed += new ChangedEventHandler(this.OnChanged);
                        refCounterLocalVariable++;
                    }
                }

            }
        }
        //CoreValueRef constructor for Reference which still needs lookup 
        public CoreValueRef(String reference, String name, String type, CoreStruct part, CoreObject parent = null) : base(name, type, parent)
        {
            // No lookup happens here; the first read of ReferencedObject performs it.
            refStr = reference;
            RefType = CoreValueRefType.UnevaluatedRef;
            Part = part;
            Panel = null;
            refCounterCoreValue = 0;
            refCounterRemoteVariable = 0;
            refCounterLocalVariable = 0;
        }

        // Duplicator
        public override CoreValue Duplicate()
        {
            // Copy name as a reference to the original name, just in case.
            if (ReferencedObject is CoreValue)
            {
                // The copy is of the target, not a new reference, so later changes to the target
                // do not reach it. Returns null when the target is not a CoreValue.
                return ((CoreValue)(ReferencedObject)).Duplicate();
            }
            return null;
        }


        public override CoreObject FindObject(List<string> namePathList)
        {
            // Path lookup continues inside structured targets, and a nested reference forwards it
            // further along its own chain.
            if ((ReferencedObject is CoreStruct) || (ReferencedObject is CoreArray) || (ReferencedObject is CoreValueRef))
            {
                return ((CoreObject)ReferencedObject).FindObject(namePathList);
            }
            else if (ReferencedObject is Variable)
            {
                // A variable is searched through its coreStruct.
                return ((Variable)ReferencedObject).coreStruct.FindObject(namePathList);
            }

            // Plain values and a missing target have no children to search.
            return null;
        }

        public void ReReferenceValue()
        {
            // Affects only references still marked unevaluated. The cache is cleared and the
            // property is read to force the lookup immediately; the value read is discarded.
            if (RefType == CoreValueRefType.UnevaluatedRef)
            {
                _referencedObject = null;
                IValue tmpObj = ReferencedObject;
            }
        }

        public override String ValueAsString(Boolean localized = false)
        {
            // With no target, every read returns an empty string, 0 or false instead of throwing.
            if (ReferencedObject == null)
            {
                return String.Empty;
            }
            else
            {
                return ReferencedObject.ValueAsString(localized);
            }
        }
        public override int ValueAsInt()
        {
            if (ReferencedObject == null)
            {
                return 0;
            }
            else
            {
                return ReferencedObject.ValueAsInt();
            }
        }
        public override long ValueAsLong()
        {
            if (ReferencedObject == null)
            {
                return 0;
            }
            else
            {
                return ReferencedObject.ValueAsLong();
            }
        }
        public override float ValueAsFloat()
        {
            if (ReferencedObject == null)
            {
                return 0f;
            }
            else
            {
                return ReferencedObject.ValueAsFloat();
            }
        }
        public override double ValueAsDouble()
        {
            if (ReferencedObject == null)
            {
                return 0.0;
            }
            else
            {
                return ReferencedObject.ValueAsDouble();
            }
        }
        public override bool ValueAsBool()
        {
            if (ReferencedObject == null)
            {
                return false;
            }
            else
            {
                return ReferencedObject.ValueAsBool();
            }
        }

        public override void SetStringValue(String newValue)
        {
            // Writes to a missing target are dropped, and no Changed event fires on this
            // reference.
            if (ReferencedObject == null) return;
            ReferencedObject.SetStringValue(newValue);
        }
        public override void SetIntValue(int newValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetIntValue(newValue);
        }
        public override void SetLongValue(long newValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetLongValue(newValue);
        }
        public override void SetFloatValue(float newValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetFloatValue(newValue);
        }
        public override void SetDoubleValue(double newValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetDoubleValue(newValue);
        }
        public override void SetBoolValue(Boolean newValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetBoolValue(newValue);
        }

        public override void SetValue(IValue otherValue)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetValue(otherValue);
        }

        public override void Increment()
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Increment();
        }
        public override void Decrement()
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Decrement();
        }

        public override void AddInt(int amount)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.AddInt(amount);
        }
        public override void AddLong(long amount)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.AddLong(amount);
        }
        public override void AddFloat(float amount)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.AddFloat(amount);
        }
        public override void AddDouble(double amount)
        {
            if (ReferencedObject == null) return;
            // The target's own rules apply to forwarded arithmetic: through an int target,
            // AddDouble(2.9) adds 2.
            ReferencedObject.AddDouble(amount);
        }
        public override void Add(IValue operand)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Add(operand);
        }

        public override void Subtract(IValue operand)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Subtract(operand);
        }
        public override void Multiply(IValue operand)
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Multiply(operand);
        }

        public override void SetTrue()
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetTrue();
        }
        public override void SetFalse()
        {
            if (ReferencedObject == null) return;
            ReferencedObject.SetFalse();
        }
        public override void Toggle()
        {
            if (ReferencedObject == null) return;
            ReferencedObject.Toggle();
        }

        /// <summary>
        /// The target's own comparison decides how the operand is converted, so an int target
        /// truncates a double operand. With no target, every comparison is false.
        /// </summary>
        public override bool IsEqualTo(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsEqualTo(newValue);
        }
        public override bool IsNotEqualTo(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsNotEqualTo(newValue);
        }
        public override bool IsGreaterThan(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsGreaterThan(newValue);
        }
        public override bool IsGreaterThanOrEqualTo(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsGreaterThanOrEqualTo(newValue);
        }
        public override bool IsLessThan(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsLessThan(newValue);
        }
        public override bool IsLessThanOrEqualTo(IValue newValue)
        {
            return ReferencedObject != null && ReferencedObject.IsLessThanOrEqualTo(newValue);
        }

        public override bool IsUnreliable
        {
            get
            {
                if (ReferencedObject == null)
                {
                    // A missing target reports itself as unreliable, and HasBeenSet reports true
                    // for it as well.
                    return true;
                }
                else
                {
                    return ReferencedObject.IsUnreliable;
                }
            }
            set
            {
                if (ReferencedObject == null)
                {
                    return;
                }
                else
                {
                    // The flag is written straight through to the target; a missing target ignores
                    // the write.
                    ReferencedObject.IsUnreliable = value;
                }
            }
        }

        public override bool HasBeenSet
        {
            get
            {
                if (ReferencedObject == null)
                {
                    return true;
                }
                else
                {
                    return ReferencedObject.HasBeenSet;
                }
            }
            set
            {
                if (ReferencedObject == null)
                {
                    return;
                }
                else
                {
                    ReferencedObject.HasBeenSet = value;
                }
            }
        }

        public void OnChanged(object sender, EventArgs e)
        {
            // Re-raises this reference's Changed so that its listeners see changes made to the
            // target.
            FireChanged();
        }

        public override void Dispose()
        {
            if (!_disposed)
            {
                // Subscriptions are removed only if a target was cached. Delegate removal matches
                // on target object and method, so a fresh delegate for OnChanged removes the
                // earlier one.
                if (_referencedObject != null)
                {
                    while (refCounterCoreValue > 0)
                    {
                        ((CoreValue)ReferencedObject).Changed -= new ChangedEventHandler(this.OnChanged);
                        refCounterCoreValue--;
                    }
                    while (refCounterRemoteVariable > 0)
                    {
                        ((RemoteVariable)ReferencedObject).Value.Changed -= new ChangedEventHandler(this.OnChanged);
                        refCounterRemoteVariable--;
                    }
                    while (refCounterLocalVariable > 0)
                    {
                        ((Variable)ReferencedObject).Value.Changed -= new ChangedEventHandler(this.OnChanged);
                        refCounterLocalVariable--;
                    }
                }
                
                Part = null;
            }
            // Runs on every call, outside the _disposed check.
            base.Dispose();
        }

        public override String DebugString()
        {
            // Prints only the value text, with no type or name, unlike the other value classes.
            return String.Format("{0}\n", ValueAsString());
        }
    }
}
