using System;
using System.Collections.Generic;
using System.Threading;

using HMI.Core;
using HMI.Utils;
using HMI.DataHandling;
using HMI.Variables;
using HMI.Requests;
using HMI.Views;

namespace HMI.Devices
{
	/// <summary>
	/// Base class for all devices
	/// </summary>
	public abstract class Device:CoreObjectView
	{
		// fields
		private string _displayname;
		protected bool timeToExit;

		protected Thread deviceThread;
		protected PriorityQueue<RequestPriority, Request> requests;
		protected string[] supportedAddressFormats;

		// properties
		public string Name {get;set;}
		public string DisplayName {
			get {
				// An unset display name falls back to Name. Setting it to null brings the fallback
				// back.
				return _displayname != null ? _displayname : Name;
			}
			set {
				_displayname = value;
			}
		}

		/// <summary>
		/// True of the background thread is running.
		/// </summary>
		public bool IsThreadRunning{get; private set;}

		// methods

		public Device(CoreStruct coreStruct):base(coreStruct)
		{
			// default constructor
			requests = new PriorityQueue<RequestPriority, Request>(true);
			Name = coreStruct.Name;

			CoreValueString displayNameValue = coreStruct.GetMember("DisplayName") as CoreValueString;
			if(displayNameValue != null) {
				DisplayName = displayNameValue.ValueAsString();
			}
		}
			
		/// <summary>
		/// Updates the property of a struct given a corresponding property object.
		/// </summary>
		/// <param name="member"></param>
		public override void UpdateMember (CoreObject member)
		{
			base.UpdateMember(member);
			try {
				string memberName = member.Name;
				if(memberName == "SupportedAddressFormats")
				{
					if(member is CoreValue)
					{
						CoreValue value = (CoreValue)member;
						// The list is comma-separated with no trimming, so "A, B" gives "A" and "
						// B".
						supportedAddressFormats = value.ValueAsString().Split(',');
					}
				}
			}
			catch (Exception ex){
				Trace.Debug("Error in UpdateMember() for Device");
			}
		}

		public RegisterAddress CreateAddress(string address, DataType dataType)
		{
			// Formats are tried in listed order and the first valid address wins; null when none
			// match. UpdateMember must have received "SupportedAddressFormats" before this runs.
			for(int i=0;i<supportedAddressFormats.Length;i++)
			{
				RegisterAddress addr = AddressFactory.CreateAddress(supportedAddressFormats[i], address, dataType);
				if(addr.IsValid()) {
					return addr;
				}
			}
			return null;
		}
			

		/// <summary>
		/// Queues a communication request.
		/// The request is added to a priority queue.
		/// </summary>
		/// <returns><c>true</c> if succeeds, <c>false</c> otherwise.</returns>
		/// <param name="request">Request.</param>
		/// <param name="priority">Priority.</param>
		public bool EnqueueRequest(Request request, int priority=RequestPriority.Normal)
		{
			// Priority defaults to 10.
			requests.Enqueue(new RequestPriority(priority), request);
			return true;
		}

		/// <summary>
		/// Cancels the given request.
		/// </summary>
		/// <returns><c>true</c> if succeeds, <c>false</c> otherwise.</returns>
		/// <param name="request">Request.</param>
		public bool CancelRequest(Request request)
		{
			// Matches by reference, so every queued node holding this same request object is
			// removed.
			requests.RemoveNodes(delegate(PriorityNode<RequestPriority, Request> node)
				{
					if(node.Value == request) {
						return true;
					}
					return false;
				}
			);
			return false;
		}

		/// <summary>
		/// Tells the background thread to stop.
		/// </summary>
		public void Stop()
		{
			// Only raises the flag. The thread leaves after its current DeviceCycle returns, so a
			// caller that needs it gone waits on IsThreadRunning.
			timeToExit = true;
		}

		/// <summary>
		/// Starts the background thread.
		/// </summary>
		public void Start()
		{
			// only starts if not already running
			timeToExit = false;
			// Clearing the flag before this check means a thread that is still running after an
			// earlier Stop keeps looping instead of a second one being started.
			if(!IsThreadRunning)
			{
				deviceThread = new Thread(
					new ThreadStart(DeviceThread)
				);
				if(deviceThread != null) {
					deviceThread.Start();
					IsThreadRunning = true;
				}
			}
		}

		/// <summary>
		/// The background thread function.
		/// </summary>
		private void DeviceThread()
		{
			// timeToExit flag is set by Stop()
			while(!timeToExit)
			{
				// device cycle is defined by derived class
				try {
					DeviceCycle();
				}
				catch (Exception) {
					// A cycle that throws (an address that is not a number, a socket error) ends
					// there; the next cycle tries again.
				}
			}
			// Cleared only after the last DeviceCycle has returned, so StopCommunications never
			// disposes a device mid-cycle.
			IsThreadRunning = false;
		}

		/// <summary>
		/// Device cycle.
		/// This is the body of the background thread.
		/// This method will be called repeatedly until Stop() is called
		/// </summary>
		protected abstract void DeviceCycle();

		public static Device FindDeviceByName(string name)
		{
			Device device = null;
			// Null when no project is loaded or the name is not a device key.
			if(Global.Project != null && Global.Project.Devices.TryGetValue(name, out device)) {
				return device;
			}
				return null;
		}

		public static void StartCommunications()
		{
			// start device threads
			foreach(KeyValuePair<string, Device> entry in Global.Project.Devices)
			{
				Device device = entry.Value;
				// Repeats until the flag reads true.
				while(!device.IsThreadRunning) {
					device.Start();
				}
			}
		}

		public static void StopCommunications()
		{
			// stop device threads
			foreach(KeyValuePair<string, Device> entry in Global.Project.Devices)
			{
				entry.Value.Stop();
			}

			// wait until they are really stopped
			foreach(KeyValuePair<string, Device> entry in Global.Project.Devices)
			{
				Device device = entry.Value;
				// Polls every 10 ms. Dispose runs only once the thread has left its loop.
				while(device.IsThreadRunning) {
					Thread.Sleep(10);
				}

				// also unloads projects
				device.Dispose();
			}
		}
	}
}
