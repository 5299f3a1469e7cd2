using System;

namespace HMI.Requests
{
    /// <summary>
    /// Request priority.
    /// </summary>
	public class RequestPriority:IComparable<RequestPriority>
	{
		public const int Low = 0;
        public const int Normal = 10;
        public const int High = 20;
        public const int Emergency = 30;
        internal DateTime timestamp;
        public int Priority { get; set; }
        /// <summary>
        /// Any int is accepted, not only the constants above. The timestamp is taken at
        /// construction.
        /// </summary>
        public RequestPriority(int priority = Normal)
        {
            this.timestamp = DateTime.Now;
            this.Priority = priority;
        }
        /// <summary>
        /// Higher Priority compares greater. On a tie, the older timestamp compares greater, so 20
        /// at 10:00 outranks 20 at 10:05. A null argument throws.
        /// </summary>
        public int CompareTo(RequestPriority comp)
        {
            // Compare priority of the request to this one returning -1, 0, +1
            int direct = this.Priority.CompareTo(comp.Priority);
            if (direct != 0)
                return direct;
            // == 0, means equal relative, sort based off timestamp
            return this.timestamp.CompareTo(comp.timestamp) * -1;
        }
    }
}
