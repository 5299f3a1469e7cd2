using System;
using System.Collections.Generic;
using HMI.Variables;

namespace HMI.Communications
{
	/// <summary>
	/// Reference-counts variables shared between subscription groups. A variable stays of interest
	/// while any group lists it.
	/// </summary>
	public class SubscribeListController
	{
		Dictionary<int, List<RemoteVariable>> subscribeLists = new Dictionary<int,List<RemoteVariable>>();
		Dictionary<RemoteVariable, VarRefCounter> varLookup = new Dictionary<RemoteVariable,VarRefCounter>();
		List<VarRefCounter> subscriptionVariables = new List<VarRefCounter>();
		
		public void SetSubscriptionGroup(int groupId, List<RemoteVariable> groupVars, out List<VarRefCounter> added, out List<VarRefCounter> removed)
		{
			added = new List<VarRefCounter>();
			removed = new List<VarRefCounter>();

			List<RemoteVariable> oldList;
			subscribeLists.TryGetValue(groupId, out oldList);
			// New references are counted before old ones are dropped. A variable in both lists
			// goes 1 → 2 → 1, so it is never reported as removed and re-added.
			subscribeLists[groupId] = groupVars;

			if (groupVars != null)
			{
				// First, we update counts for the newly added variables and add new ones if they don't exist
				foreach (RemoteVariable v in groupVars)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						if (vref.AddReference())
							added.Add(vref);
					}
					else
					{
						vref = new VarRefCounter(v);
						// MasterIndex is the position in subscriptionVariables. Entries are never
						// removed, so the index stays valid even when the count falls to zero.
						vref.MasterIndex = subscriptionVariables.Count;
						subscriptionVariables.Add(vref);
						varLookup[v] = vref;
						vref.AddReference();
						added.Add(vref);
					}
				}
			}
			// Callers receive null, not an empty list, when nothing changed.
			if (added.Count == 0)
				added = null;

			if (oldList != null)
			{
				// Next, we subtract counts for the removed variables
				foreach (RemoteVariable v in oldList)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						if (vref.RemoveReference())
							removed.Add(vref);
					}
				}
			}
			if (removed.Count == 0)
				removed = null;
		}

		public void RemoveSubscriptionGroup(int groupId, out List<VarRefCounter> removed)
		{
			removed = null;

			List<RemoteVariable> oldList;
			// An unknown group id leaves removed as null. The group's entry goes with its counts.
			if (!subscribeLists.Remove(groupId, out oldList))
				return;
			if (oldList != null)
			{
				removed = new List<VarRefCounter>();
				// First, we subtract counts for the removed variables
				foreach (RemoteVariable v in oldList)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						if (vref.RemoveReference())
							removed.Add(vref);
					}
				}
				if (removed.Count == 0)
					removed = null;
			}
		}

		/// <summary>
		/// Used for initialization, when we can ignore the added and removed variables from the interest list
		/// </summary>
		public void SetSubscriptionGroup(int groupId, List<RemoteVariable> groupVars)
		{
			List<RemoteVariable> oldList;
			subscribeLists.TryGetValue(groupId, out oldList);
			subscribeLists[groupId] = groupVars;

			if (groupVars != null)
			{
				// First, we update counts for the newly added variables and add new ones if they don't exist
				foreach (RemoteVariable v in groupVars)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						vref.AddReference();
					}
					else
					{
						vref = new VarRefCounter(v);
						vref.MasterIndex = subscriptionVariables.Count;
						subscriptionVariables.Add(vref);
						varLookup[v] = vref;
						vref.AddReference();
					}
				}
			}

			if (oldList != null)
			{
				// Next, we subtract counts for the removed variables
				foreach (RemoteVariable v in oldList)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						vref.RemoveReference();
					}
				}
			}
		}

		/// <summary>
		/// Used for initialization, when we can ignore the added and removed variables from the interest list
		/// </summary>
		public void RemoveSubscriptionGroup(int groupId)
		{
			List<RemoteVariable> oldList;
			if (!subscribeLists.Remove(groupId, out oldList))
				return;
			if (oldList != null)
			{
				// Subtract counts for the removed variables
				foreach (RemoteVariable v in oldList)
				{
					VarRefCounter vref;
					if (varLookup.TryGetValue(v, out vref))
					{
						vref.RemoveReference();
					}
				}
			}
		}

		// Warning: This variable is NOT thread safe
		public VarRefCounter GetVarRefCounterAt(int index)
		{
			// Out-of-range indexes give null rather than throwing.
			if (index < 0 || index >= subscriptionVariables.Count)
				return null;
			return subscriptionVariables[index];
		}

		/// <summary>
		/// Use with caution: a number of things must be true to use this the right way:
		/// 1) There must be no connections besides this one at the point where it is called (i.e. at the NetworkStream initialization stage).
		/// 2) Only the Listening thread should send data to this connection, and it may not do so until the method has returned.
		/// 3) No predicate must be called that could possibly initiate a SetValue or SetSubscriptionGroup event, or something else that leads to the list being changed (e.g. a transitive one - like a SetValue-event that calls OnValueChangedEvent, which invokes listeners that call SetValue which writes data to the socket).
		/// 4) The call to this function is not blocking (listening for data on the socket with a response)
		/// Failing to meet the above requirements puts the list in danger of being corrupted or in an invalid state afterwards.
		/// </summary>
		public List<VarRefCounter> GetCurrentInterestList()
		{
			// Only variables with a positive count are returned.
			return subscriptionVariables.FindAll(delegate(VarRefCounter vref) { return (vref.ReferenceCount > 0); });
		}

		public List<VarRefCounter> FindAll(Predicate<VarRefCounter> pred)
		{
			return subscriptionVariables.FindAll(pred);
		}

		public void SetDataUnreliable(bool unreliable)
		{
			foreach (var v in subscriptionVariables)
			{
				// Applies to every variable ever registered, including those with a zero count.
				v.TheVariable.IsUnreliable = unreliable;
			}
		}
	}

	/// <summary>
	/// Tracks how many groups reference one variable, and whether subscribing to it failed.
	/// </summary>
	public class VarRefCounter
	{
		int refcount;

		public RemoteVariable TheVariable { get; private set; }
		public int ReferenceCount { get { return refcount; } }
		public int MasterIndex { get; set; }
		public bool FailedSubscribe { get; set; }

		internal VarRefCounter(RemoteVariable variable)
		{
			this.TheVariable = variable;
			this.FailedSubscribe = false;
		}

		/// <summary>
		/// Increments the reference count
		/// </summary>
		/// <returns>If the reference is newly added, and you may now subscribe to it</returns>
		public bool AddReference()
		{
			refcount++;
			// After a failed subscribe, every new reference asks for another subscribe attempt.
			if (FailedSubscribe)
				return true;
			return (refcount == 1);
		}

		/// <summary>
		/// Decrements the reference count
		/// </summary>
		/// <returns>If the reference count became zero, and you may now unsubscribe</returns>
		public bool RemoveReference()
		{
			// The count never goes below zero. Extra removes return false.
			if (refcount <= 0)
				return false;
			refcount--;
			// A variable whose subscribe failed is never reported for unsubscribe.
			if (FailedSubscribe)
				return false;
			return (refcount == 0);
		}
	}
}
