using System;
using System.Collections.Generic;

namespace HMI
{
	/// <summary>
	/// Queue entry: the priority Key and the queued Value.
	/// </summary>
	public class PriorityNode<TKey, TValue>
	{
		public TKey Key { get; private set; }
		public TValue Value { get; private set; }

		public PriorityNode(TKey key, TValue value)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>
	/// Thread-safe priority queue. With descending true the greatest key comes out first, otherwise
	/// the smallest; equal keys keep their order. Dequeue and Peek give null when empty.
	/// </summary>
	public class PriorityQueue<TKey, TValue> where TKey : IComparable<TKey>
	{
		readonly List<PriorityNode<TKey, TValue>> nodes = new List<PriorityNode<TKey, TValue>>();
		readonly bool descending;

		public PriorityQueue(bool descending)
		{
			this.descending = descending;
		}

		public int Count { get { lock (nodes) return nodes.Count; } }

		int Compare(TKey a, TKey b)
		{
			return descending ? b.CompareTo(a) : a.CompareTo(b);
		}

		public void Enqueue(TKey key, TValue value)
		{
			lock (nodes) {
				int i = nodes.Count;
				while (i > 0 && Compare(nodes[i - 1].Key, key) > 0)
					i--;
				nodes.Insert(i, new PriorityNode<TKey, TValue>(key, value));
			}
		}

		public PriorityNode<TKey, TValue> Peek()
		{
			lock (nodes) return nodes.Count > 0 ? nodes[0] : null;
		}

		public PriorityNode<TKey, TValue> Dequeue()
		{
			lock (nodes) {
				if (nodes.Count == 0)
					return null;
				PriorityNode<TKey, TValue> node = nodes[0];
				nodes.RemoveAt(0);
				return node;
			}
		}

		public void Clear()
		{
			lock (nodes) nodes.Clear();
		}

		public void RemoveNodes(Predicate<PriorityNode<TKey, TValue>> match)
		{
			lock (nodes) nodes.RemoveAll(match);
		}

		/// <summary>
		/// Sorts again after keys have changed in place.
		/// </summary>
		public void RebuildQueue()
		{
			lock (nodes) {
				List<PriorityNode<TKey, TValue>> old = new List<PriorityNode<TKey, TValue>>(nodes);
				nodes.Clear();
				foreach (PriorityNode<TKey, TValue> node in old)
					Enqueue(node.Key, node.Value);
			}
		}
	}
}
