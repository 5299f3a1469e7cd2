using System;
using System.Collections.Generic;
using HMI.Utils;
using System.Linq;

namespace HMI.Core
{
  /// <summary>
  /// Named members keyed by name. Member changes are forwarded as MemberChanged and Changed, or
  /// held back while a transaction is open.
  /// </summary>
  public class CoreStruct : CoreObject
  {
    /// <summary>
    /// Handle for a CoreStruct's response to the MemberChanged event
    /// </summary>
    /// <param name="sender"> Object raising the event. </param>
    /// <param name="e"> Arguments associated with event. </param>
    public delegate void MemberChangedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// This event is fired when the nested CoreValue(s) change during this CoreStruct's lifetime under notification
    /// </summary>
    public event MemberChangedEventHandler MemberChanged;

    /// <summary>
    /// Handle for a CoreStruct's response to the OnBeginTransaction event
    /// </summary>
    /// <param name="sender"> Object raising the event. </param>
    /// <param name="e"> Arguments associated with event. </param>
    public delegate void BeginTransactionEventHandler(object sender, EventArgs e);

    /// <summary>
    /// This event is fired when a BeginTransaction call is made on this CoreStruct
    /// </summary>
    public event BeginTransactionEventHandler OnBeginTransaction;

    /// <summary>
    /// Handle for a CoreStruct's response to the EndTransaction event
    /// </summary>
    /// <param name="sender"> Object raising the event. </param>
    /// <param name="e"> Arguments associated with event. </param>
    public delegate void EndTransactionEventHandler(object sender, EventArgs e);

    /// <summary>
    /// This event is fired when an EndTransaction call is made on this CoreStruct
    /// </summary>
    public event EndTransactionEventHandler OnEndTransaction;

    /// <summary>
    /// Fires the MemberChanged event on this CoreStruct
    /// </summary>
    public virtual void FireMemberChanged(CoreObject member)
    {
      if (MemberChanged != null)
      {
        MemberChanged(member, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Fires the OnBeginTransaction event on this CoreStruct
    /// </summary>
    public virtual void FireBeginTransaction()
    {
      if (OnBeginTransaction != null)
      {
        OnBeginTransaction(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Fires the OnEndTransaction event on this CoreStruct
    /// </summary>
    public virtual void FireEndTransaction()
    {
      if (OnEndTransaction != null)
      {
        OnEndTransaction(this, EventArgs.Empty);
      }
    }

    private Dictionary<string, CoreObject> members;
    public Dictionary<string, CoreObject> Members
    {
      get { return members; }
    }
    protected Queue<CoreObject> pendingNotifications;

    /// <summary>
    /// This function begins a string of CoreObject modifications that will only result in one notification being sent
    /// </summary>
    public void BeginTransaction()
    {
      // Calls nest and add to the depth. OnBeginTransaction fires on every call, not only the
      // outermost one.
      TransactionDepth = TransactionDepth + 1;
      FireBeginTransaction();
    }
    /// <summary>
    /// This function ends a string of CoreObject modifications, resulting in only one notification being sent
    /// </summary>
    public void EndTransaction()
    {
      if (TransactionDepth > 0)
      {
        TransactionDepth--;

        // Only the outermost EndTransaction sends anything. Each queued member gets its own
        // MemberChanged in arrival order, repeats included, followed by one EndTransaction and one
        // Changed.
        if (TransactionDepth == 0)
        {
          // Send all change notifications
          while (pendingNotifications.Count > 0)
          {
            CoreObject obj = pendingNotifications.Dequeue();
            FireMemberChanged(obj);
          }
          FireEndTransaction();
          FireChanged();
        }
      }
      else
      {
        // An unbalanced call throws rather than letting the depth go below zero.
        throw new System.InvalidOperationException("CoreStruct.EndTransaction() called too many times");
      }
    }


		public CoreStruct(string name, string type, CoreObject parent = null) : base(name, type, parent) {
			members = new Dictionary<string, CoreObject>();
			pendingNotifications = new Queue<CoreObject>();
    }

		/// <summary>
		/// This function sets the value in the nested member name to the specified new value.
		/// </summary>
		/// <param name="name">Nested member name</param>
		/// <param name="newValue">New value of the member</param>
		/// <returns>True if the specified property was found and is a CoreValue, false otherwise</returns>
		public bool SetMemberIntValue(string name, int newValue) {
      CoreObject obj = GetMember(name);
			if(obj != null && obj is CoreValue) {
				((CoreValue)obj).SetIntValue(newValue);
				return true;
			} else {
				return false;
			}
		}

    public bool SetMemberLongValue(string name, long newValue)
    {
      CoreObject obj = GetMember(name);
      if (obj != null && obj is CoreValue)
      {
        ((CoreValue)obj).SetLongValue(newValue);
        return true;
      }
      else
      {
        return false;
      }
    }

    public bool SetMemberFloatValue(string name, float newValue) {
      CoreObject obj = GetMember(name);
			if(obj != null && obj is CoreValue) {
				((CoreValue)obj).SetFloatValue(newValue);
				return true;
			} else {
				return false;
			}
		}

    public bool SetMemberDoubleValue(string name, double newValue) {
      CoreObject obj = GetMember(name);
			if(obj != null && obj is CoreValue) {
				((CoreValue)obj).SetDoubleValue(newValue);
				return true;
			} else {
				return false;
			}
		}

    public bool SetMemberBoolValue(string name, bool newValue) {
      CoreObject obj = GetMember(name);
			if(obj != null && obj is CoreValue) {
				((CoreValue)obj).SetBoolValue(newValue);
				return true;
			} else {
				return false;
			}
		}

    public bool SetMemberStringValue(string name, string newValue) {
      CoreObject obj = GetMember(name);
			if(obj != null && obj is CoreValue) {
				((CoreValue)obj).SetStringValue(newValue);
				return true;
			} else {
				return false;
			}
		}

		public CoreObject GetMember(string name) {
			Trace.Info("Obj " + this.Name + ".GetMember(" + name + "): object has " + members.Count + " members");
      CoreObject member;
			if(this.members.TryGetValue(name, out member)) {
				return member;
			} else {
				return null;
			}
		}
		
		public CoreValue GetMemberValue(string name) {
      CoreObject member = GetMember(name);
			if(member != null && member is CoreValue) {
				return (CoreValue)member;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Associates the specified CoreObject with this CoreStruct under its name
		/// </summary>
		public void AddMember(CoreObject newMember) {
			// Null members and duplicate names are skipped silently, so the first member stored
			// under a name stays. Each added member's Changed is forwarded through OnChanged.
			if(newMember != null && !Members.ContainsKey(newMember.Name)) {
				Members.Add(newMember.Name, newMember);
        newMember.Parent = this;

				newMember.Changed += new ChangedEventHandler(OnChanged);
			}
		}

		/// <summary>
		/// Creates a reference between the value on this object and the value on the 
		/// parent object named by valueName
		/// </summary>
		/// <param name="parentObj">The object whose member should be represented</param>
		/// <param name="valueName">The name of the member to inherit</param>
		public void InheritParentValue(CoreStruct parentObj, string valueName) {
      // The parent must hold a CoreValue under valueName. A missing member fails on
      // parentValue.Type, and a non-value member fails the cast.
      CoreValue parentValue = (CoreValue)parentObj.GetMember(valueName);
			CoreValueRef valueRef = new CoreValueRef(parentValue, valueName, parentValue.Type, true, CoreValueRefType.ParentRef);
			this.AddMember(valueRef);
		}

		/// <summary>
		/// Removes the association between memberToRemove and this CoreStruct
		/// </summary>
		public void RemoveMember(CoreObject memberToRemove) {
			Members.Remove(memberToRemove.Name);
      memberToRemove.Parent = null;

			// Unsubscribing with a new delegate works because delegates to the same method on the
			// same target compare equal.
			memberToRemove.Changed -= new ChangedEventHandler(OnChanged);
		}

		/// <summary>
		/// Handles a change notification from one of this CoreStruct's child members.
		/// This function may send a change notification if not in a transaction.
		/// Otherwise, it queues a response and sends one later.
		/// </summary>
		public void OnChanged(object sender, EventArgs e) {
			// Inside a transaction the sender is queued and replayed by EndTransaction. Otherwise
			// MemberChanged and then Changed fire at once.
			if(this.IsInTransaction) {
				pendingNotifications.Enqueue((CoreObject) sender);
			} else {
				FireMemberChanged((CoreObject) sender);
				FireChanged();
			}
		}

		/// <summary>
		/// This function finds the object within this object named by the path.
		/// </summary>
		public override CoreObject FindObject(List<string> namePathList) {
      CoreObject obj;
			// Consumes the caller's list, one leading name per level. An empty list throws on
			// index 0.
			if(this.members.TryGetValue(namePathList[0], out obj)) {
				namePathList.RemoveAt(0);
				// Deeper names are resolved by the member's own FindObject.
				if(namePathList.Count >= 1) {
					obj = obj.FindObject(namePathList);
				}
				return obj;
			}
			return null;
		}

		/// <summary>
		/// This function cleans up all references on this object
		/// </summary>
		public override void Dispose() {
			if(!_disposed) {
				// For each member in this struct, remove it and dispose of it
				for(int i = Members.Count - 1; i >= 0; i--) {
          KeyValuePair<string, CoreObject> kvp = Members.ElementAt(i);
          CoreObject mem = kvp.Value;
					if(mem != null) {
						RemoveMember(mem);
						mem.Dispose();
						mem = null;
					}
				}
			}
			base.Dispose();
		}

		/// <summary>
		/// This function returns a string representation of this CoreStruct suitable for debugging
		/// </summary>
		public override string DebugString() {
			// Braces are doubled because string.Format treats single braces as placeholders.
			string dbgout = string.Format("{0} {1} = {{\n", this.Type, this.Name);
			foreach(KeyValuePair<string, CoreObject> entry in members) {
				string memStr = entry.Value.ToString();
				memStr = Util.IndentLines(memStr, 4);
				dbgout += string.Format("{0},\n", memStr);
			}
			dbgout += "}";
			return dbgout;
		}
  }
}
