/*
 * Polls and writes holding registers on a Modbus TCP slave from the device's background thread.
 * Each cycle connects if needed and handles one request taken from the priority queue. If that
 * handling returned true, it then reads every subscribed variable again. Reads and writes turn the
 * variable's Address text into a register number and size the transfer by DataType: one register
 * for INT, two for DINT and Integer, and half the DataLength for STRING.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Net;
using System.Text;

using HMI.Core;
using HMI.Utils;
using HMI.DataHandling;
using HMI.Variables;
using HMI.Requests;
using HMI.Communications;
using ModbusTCP;

namespace HMI.Devices
{
	public class ModbusMasterDevice:Device
	{
		// fields
		ushort id = 1;
		/// <summary>
		/// Null until Connect constructs it; Connected reads its connected flag.
		/// </summary>
		ModbusTCP.Master master;
		private string target;
		private int port = 502;
		/// <summary>
		/// Variables polled every cycle, set by the latest subscribe request and emptied by
		/// unsubscribe; null until the first subscribe.
		/// </summary>
		private List<RemoteVariable> varList;

		private SubscribeListController subscriptions = new SubscribeListController();

		public ModbusMasterDevice(CoreStruct coreStruct):base(coreStruct)
		{
		}

		#region methods

		protected override void DeviceCycle ()
		{
			// Connect can leave master null or unconnected, so Connected is checked again rather
			// than relying on its return value.
			if(!Connected) {
				Connect();
			}
			if(Connected)
			{
				// A false result, from an unrecognised request type or a write of an unhandled
				// DataType, skips the subscription poll for this cycle.
				if(HandleRequests()) {
					HandleSubscriptionList();
				}
			}
		}

		#region requests

		private bool HandleRequests()
		{
			// see if any communication is queued
			PriorityNode<RequestPriority, Request> node = requests.Dequeue();
			Request currentRequest = null;
			if(node != null) {
				currentRequest = node.Value;
			}

			if(currentRequest != null)
			{
				if(currentRequest is ReadRequest) {
					return ProcessReadRequest(currentRequest);
				}
				if(currentRequest is SubscribeRequest) {
					return ProcessSubscribeRequest(currentRequest);
				}
				if(currentRequest is UnsubscribeRequest) {
					return ProcessUnsubscribeRequest(currentRequest);
				}
				if(currentRequest is WriteRequest) {
					return ProcessWriteRequest(currentRequest);
				}
				return false;
			}
			// An empty queue counts as success, so idle cycles still poll the subscriptions.
			return true;
		}

		bool ProcessSubscribeRequest(Request currentRequest)
		{
			SubscribeRequest subscribeRequest = currentRequest as SubscribeRequest;
            // for Modbus
            int group = subscribeRequest.Group;
            // Replaces any earlier subscription list, so only the latest subscribe request is
            // polled.
            varList = subscribeRequest.Variables;
            return true;
        }
		
		bool ProcessUnsubscribeRequest(Request currentRequest)
		{
            if (varList != null) {
                varList.Clear();
            }
			return true;
		}
		
		bool ProcessReadRequest(Request currentRequest)
		{
			ReadRequest request = (ReadRequest)currentRequest;

			RemoteVariable v = request.VariableToRead;
			// Convert.ToUInt16 throws on a non-numeric address or one above 65535; the exception
			// ends this cycle and the device thread's loop starts the next one.
			UInt16 registerToGet = Convert.ToUInt16(request.VariableToRead.Address);
			UInt16 numberOfRegisters = 1;

            if (v.DataType == DataType.INT)
            {
                numberOfRegisters = 1;
            }
            else if (v.DataType == DataType.DINT || v.DataType == DataType.Integer)
            {
                numberOfRegisters = 2;
            }
            else if (v.DataType == DataType.STRING)
            {
                // For example DataLength 10 gives 5 registers, two ASCII characters per register.
                numberOfRegisters = (UInt16)(v.DataLength / 2);
            }

            Byte[] returnValue = null;
			// id is the Modbus transaction identifier, advanced per request and wrapping to 0
			// after 65535 because it is a ushort.
			master.ReadHoldingRegister(id++, registerToGet, numberOfRegisters, ref returnValue);
			if(returnValue != null)
			{
                if (v.DataType == DataType.INT)
                {
                    // BitConverter reads the bytes in host order; on a little-endian host
                    // HostToNetworkOrder swaps them back, so register bytes 0x01 0x02 give 258.
                    Int16 value = IPAddress.HostToNetworkOrder(BitConverter.ToInt16(returnValue, 0));
                    v.IsUnreliable = false;
                    v.SetIntValue(value, false);
                }
                if (v.DataType == DataType.DINT || v.DataType == DataType.Integer)
                {
                    Int32 value = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(returnValue, 0));
                    v.IsUnreliable = false;
                    v.SetIntValue(value, false);
                }
                else if (v.DataType == DataType.STRING)
                {
                    String value = Encoding.ASCII.GetString(returnValue);

                    v.IsUnreliable = false;

                    // strip out null characters
                    int index = value.IndexOf('\0');
                    // Everything from the first NUL on is dropped, so the padding that
                    // ProcessWriteRequest adds to strings does not show up in the text.
                    if (index >= 0) {
                        value = value.Substring(0, index);
                    }

                    v.SetStringValue(value, false);
                }
            }
            return true;
		}

        bool ProcessWriteRequest(Request currentRequest)
        {
            WriteRequest request = currentRequest as WriteRequest;

            string address = request.VariableToWrite.Address;
            UInt16 registerAddress = Convert.ToUInt16(address);

            byte[] returnValue = null;

            if (currentRequest is ActionWriteRequest)
            {
                ActionWriteRequest awr = currentRequest as ActionWriteRequest;
                // An action request runs its action first and still writes the variable's value
                // below.
                awr.Action.Execute(awr.Sender);
            }

            DataType varType = request.VariableToWrite.DataType;
            switch(varType)
            {
                case DataType.INT:
                    {
                        // In the default unchecked context the cast keeps only the low 16 bits, so
                        // 70000 is sent as 4464.
                        master.WriteSingleRegister(id++, registerAddress, (Int16)request.ValueToWrite.ValueAsInt(), ref returnValue);
                    }
                    break;
                case DataType.Integer:
                case DataType.DINT:
                    {
                        // Four big-endian bytes fill two registers, matching the two-register read
                        // in ProcessReadRequest.
                        Byte[] valueBytes = ByteOrderConverter.EncodeInt(request.ValueToWrite.ValueAsInt(), HMI.DataHandling.ByteOrder.BigEndian);
                        master.WriteMultipleRegister(id++, registerAddress, valueBytes, ref returnValue);
                    }
                    break;
                case DataType.STRING:
                    {
                        Byte[] valueBytes = System.Text.Encoding.ASCII.GetBytes(request.ValueToWrite.ValueAsString());
                        // NUL-padded to the variable's length, so no old characters stay after a shorter text
                        Array.Resize(ref valueBytes, Math.Max(valueBytes.Length, request.VariableToWrite.DataLength));
                        master.WriteMultipleRegister(id++, registerAddress, valueBytes, ref returnValue);
                    }
                    break;
                default:
                    // Returning false here skips this cycle's subscription poll in DeviceCycle.
                    return(false);
            }

            return(true);
        }

        private bool HandleSubscriptionList()
        {
            // Before any subscribe there is nothing to poll.
            if (varList == null)
                return true;

            foreach (RemoteVariable v in varList)
            {
                // Each variable goes through the same path as a queued read, one request per
                // variable per cycle.
                ReadRequest request = new ReadRequest(v);
                ProcessReadRequest(request);
            }

            return true;
        }
        #endregion

        #endregion

        #region operations

        public bool Connected
        {
            get {
                if (master == null || !master.connected) {
                    return false;
                }
                else {
                    return true;
                }
            }
        }

        /// <summary>
        /// Updates the property of a struct given a corresponding property object.
        /// </summary>
        /// <param name="member"></param>
        public override void UpdateMember (CoreObject member)
		{
			// Device.UpdateMember runs first, so members it handles, such as
			// SupportedAddressFormats, are still applied.
			base.UpdateMember(member);
			try {
				string memberName = member.Name;
				switch(memberName)
				{
				case "IPAddress":
					if(member is CoreValue)
					{
						CoreValue value = (CoreValue)member;
						target = value.ValueAsString();
					}
					break;

				case "Port":
					if(member is CoreValue)
					{
						CoreValue value = (CoreValue)member;
						port = value.ValueAsInt();
					}
					break;

				}
			}
			catch (Exception ex){
				// A member whose value cannot be read as text or int is logged and ignored,
				// keeping the previous target or port.
				Trace.Debug("Error in UpdateMember() for ModbusMasterDevice");
			}
		}

		private bool Connect()
		{
			if(Connected) {
				return true;
			}

            // Without an IPAddress member there is nothing to connect to; the device stays
            // disconnected and DeviceCycle calls Connect again each cycle.
            if (String.IsNullOrEmpty(target))
            {
                return(false);
            }

            try
			{
                // The configured Port, 502 when the project sets none. If construction throws,
                // master stays null and the next cycle tries again.
                master = new ModbusTCP.Master(target, (ushort)port);

            }
            catch
            {
                master = null;
            }

            // Returns true even when construction failed; DeviceCycle goes by Connected instead.
            return true;
        }

		#endregion
	}
}
