/*
 * Holds one touch's coordinates and action; the second constructor copies another event.
 */
using System;

namespace HMI
{
	/// <summary>
	/// A touch in panel coordinates.
	/// </summary>
	public class TouchEvent
	{
		public float x;
		public float y;
		public TouchEventAction Action;

		public TouchEvent(float x, float y, TouchEventAction action)
		{
			this.x = x;
			this.y = y;
			Action = action;
		}

		public TouchEvent(TouchEvent other) : this(other.x, other.y, other.Action)
		{
		}
	}
}
