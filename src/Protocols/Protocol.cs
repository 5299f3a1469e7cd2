/*
 * Base protocol type: a CoreObjectView built over the CoreStruct passed in.
 */
using HMI.Core;
using HMI.Utils;
using HMI.Communications;
using HMI.Variables;
using HMI.Devices;
using HMI.Views;

namespace HMI.Protocols
{
	public class Protocol : CoreObjectView
	{
		public Protocol(CoreStruct coreStruct):base(coreStruct){}
	}
}
