/*
 * Keeps a TCP session with a data-sharing server and turns queued device requests into its binary
 * messages. Each DeviceCycle call connects if needed (address lookup, socket, initialize
 * handshake, re-subscription), then reads at most one incoming message, sends at most one new
 * transaction, and keeps the heartbeat going. Only one transaction is outstanding at a time:
 * waitingForReply names the method whose reply is expected, currentRequest holds the request being
 * served, and pendingMessages holds subscribe and unsubscribe batches that must each get a reply
 * before the next one is sent. Alarm operations use object-write messages and complete as soon as
 * they are sent. Any send or receive failure ends in ResetConnection, which closes the socket,
 * fails the current and queued requests and marks data unreliable until the next Connect.
 */
using Android.Content;
using HMI.Communications;
using HMI.Core;
using HMI.DataHandling;
using HMI.Notification;
using HMI.Requests;
using HMI.Utils;
using HMI.Variables;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HMI.Devices
{
    /// <summary>
    /// Every socket read and write blocks the caller for up to its timeout, so one cycle can take
    /// several seconds when the peer is slow or gone.
    /// </summary>
    public class DataSharingDevice : Device
    {
        /// <summary>
        /// The two Connected checks are separate because Connect may fail and leave no socket. A
        /// failed read or a failed service step returns early, so the heartbeat check runs only on
        /// a pass where both succeed.
        /// </summary>
        protected override void DeviceCycle()
        {
            if (!Connected)
            {   // Connect to Server
                // The result of Connect is not needed here; the second Connected check decides
                // whether this pass goes on.
                Connect();
            }

            if (Connected)
            {
                // Incoming data is handled before the queue, so a reply that clears
                // waitingForReply lets the next transaction go out in the same pass.
                if (!ReadMessage())
                {
                    return;
                }
                // Process Device Requests
                if (!ServiceRequestQueue())
                {
                    // A false result here often means Send already reset the connection, so the
                    // heartbeat step would have nothing to use.
                    return;
                }

                // Check/Send heartbeat
                CheckHeartBeat();
            } // End of if(Connected)
        }

        /// <summary>
        /// The client group name is the device name plus the current group count, so a device named
        /// "PLC1" that already has two groups names the new one "PLC1$2". Registration with the
        /// manager lets ParseObjects hand incoming alarm objects to this group. No subscribe
        /// request is queued here; Connect queues one for every group in alarmGroups.
        /// </summary>
        public void SubscribeRemoteAlarmGroup(string serverGroupName)
        {
            DsRemoteAlarmGroup group = new DsRemoteAlarmGroup(serverGroupName, Name + "$" + alarmGroups.Count, this);
            alarmGroups.Add(group);
            DsRemoteAlarmGroupManager.RegisterGroup(group);
        }

        /// <summary>
        /// ResetConnection sets tcp to null, so this stays false after any failure until Connect
        /// builds a new socket.
        /// </summary>
        public bool Connected
        {
            get
            {
                return tcp != null && tcp.Connected;
            }
        }

        /// <summary>
        /// A new socket is created on each attempt, matching the address family of the resolved
        /// address, so an IPv6 result gets an IPv6 socket. The wait is bounded by ConnectTimeout;
        /// if it runs out EndConnect is not called, and any EndConnect exception is swallowed, so
        /// success is judged only from tcp.Connected.
        /// </summary>
        private bool AttemptConnect()
        {
            tcp = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult asyncResult = tcp.BeginConnect(address, port, null, null);
            if (asyncResult.AsyncWaitHandle.WaitOne(ConnectTimeout, false))
            {
                try
                {
                    tcp.EndConnect(asyncResult);
                }
                catch { }
            }
            // This covers a refused connection, an exception and a timeout alike; ResetConnection
            // also fails the current and queued requests.
            if (!tcp.Connected)
            {
                ResetConnection();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when there is nothing to do or a message went out, and false when a send
        /// failed or the request type is not one of the eight handled below.
        /// </summary>
        private bool ServiceRequestQueue()
        {
            // While connected, We only need to service one request at a time, unless pending messages need to be sent to the data server
            if (waitingForReply != EDsTransactionMethods.eDsTransMethod_None)
            {
                // Waiting for replies from last request
                return true;
            }

            // Pending batches go before any new request, so re-subscriptions queued by Connect and
            // the second half of a subscribe change are sent first, one batch per reply.
            if (pendingMessages.Count > 0)
            {
                // Send initialize messages
                return SendPendingMessage();
            }

            // Fetch the next request 
            PriorityNode<RequestPriority, Request> node = this.requests.Dequeue();
            // The queue hands back null when it is empty; in that case currentRequest keeps the
            // value it already had.
            if (node != null)
            {
                currentRequest = node.Value;
            }

            // Nothing to send this pass; the heartbeat step still runs.
            if (currentRequest == null)
            {
                // No Pending requests!  
                return true;
            }

            // Read and write requests stay current until their transaction reply arrives; the
            // alarm handlers complete or fail their request as soon as the send returns.
            if (currentRequest is ReadRequest)
            {
                return ProcessReadRequestAndSendMessage();
            }

            if (currentRequest is SubscribeRequest)
            {
                return ProcessSubscribeRequest();
            }

            if (currentRequest is UnsubscribeRequest)
            {
                return ProcessUnsubscribeRequest();
            }

            if (currentRequest is WriteRequest)
            {
                return ProcessWriteRequestAndSendMessage();
            }

            if (currentRequest is AlarmSubscribeRequest)
            {
                return ProcessAlarmSubscribeRequestAndSendMessage();
            }

            if (currentRequest is AlarmAckRequest)
            {
                return ProcessAlarmAckRequestAndSendMessage();
            }

            if (currentRequest is AlarmAckAllRequest)
            {
                return ProcessAlarmAckAllRequestAndSendMessage();
            }

            if (currentRequest is AlarmDeleteAllRequest)
            {
                return ProcessAlarmDeleteAllRequestAndSendMessage();
            }

            // Any other request type ends servicing for this pass with false.
            return false;
        }

        /// <summary>
        /// Delete-all is sent without waiting for a reply, so the request completes as soon as the
        /// bytes are written. After the template the body is two zero bytes, the operation byte,
        /// the display mode, four zero bytes and -1, all big-endian; the last two of the 17 extra
        /// bytes stay zero.
        /// </summary>
        private bool ProcessAlarmDeleteAllRequestAndSendMessage()
        {
            AlarmDeleteAllRequest request = currentRequest as AlarmDeleteAllRequest;
            DataBuffer buffer = CreateTemplateBuffer(request.Group, DsRemoteAlarmConstants.OPERATION, 17);
            buffer.Advance(2);
            buffer.SetByte(DsRemoteAlarmConstants.OPERATION_DELETE);
            buffer.EncodeInt(request.DisplayMode, ByteOrder.BigEndian);
            buffer.Advance(4);
            buffer.EncodeInt(-1, ByteOrder.BigEndian);
            // Cleared before sending because a failed Send calls ResetConnection, which fails any
            // current request; this way the request is failed only once, by the branch below.
            currentRequest = null;
            if (Send(buffer.Buffer))
            {
                request.Complete();
                return true;
            }
            else
            {
                request.Fail(RequestError.CommunicationError, "Could not send Delete All operation");
                return false;
            }
        }

        /// <summary>
        /// Same framing as delete-all, but the body carries the display mode, -1 and the id of the
        /// entry being acknowledged, again leaving the last two extra bytes zero.
        /// </summary>
        private bool ProcessAlarmAckRequestAndSendMessage()
        {
            AlarmAckRequest request = currentRequest as AlarmAckRequest;
            DataBuffer buffer = CreateTemplateBuffer(request.Group, DsRemoteAlarmConstants.OPERATION, 17);
            buffer.Advance(2);
            buffer.SetByte(DsRemoteAlarmConstants.OPERATION_ACK);
            buffer.EncodeInt(request.DisplayMode, ByteOrder.BigEndian);
            buffer.EncodeInt(-1, ByteOrder.BigEndian);
            buffer.EncodeInt(request.Entry.EntryId, ByteOrder.BigEndian);
            // Cleared first so a failed Send does not fail the request a second time through
            // ResetConnection.
            currentRequest = null;
            if (Send(buffer.Buffer))
            {
                request.Complete();
                return true;
            }
            else
            {
                request.Fail(RequestError.CommunicationError, "Could not send Ack operation");
                return false;
            }
        }

        /// <summary>
        /// Acknowledge-all names no entry: the eight bytes after the operation byte stay zero and
        /// -1 follows.
        /// </summary>
        private bool ProcessAlarmAckAllRequestAndSendMessage()
        {
            AlarmAckAllRequest request = currentRequest as AlarmAckAllRequest;
            DataBuffer buffer = CreateTemplateBuffer(request.Group, DsRemoteAlarmConstants.OPERATION, 17);
            buffer.Advance(2);
            buffer.SetByte(DsRemoteAlarmConstants.OPERATION_ACK_ALL);
            buffer.Advance(8);
            buffer.EncodeInt(-1, ByteOrder.BigEndian);
            // Cleared before sending for the same single-failure reason as the other alarm
            // operations.
            currentRequest = null;
            if (Send(buffer.Buffer))
            {
                request.Complete();
                return true;
            }
            else
            {
                request.Fail(RequestError.CommunicationError, "Could not send Ack All operation");
                return false;
            }
        }

        /// <summary>
        /// Sent at once rather than through the request queue, so it does not touch waitingForReply
        /// or currentRequest. The body is the client group name length in characters, the name as
        /// big-endian UTF-16 and the message id, which is bytes.Length + 6 extra bytes; a group
        /// named "C$0" adds 12.
        /// </summary>
        internal bool SendAlarmUpdateReceipt(DsRemoteAlarmGroup group, int msgId)
        {
            byte[] bytes = Encoding.BigEndianUnicode.GetBytes(group.ClientGroupName);
            // The length field counts characters, not bytes; BigEndianUnicode gives two bytes per
            // UTF-16 code unit, so "Tank" is 4 here and 8 bytes on the wire.
            short nameLen = (short)group.ClientGroupName.Length;
            DataBuffer buffer = CreateTemplateBuffer(group, DsRemoteAlarmConstants.RECEIVED, bytes.Length + 6);
            buffer.EncodeShort(nameLen, ByteOrder.BigEndian);
            buffer.SetBytes(bytes);
            buffer.EncodeInt(msgId, ByteOrder.BigEndian);
            return Send(buffer.Buffer);
        }

        /// <summary>
        /// Builds the header shared by every alarm message and leaves the position at the start of
        /// the caller's extraBytes. The header is the type byte, eight zero bytes, a little-endian
        /// length, the object type, a session byte, the action, the name length and the server
        /// group name: 18 bytes plus the name. For a server group "AB" (4 bytes) with 17 extra
        /// bytes the buffer is 39 bytes long.
        /// </summary>
        private DataBuffer CreateTemplateBuffer(DsRemoteAlarmGroup group, byte action, int extraBytes)
        {
            byte[] serverNameInBytes = Encoding.BigEndianUnicode.GetBytes(group.ServerGroupName);
            short serverNameLen = (short)group.ServerGroupName.Length;
            DataBuffer buffer = new DataBuffer(18 + serverNameInBytes.Length + extraBytes);
            buffer.SetByte((int)EDSMessageTypes.DS_OBJECT_WRITE);
            buffer.Advance(8);
            // The length counts everything after the first 13 bytes (type, eight zero bytes and
            // this field), so the 39-byte example writes 26.
            buffer.EncodeInt(buffer.Buffer.Length - 13, ByteOrder.LittleEndian);
            buffer.SetByte((int)EDsObjects.REMOTE_ALARM_OBJECT);
            buffer.SetByte(0);  // session
            buffer.SetByte(action);
            buffer.EncodeShort(serverNameLen, ByteOrder.BigEndian);
            buffer.SetBytes(serverNameInBytes);
            return buffer;
        }

        /// <summary>
        /// Sends one packed write holding two chunks, an alarm database reset and then an
        /// add-group, both naming the server and client groups. Each chunk is object type, session,
        /// action, two length-prefixed names: 7 bytes plus both names. With a 4-byte server name
        /// and a 6-byte client name a chunk is 17 bytes, totalSize is 3 + 2 * 19 = 41 and the
        /// buffer is 54 bytes. The request completes when the send succeeds; no reply is awaited.
        /// </summary>
        private bool ProcessAlarmSubscribeRequestAndSendMessage()
        {
            AlarmSubscribeRequest request = currentRequest as AlarmSubscribeRequest;
            byte[] clientInBytes = Encoding.BigEndianUnicode.GetBytes(request.Group.ClientGroupName);
            byte[] serverInBytes = Encoding.BigEndianUnicode.GetBytes(request.Group.ServerGroupName);
            ushort chunkSize = (ushort)(7 + clientInBytes.Length + serverInBytes.Length);
            // Three bytes for the packed object type and chunk count, then each chunk with its
            // two-byte length prefix.
            ushort totalSize = (ushort)(3 + 2 * (chunkSize + 2));
            ushort clientGroupNameLen = (ushort)request.Group.ClientGroupName.Length;
            ushort serverGroupNameLen = (ushort)request.Group.ServerGroupName.Length;
            DataBuffer buffer = new DataBuffer(totalSize + 13);
            buffer.SetByte((int)EDSMessageTypes.DS_OBJECT_WRITE);
            buffer.Advance(8);
            // Unlike the alarm template, the length here is totalSize itself, which equals the
            // buffer length minus the 13-byte header.
            buffer.EncodeInt(totalSize, ByteOrder.LittleEndian);
            buffer.SetByte((int)EDsObjects.PACKED_WRITE_OBJECT);
            buffer.EncodeUshort(2, ByteOrder.BigEndian);       // Two messages to follow
            buffer.EncodeUshort(chunkSize, ByteOrder.BigEndian);
            buffer.SetByte((int)EDsObjects.REMOTE_ALARM_OBJECT);
            buffer.SetByte(0);       // session
            buffer.SetByte(DsRemoteAlarmConstants.RESET_ALARM_DB);
            buffer.EncodeUshort(serverGroupNameLen, ByteOrder.BigEndian);
            buffer.SetBytes(serverInBytes);
            buffer.EncodeUshort(clientGroupNameLen, ByteOrder.BigEndian);
            buffer.SetBytes(clientInBytes);
            buffer.EncodeUshort(chunkSize, ByteOrder.BigEndian);
            buffer.SetByte((int)EDsObjects.REMOTE_ALARM_OBJECT);
            buffer.SetByte(0);      // session
            buffer.SetByte(DsRemoteAlarmConstants.ADD_GROUP);
            buffer.EncodeUshort(serverGroupNameLen, ByteOrder.BigEndian);
            buffer.SetBytes(serverInBytes);
            buffer.EncodeUshort(clientGroupNameLen, ByteOrder.BigEndian);
            buffer.SetBytes(clientInBytes);
            // Cleared before sending so ResetConnection, called by a failed Send, does not fail
            // this request as well.
            currentRequest = null;
            if (Send(buffer.Buffer))
            {
                request.Complete();
                return true;
            }
            else
            {
                request.Fail(RequestError.CommunicationError, null);
                return false;
            }
        }

        /// <summary>
        /// Removes the group from the subscription list. A null list means no server-side
        /// unsubscribe is needed and the request completes now; otherwise one batch is queued and
        /// sent, and the request stays current until ParseUnsubscribeTransactionReply sees the
        /// queue empty.
        /// </summary>
        private bool ProcessUnsubscribeRequest()
        {
            int group = (currentRequest as UnsubscribeRequest).Group;
            List<VarRefCounter> unsubscribes;
            subscriptions.RemoveSubscriptionGroup(group, out unsubscribes);
            if (unsubscribes != null)
            {
                DsMessageInfo message = new DsMessageInfo(EDsTransactionMethods.eDsTransMethod_Unsubscribe, unsubscribes);
                pendingMessages.Enqueue(message);
                return SendPendingMessage();
            }
            else
            {
                currentRequest.Complete();
                currentRequest = null;
                return true;
            }
        }

        /// <summary>
        /// Builds one transaction: submit header for a write, a write code with quality Known and
        /// Good, the variable address as a length-prefixed UTF-16LE string, the length-prefixed
        /// value and an End submit. After a successful send the request stays current and
        /// waitingForReply makes the next transaction reply parse as a write result.
        /// </summary>
        private bool ProcessWriteRequestAndSendMessage()
        {
            WriteRequest request = currentRequest as WriteRequest;
            List<byte> msg = new List<byte>();
            DataBuffer buff;
            byte[] outBytes;

            // insert EDS header
            msg.Add((byte)EDSMessageTypes.DS_TRANSACTION_SUBMIT);

            // Submit the write operation
            CDsTransSubmit submit = new CDsTransSubmit((byte)EDsTransactionMethods.eDsTransMethod_Write);
            submit.NeedData = false;
            submit.NeedTimestamp = false;
            msg.AddRange(submit.GetByteArray());

            // The action of an ActionWriteRequest runs before the value is encoded and sent, so it
            // runs even if the send later fails.
            if (request is ActionWriteRequest)
            {
                ActionWriteRequest awr = (ActionWriteRequest)request;
                awr.Action.Execute(awr.Sender);
            }
            CDsWriteRequestCode writeRequest = new CDsWriteRequestCode((byte)EDsTransactionMethods.eDsTransMethod_None);
            writeRequest.HasQuality = true;
            writeRequest.HasTimestamp = false;
            writeRequest.HasData = true;
            writeRequest.DataQuality = EDsQuality.eDsQuality_Known | EDsQuality.eDsQuality_Good;
            writeRequest.DataType = EDsItemType.eDsType_None;
            msg.AddRange(writeRequest.GetByteArray());
            string reference = request.VariableToWrite.Address;
            // Encoding.Unicode is little-endian UTF-16, so the length prefix is the byte count:
            // "Tag1" gives 8.
            byte[] refBytes = Encoding.Unicode.GetBytes(reference);
            byte[] refBytesLength = ByteOrderConverter.EncodeUshort((ushort)refBytes.Length, ByteOrder.LittleEndian);
            msg.AddRange(refBytesLength);
            msg.AddRange(refBytes);

            // Add the data length and data
            buff = null;
            try
            {
                // The four integer types all go out as a 4-byte little-endian int, UDINT goes
                // through a long cast to uint, and a string goes out with no terminator. A
                // conversion exception from the value fails the request with InvalidParameter.
                switch (request.VariableToWrite.DataType)
                {
                    case DataType.REAL:
                        buff = new DataBuffer(4);
                        buff.EncodeFloat(request.ValueToWrite.ValueAsFloat(), ByteOrder.LittleEndian);
                        break;

                    case DataType.Integer:
                    case DataType.INT:
                    case DataType.UINT:
                    case DataType.DINT:
                        buff = new DataBuffer(4);
                        buff.EncodeInt(request.ValueToWrite.ValueAsInt(), ByteOrder.LittleEndian);
                        break;

                    case DataType.STRING:
                        outBytes = Encoding.Unicode.GetBytes(request.ValueToWrite.ValueAsString(false));
                        buff = new DataBuffer(outBytes.Length);
                        buff.SetBytes(outBytes);
                        break;

                    case DataType.UDINT:
                        buff = new DataBuffer(4);
                        buff.EncodeUint((uint)request.ValueToWrite.ValueAsLong(), ByteOrder.LittleEndian);
                        break;

                    // True is sent as four 0xff bytes; false leaves the four bytes at zero.
                    case DataType.BOOL:
                        buff = new DataBuffer(4);
                        if (request.ValueToWrite.ValueAsBool())
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                buff.Buffer[i] = (byte)0xff;
                            }
                        }
                        break;

                    default:
                        return false;
                }
            }
            catch
            {
                currentRequest.Fail(RequestError.InvalidParameter, null);
                currentRequest = null;
                return false;
            }
            byte[] bufferLen = ByteOrderConverter.EncodeUshort((ushort)buff.Buffer.Length, ByteOrder.LittleEndian);
            msg.AddRange(bufferLen);
            msg.AddRange(buff.Buffer);

            // populate time
            submit = new CDsTransSubmit((byte)EDsTransactionMethods.eDsTransMethod_End);
            msg.AddRange(submit.GetByteArray());

            // A failed Send has already called ResetConnection, which fails the still-current
            // request and marks its variable unreliable.
            if (!Send(msg.ToArray()))
                return false;

            // The local value is set as soon as the message is out, before the server answers; a
            // failed reply marks the variable unreliable and queues a read to fetch the real
            // value.
            request.VariableToWrite.Value.SetStringValue(request.ValueToWrite.ValueAsString(false));

            waitingForReply = EDsTransactionMethods.eDsTransMethod_Write;
            return true;
        }

        /// <summary>
        /// SetSubscriptionGroup works out which variables to add and which to drop for this group.
        /// The unsubscribe batch is queued before the subscribe batch, so the server sees removals
        /// first. With nothing to change the request completes at once; otherwise it completes when
        /// the reply to the last queued batch is parsed.
        /// </summary>
        private bool ProcessSubscribeRequest()
        {
            SubscribeRequest request = currentRequest as SubscribeRequest;
            int group = request.Group;
            List<RemoteVariable> newInterests = request.Variables;

            List<VarRefCounter> subscribes;
            List<VarRefCounter> unsubscribes;
            subscriptions.SetSubscriptionGroup(group, newInterests, out subscribes, out unsubscribes);

            if (unsubscribes != null)
            {
                DsMessageInfo unsubMessage = new DsMessageInfo(EDsTransactionMethods.eDsTransMethod_Unsubscribe, unsubscribes);
                pendingMessages.Enqueue(unsubMessage);
            }
            if (subscribes != null)
            {
                DsMessageInfo subMessage = new DsMessageInfo(EDsTransactionMethods.eDsTransMethod_Subscribe, subscribes);
                pendingMessages.Enqueue(subMessage);
            }

            if (pendingMessages.Count == 0)
            {
                currentRequest.Complete();
                currentRequest = null;
                return true;
            }
            return SendPendingMessage();
        }

        /// <summary>
        /// The read transaction is the submit header, a Read submit asking for data and timestamp,
        /// the length-prefixed UTF-16LE address and an End submit. On a successful send the request
        /// stays current until ParseReadTransactionReply handles the answer.
        /// </summary>
        private bool ProcessReadRequestAndSendMessage()
        {
            List<byte> toBeSent = new List<byte>();
            // Insert EDS Header
            toBeSent.Add((byte)EDSMessageTypes.DS_TRANSACTION_SUBMIT);

            // Insert Read command opcode
            CDsTransSubmit submit = new CDsTransSubmit();
            ReadRequest request = (ReadRequest)currentRequest;
            submit.Method = EDsTransactionMethods.eDsTransMethod_Read;
            submit.NeedData = true;
            submit.NeedTimestamp = true;
            toBeSent.AddRange(submit.GetByteArray());

            // Insert the remaining data:
            string address = request.VariableToRead.Address;
            // Two bytes per UTF-16 code unit, which matches what Encoding.Unicode writes below:
            // "Tag1" gives a length of 8 and a 10-byte buffer.
            ushort addressLen = (ushort)(address.Length * 2);
            DataBuffer buff = new DataBuffer(2 + addressLen);
            buff.EncodeUshort(addressLen, ByteOrder.LittleEndian);
            buff.SetBytes(Encoding.Unicode.GetBytes(address));
            toBeSent.AddRange(buff.Buffer);

            // Insert SubmitTime command opcode
            submit.Method = EDsTransactionMethods.eDsTransMethod_End;
            submit.NeedData = false;
            submit.NeedTimestamp = false;
            toBeSent.AddRange(submit.GetByteArray());

            // Send the request to the server
            if (Send(toBeSent.ToArray()))
            {
                waitingForReply = EDsTransactionMethods.eDsTransMethod_Read;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The batch is only peeked, not removed: it must stay at the head so the reply parser can
        /// match one status code to each of its variables, and the parser dequeues it.
        /// </summary>
        private bool SendPendingMessage()
        {
            DsMessageInfo info = pendingMessages.Peek();

            if (info.Method == EDsTransactionMethods.eDsTransMethod_Subscribe)
            {
                if (SendSubscribeMessage())
                    return true;
            }
            else if (info.Method == EDsTransactionMethods.eDsTransMethod_Unsubscribe)
            {
                if (SendUnsubscribeMessage())
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Sends the submit header, one record per variable and End as separate writes. Each record
        /// is the Subscribe method byte, the address byte length, the UTF-16LE address and the
        /// variable's master index, 7 bytes plus the address. With an empty list only the header
        /// and End are sent, and the reply parser then reads no status codes.
        /// </summary>
        private bool SendSubscribeMessage()
        {
            List<VarRefCounter> subscribeList = pendingMessages.Peek().VarRefs;

            // Build and send header
            if (!Send(new byte[] { (byte)EDSMessageTypes.DS_TRANSACTION_SUBMIT }))
                return false;

            foreach (VarRefCounter v in subscribeList)
            {
                string address = v.TheVariable.Address;
                byte[] bytes = Encoding.Unicode.GetBytes(address);
                DataBuffer buffer = new DataBuffer(7 + bytes.Length);
                buffer.SetByte((int)EDsTransactionMethods.eDsTransMethod_Subscribe);
                buffer.EncodeUshort((ushort)bytes.Length, ByteOrder.LittleEndian);
                buffer.SetBytes(bytes);
                buffer.EncodeUint((uint)v.MasterIndex, ByteOrder.LittleEndian);
                // HasBeenSet is cleared for each variable whose subscription is being sent.
                v.TheVariable.HasBeenSet = false;
                // A failure part way through leaves the server with a partial transaction, but
                // Send has already reset the connection, so that session is gone.
                if (!Send(buffer.Buffer))
                    return false;
            }

            // End the subscription request
            if (!Send(new byte[] { (byte)EDsTransactionMethods.eDsTransMethod_End }))
            {
                return false;
            }

            // wait for a Transaction reply
            waitingForReply = EDsTransactionMethods.eDsTransMethod_Subscribe;
            return true;
        }

        /// <summary>
        /// Same framing as subscribe, but each record is only the Unsubscribe method byte and the
        /// master index, five bytes, with no address.
        /// </summary>
        private bool SendUnsubscribeMessage()
        {
            List<VarRefCounter> unsubscribeList = pendingMessages.Peek().VarRefs;

            // Build and send header
            if (!Send(new byte[] { (byte)EDSMessageTypes.DS_TRANSACTION_SUBMIT }))
                return false;

            foreach (VarRefCounter v in unsubscribeList)
            {
                DataBuffer buffer = new DataBuffer(5);
                buffer.SetByte((int)EDsTransactionMethods.eDsTransMethod_Unsubscribe);
                buffer.EncodeUint((uint)v.MasterIndex, ByteOrder.LittleEndian);
                v.TheVariable.HasBeenSet = false;
                if (!Send(buffer.Buffer))
                    return false;
            }

            // End the subscription request
            if (!Send(new byte[] { (byte)EDsTransactionMethods.eDsTransMethod_End }))
                return false;

            // wait for a Transaction reply
            waitingForReply = EDsTransactionMethods.eDsTransMethod_Unsubscribe;
            return true;
        }

        /// <summary>
        /// heartRate comes from the server in ReadInitializeAck, and zero or less turns the check
        /// off. With 1000 ms the connection is reset when nothing has arrived for over 2000 ms, and
        /// a heartbeat byte goes out when nothing has been sent for 1000 ms. Any successful Receive
        /// or Send refreshes these times, so normal traffic also counts.
        /// </summary>
        private bool CheckHeartBeat()
        {
            if (heartRate <= 0)
            { // No heartbeat configured
                return true;
            }
            if ((DateTime.Now - lastReceive).TotalMilliseconds > heartRate * 2)
            {
                // Too long since we have seen our tcp peer
                ResetConnection();
                return false;
            }
            if ((DateTime.Now - lastSend).TotalMilliseconds < heartRate)
            {
                // No need to send a new heartbeat yet
                return true;
            }
            return Send(new byte[] { (byte)EDSMessageTypes.DS_HEARTBEAT });
        }

        /// <summary>
        /// The pause is the full ConnectTimeout, not the time left, so a quick retry waits 2000 ms.
        /// The address is looked up once and kept; it is looked up again only when the target is a
        /// host name and the attempt with the kept address failed. After the handshake, current
        /// variable interests and every alarm group are queued so the new session starts with the
        /// same subscriptions.
        /// </summary>
        private bool Connect()
        {
            // Many servers can't cope with many connections from the same client, so we must ensure a two second gap before re-connecting
            if ((DateTime.Now - lastConnect).TotalMilliseconds < ConnectTimeout)
            {
                Thread.Sleep(ConnectTimeout);
            }
            lastConnect = DateTime.Now;

            // This prevents a second lookup right after the first one has just produced the
            // address.
            bool dnsAlreadyPerformed = false;
            if (address == null)
            {
                if (!GetIpAddress())
                {
                    mNotification.SetState(DsErrorState.DNS_FAILURE);
                    return false;
                }
                dnsAlreadyPerformed = true;
            }

            if (!AttemptConnect())
            {   // Connect failed, perhaps we are using an address that changed?
                if (dnsLookupNeeded && !dnsAlreadyPerformed)
                {
                    if (!GetIpAddress())
                    {
                        mNotification.SetState(DsErrorState.DNS_FAILURE);
                        return false;
                    }
                    // Try again
                    AttemptConnect();
                }
            }

            // A failed attempt leaves tcp null, so this also reports the connection failure when
            // both attempts failed.
            if (!CheckConnection())
            {
                mNotification.SetState(DsErrorState.CONNECTION_FAILURE);
                return false;
            }

            if (!SendInitializeMessage())
            {   // Send failed. Close connection.
                ResetConnection();
                return false;
            }

            if (!ReadInitializeAck())
            {   // Failed to read acknowledge. Close connection.
                ResetConnection();
                return false;
            }

            // Connection was successful & variable subscriptions were successful/ reestablished in servertype == ai.
            List<VarRefCounter> subscribes = subscriptions.GetCurrentInterestList();
            // Queued as a pending batch rather than a request, so ServiceRequestQueue sends it
            // before anything waiting in the request queue.
            if (subscribes.Count > 0)
            {
                // Pass around list of current interests
                DsMessageInfo message = new DsMessageInfo(EDsTransactionMethods.eDsTransMethod_Subscribe, subscribes);
                pendingMessages.Enqueue(message);
            }

            // Also re-subscribe alarm subscriptions
            foreach (DsRemoteAlarmGroup group in alarmGroups)
            {
                // Alarm subscriptions go through the ordinary request queue, after the pending
                // variable batch.
                EnqueueRequest(new AlarmSubscribeRequest(group), RequestPriority.Normal);
            }

            return true;
        }

        /// <summary>
        /// A missing socket gives false without a reset, while a socket that reports disconnected
        /// is reset, which fails outstanding requests.
        /// </summary>
        private bool CheckConnection()
        {
            if (tcp == null)
            {
                return false;
            }

            if (!tcp.Connected)
            {
                ResetConnection();
                return false;
            }

            return true;
        }

        /// <summary>
        /// The 9-byte request is the type byte, a fixed little-endian uint and the current
        /// heartRate, so a reconnect sends the rate the server gave last time and the first connect
        /// sends the default 1000.
        /// </summary>
        private bool SendInitializeMessage()
        {
            byte[] message = new byte[InitializeLen];
            message[0] = (byte)EDSMessageTypes.DS_INITIALIZE_REQUEST;
            Array.Copy(
                ByteOrderConverter.EncodeUint(0x130004u, ByteOrder.LittleEndian), 0,
                message, 1, 4);
            Array.Copy(
                ByteOrderConverter.EncodeInt(heartRate, ByteOrder.LittleEndian), 0,
                message, 5, 4);

            if (!Send(message))
            {   // We failed to send. Close connection
                // The caller resets the connection when this fails.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the fixed 33-byte acknowledge, blocking up to RxTimeout for each chunk. Only the
        /// first 13 bytes are parsed: type byte, status, server version and heart rate, all
        /// little-endian. Every status except SUCCESS returns false, most with a notification
        /// state; an older server version also returns false.
        /// </summary>
        private bool ReadInitializeAck()
        {
            DataBuffer buff = new DataBuffer(InitializeAckLen);
            if (!Receive(buff.Buffer))
                return false;
            if (buff.GetByte() != (byte)EDSMessageTypes.DS_INITIALIZE_RESPONSE) //Wrong header type
                return false;
            uint status = buff.DecodeUint(ByteOrder.LittleEndian);
            switch ((EDsOperationStatus)status)
            {
                case EDsOperationStatus.AIR_CONNECTED:
                    mNotification.SetState(DsErrorState.AIR_CONNECTED);
                    return false;
                case EDsOperationStatus.AIRPLUS_CONNECTED:
                    mNotification.SetState(DsErrorState.AIRPLUS_CONNECTED);
                    return false;
                case EDsOperationStatus.AIRPLUS_DISABLED:
                    mNotification.SetState(DsErrorState.AIRPLUS_DISABLED);
                    return false;
                case EDsOperationStatus.SERVER_MAX_CONNECTIONS:
                    mNotification.SetState(DsErrorState.MAXCONNECTIONS);
                    return false;
                case EDsOperationStatus.SUCCESS:
                    break;
                case EDsOperationStatus.VERSION_NOT_SAME:
                    mNotification.SetState(DsErrorState.DIFFERENT_VERSION);
                    return false;

                default:
                    return false;
            }
            // The version check is one-sided: a server at or above DS_VERSION is accepted.
            uint version = buff.DecodeUint(ByteOrder.LittleEndian);
            if (version < DsConstants.DS_VERSION)
            {
                mNotification.SetState(DsErrorState.DIFFERENT_VERSION);
                return false;
            }
            // From here on the server's rate drives CheckHeartBeat and is sent in the next
            // initialize request.
            heartRate = buff.DecodeInt(ByteOrder.LittleEndian);
            // Setting NONE stops IsNotificationRequired from reporting an earlier failure.
            mNotification.SetState(DsErrorState.NONE);
            return true;
        }

        /// <summary>
        /// Receives the specified number of bytes from the connected peer.
        /// Will block whilst waiting for all requested bytes to be read.
        /// </summary>
        /// <param name="buffer">Buffer to receive the data into. Must be large enough to contain the specified number of bytes.</param>
        /// <returns>true on success, false if the connection was lost.</returns>
        private bool Receive(byte[] buffer)
        {
            // Reads exactly buffer.Length bytes, so the buffer size sets how much of the stream is
            // consumed.
            return Receive(buffer, 0, buffer.Length);
        }

        private bool Receive(byte[] buffer, int len)
        {
            return Receive(buffer, 0, len);
        }

        /// <summary>
        /// Loops until len bytes have arrived, since one receive may return fewer; a 33-byte read
        /// can come back as 20 and then 13. Each chunk waits up to RxTimeout, and a timeout, an
        /// exception or a closed peer all leave received at 0, which resets the connection.
        /// </summary>
        private bool Receive(byte[] buffer, int index, int len)
        {
            if (!CheckConnection())
            {
                return false;
            }

            int localLen = 0;
            // Writing starts at the caller's index and moves forward by each chunk received.
            int localIndex = index + localLen;
            while (localLen < len)
            {
                IAsyncResult asyncResult = tcp.BeginReceive(buffer, localIndex, len - localLen, SocketFlags.None, null, null);
                int received = 0;
                if (asyncResult.AsyncWaitHandle.WaitOne(RxTimeout))
                {
                    try
                    {
                        received = tcp.EndReceive(asyncResult);
                    }
                    catch { }
                }
                if (received == 0)
                {
                    ResetConnection();
                    return false;
                }
                localLen += received;
                localIndex += received;
            }
            // Only a full read refreshes the receive time used by CheckHeartBeat.
            lastReceive = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Sends the specified bytes to the connected peer.
        /// Will block whilst waiting for all bytes to be sent.
        /// </summary>
        /// <param name="buffer">Buffer containing the bytes to be sent.</param>
        /// <returns>true on success, false if the connection was lost.</returns>
        private bool Send(byte[] buffer)
        {
            // Sends the whole array in one socket call.
            return Send(buffer, 0, buffer.Length);
        }

        private bool Send(byte[] buffer, int len)
        {
            return Send(buffer, 0, len);
        }

        /// <summary>
        /// Issues one send and waits up to RxTimeout. Anything short of the full length, including
        /// a timeout or an exception, counts as a lost connection and resets it, so callers only
        /// need the bool result.
        /// </summary>
        private bool Send(byte[] buffer, int index, int len)
        {
            if (!CheckConnection())
            {
                return false;
            }
            int sent = 0;
            IAsyncResult asyncResult = tcp.BeginSend(buffer, index, len, SocketFlags.None, null, null);
            if (asyncResult.AsyncWaitHandle.WaitOne(RxTimeout))
            {
                try
                {
                    sent = tcp.EndSend(asyncResult);
                }
                catch { }
            }
            if (sent != len)
            {
                ResetConnection();
                return false;
            }
            // Only a complete send refreshes the send time that CheckHeartBeat uses to pace
            // heartbeats.
            lastSend = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Safe to call more than once: the socket is closed only if present. The current request
        /// and each queued request are failed with CommunicationError, and read and write targets
        /// are marked unreliable. Queued subscribe and unsubscribe requests are applied to the
        /// subscription list without being sent, so the next Connect subscribes the resulting
        /// interests.
        /// </summary>
        private void ResetConnection()
        {
            if (tcp != null)
            {
                tcp.Close();
                tcp.Dispose();
                tcp = null;
            }
            // The request being served fails as the queued ones below do. Its subscribe or
            // unsubscribe messages are dropped with the other pending ones: the subscription list
            // already holds its change, and the next Connect subscribes the current interests.
            if (currentRequest is ReadRequest)
            {
                ((ReadRequest)currentRequest).VariableToRead.IsUnreliable = true;
            }
            else if (currentRequest is WriteRequest)
            {
                ((WriteRequest)currentRequest).VariableToWrite.IsUnreliable = true;
            }
            if (currentRequest != null)
            {
                currentRequest.Fail(RequestError.CommunicationError);
            }
            currentRequest = null;
            // Batches still pending or half answered are dropped, and a partly received object
            // message is discarded, so the next session starts from a clean stream.
            pendingMessages.Clear();
            currentObjectBuffer = null;
            waitingForReply = EDsTransactionMethods.eDsTransMethod_None;

            // The predicate fails each queued request and answers true for every node.
            requests.RemoveNodes(delegate (PriorityNode<RequestPriority, Request> reqnode)
            {
                Request request = reqnode.Value;
                if (request is ReadRequest)
                {
                    ((ReadRequest)request).VariableToRead.IsUnreliable = true;
                }
                else if (request is WriteRequest)
                {
                    ((WriteRequest)request).VariableToWrite.IsUnreliable = true;
                }
                else if (request is SubscribeRequest)
                {
                    SubscribeRequest sr = (SubscribeRequest)request;
                    this.subscriptions.SetSubscriptionGroup(sr.Group, sr.Variables);
                }
                else if (request is UnsubscribeRequest)
                {
                    UnsubscribeRequest ur = (UnsubscribeRequest)request;
                    this.subscriptions.RemoveSubscriptionGroup(ur.Group);
                }
                ///////////////////
                // No other request type needs to be treated specially
                // Alarm requests will be renewed later.
                ///////////////////
                request.Fail(RequestError.CommunicationError);
                return true;
            }
            );

            foreach (DsRemoteAlarmGroup group in alarmGroups)
            {
                // Alarm groups are reset here; Connect re-subscribes every group in alarmGroups.
                group.Reset(false);
            }

            // Every subscribed variable is marked unreliable until fresh data arrives over the new
            // session.
            subscriptions.SetDataUnreliable(true);
        }

        /// <summary>
        /// A literal IP address is used as given with no lookup. A host name goes through DNS and
        /// takes the first address returned, which may be IPv4 or IPv6; an empty list, a null
        /// target or a lookup error all return false.
        /// </summary>
        private bool GetIpAddress()
        {
            if (IPAddress.TryParse(target, out address))
            {
                dnsLookupNeeded = false;
            }
            else
            {
                dnsLookupNeeded = true;
                try
                {
                    var hostentry = Dns.GetHostEntry(target);
                    address = hostentry.AddressList[0];
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Poll waits 50 microseconds, so an idle connection costs almost nothing per cycle. Poll
        /// also reports readable when the peer has closed; the one-byte Receive then gets 0 and
        /// resets the connection. Each call handles one complete message.
        /// </summary>
        private bool ReadMessage()
        {
            if (!tcp.Poll(50, SelectMode.SelectRead))
            {   // No message waiting to read
                return true;
            }

            byte[] buffer = new byte[1];
            if (!Receive(buffer))
            {
                return false;
            }

            switch ((EDSMessageTypes)buffer[0])
            {
                case EDSMessageTypes.DS_HEARTBEAT:
                    return ReadHeartbeat();
                case EDSMessageTypes.DS_DATA_UPDATE:
                    return ReadDataUpdateMessage();
                case EDSMessageTypes.DS_TRANSACTION_REPLY:
                    ///////////////////////////////////////////////////////////////////////////////////
                    // NB All 'unsolicited' sends and objects must use a different message type (i.e.
                    // DS_OBJECT_WRITE) to avoid clashing with what the TCP Request Queue expects
                    ///////////////////////////////////////////////////////////////////////////////////
                    return ReadTransactionReplyMessage();
                case EDSMessageTypes.DS_OBJECT_WRITE:
                    return ReadObjectWriteMessage();
                // An unknown type byte returns false, so DeviceCycle does not service the queue on
                // this pass.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Object messages can arrive in fragments, each with a 12-byte header: bytes still to come
        /// after this fragment, an ignored int, and this fragment's length. For a 5000-byte object
        /// sent as 4000 then 1000, the first header holds 1000 and 4000, so a 5000-byte buffer is
        /// allocated and kept; the second holds 0 and 1000, is appended at position 4000, and the
        /// whole object is parsed.
        /// </summary>
        private bool ReadObjectWriteMessage()
        {
            DataBuffer buff = new DataBuffer(sizeof(int) * 3);
            if (!Receive(buff.Buffer))
            {
                return false;
            }
            int totalPacketLen = buff.DecodeInt(ByteOrder.LittleEndian);
            // The following parameter is not currently used
            buff.Advance(4);
            int remainingLength = buff.DecodeInt(ByteOrder.LittleEndian);

            // Negative sizes cannot be allocated or read into, so the session is reset.
            if (totalPacketLen < 0 || remainingLength < 0)
            {
                ResetConnection();
                return false;
            }

            if (currentObjectBuffer == null)
            {   // Start a new object message
                // Stops remainingLength + totalPacketLen from overflowing int before the
                // allocation.
                if (remainingLength > int.MaxValue - totalPacketLen)
                {
                    ResetConnection();
                    return false;
                }
                buff = new DataBuffer(remainingLength + totalPacketLen);
            }
            else
            {   // Continue appending to object message
                buff = currentObjectBuffer;
            }
            // A fragment larger than the space left in the buffer would overrun it, so the session
            // is reset instead.
            if (remainingLength > buff.Buffer.Length - buff.Position)
            {
                ResetConnection();
                return false;
            }
            if (!Receive(buff.Buffer, buff.Position, remainingLength))
            {
                return false;
            }
            buff.Advance(remainingLength);
            if (totalPacketLen > 0)
            {   // More message to follow
                currentObjectBuffer = buff;
                return true;
            }
            // We have finished this message
            currentObjectBuffer = null;
            // Parsing starts from the first byte of the assembled object.
            buff.Rewind();
            return ParseObjects(buff);
        }

        /// <summary>
        /// The first byte picks the object type. Alarm objects go to DsRemoteAlarmGroupManager. A
        /// packed object holds a big-endian count and then length-prefixed sub-objects, each parsed
        /// by this same method, so packed objects can nest. This is the layout
        /// ProcessAlarmSubscribeRequestAndSendMessage builds.
        /// </summary>
        private bool ParseObjects(DataBuffer buff)
        {
            EDsObjects objectType = (EDsObjects)buff.GetByte();
            switch (objectType)
            {
                case EDsObjects.REMOTE_ALARM_OBJECT:
                    if (!DsRemoteAlarmGroupManager.ParseDsUpdate(buff))
                        return false;
                    break;
                case EDsObjects.PACKED_WRITE_OBJECT:
                    ushort objCount = buff.DecodeUshort(ByteOrder.BigEndian);
                    for (int i = 0; i < objCount; i++)
                    {
                        ushort objLen = buff.DecodeUshort(ByteOrder.BigEndian);
                        // A sub-object that claims more bytes than remain makes the parse fail
                        // rather than read past the buffer.
                        if (objLen > buff.Buffer.Length - buff.Position)
                            return false;
                        DataBuffer subBuffer = new DataBuffer(buff.GetBytes(objLen));
                        if (!ParseObjects(subBuffer))
                            return false;
                    }
                    break;
                default:
                    Trace.Debug("Unimplemented object type: " + objectType);
                    // A false result goes back through ReadMessage to DeviceCycle; the connection
                    // is not reset here.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// An update is a run of records, each a little-endian index, a 7-byte header (data size,
        /// quality byte, four time bytes) and the data, ended by DS_DELIMITER_ID. Quality 0 updates
        /// the variable; any other value marks it unreliable and not set. The data is read even
        /// when the index matches no subscription, so the stream stays aligned, and one ack byte
        /// answers the whole update.
        /// </summary>
        private bool ReadDataUpdateMessage()
        {
            DataBuffer buff = new DataBuffer(sizeof(int));
            if (!Receive(buff.Buffer)) // an int - 0xFFFFFFFF for the end of the transmission or an index
            {
                return false;
            }
            uint index = buff.DecodeUint(ByteOrder.LittleEndian);
            while (index != DsConstants.DS_DELIMITER_ID) // end of update has been reached
            {
                buff = new DataBuffer(sizeof(short) + sizeof(byte) + sizeof(int));
                if (!Receive(buff.Buffer))
                {
                    return false;
                }
                ushort size = buff.DecodeUshort(ByteOrder.LittleEndian);
                byte quality = buff.GetByte();
                // skip the high resolution time
                buff.Advance(4);

                // read in the data
                buff = new DataBuffer(size);
                if (!Receive(buff.Buffer))
                {
                    return false;
                }
                // An index with no subscription gives null, and the record is dropped after its
                // bytes are consumed.
                VarRefCounter currVar = subscriptions.GetVarRefCounterAt((int)index);
                if (currVar != null)
                {
                    if (quality == 0)
                    {
                        UpdateVariable(currVar.TheVariable, buff);
                    }
                    else
                    {
                        currVar.TheVariable.IsUnreliable = true;
                        currVar.TheVariable.HasBeenSet = false;
                    }
                }

                buff = new DataBuffer(sizeof(int));
                if (!Receive(buff.Buffer)) // an int - 0xFFFFFFFF for the end of the transmission or an index
                {
                    return false;
                }
                index = buff.DecodeUint(ByteOrder.LittleEndian);
            }

            // The ack goes out only after every record has been read; a receive failure part way
            // through skips it.
            if (!Send(updateAck))
            {
                return false;
            }

            return true;
        }

        /// <see cref="CoreObject.UpdateMember()"/>
        public override void UpdateMember(CoreObject member)
        {
            // Only target and port change here; the kept address stays until Connect looks it up
            // again, and a new port applies from the next AttemptConnect.
            base.UpdateMember(member);
            try
            {
                string name = member.Name;
                switch (name)
                {
                    case "IPAddress":
                        if (member is CoreValue)
                        {
                            CoreValue cv = (CoreValue)member;
                            target = cv.ValueAsString(false);
                        }
                        break;
                    case "Port":
                        if (member is CoreValue)
                        {
                            CoreValue cv = (CoreValue)member;
                            port = cv.ValueAsInt();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // A failing conversion leaves target and port as they were.
                Trace.Debug("Error in UpdateMember() for DataSharingDevice");
            }
        }

        /// <summary>
        /// One shared array holding the single DS_UPDATE_ACK byte, sent after each data update.
        /// </summary>
        private static byte[] updateAck = new byte[] { (byte)EDSMessageTypes.DS_UPDATE_ACK };

        /// <summary>
        /// A transaction reply carries no method of its own, so waitingForReply decides how its
        /// body is read. Each parser clears waitingForReply when done, which lets
        /// ServiceRequestQueue send the next transaction.
        /// </summary>
        private bool ReadTransactionReplyMessage()
        {
            switch (waitingForReply)
            {
                case EDsTransactionMethods.eDsTransMethod_Read:
                    if (!ParseReadTransactionReply())
                        return false;
                    break;
                case EDsTransactionMethods.eDsTransMethod_Write:
                    if (!ParseWriteTransactionReply())
                        return false;
                    break;
                case EDsTransactionMethods.eDsTransMethod_Subscribe:
                    if (!ParseSubscribeTransactionReply())
                        return false;
                    break;
                case EDsTransactionMethods.eDsTransMethod_Unsubscribe:
                    if (!ParseUnsubscribeTransactionReply())
                        return false;
                    break;
		        ////////////////////////////////////////////////////////////////////////
                // No response expected for other operations, and nothing here to parse
		        ////////////////////////////////////////////////////////////////////////
                default:
                    // With nothing awaited only the type byte is consumed.
                    return true;
            }
            return true;
        }

        /// <summary>
        /// One 4-byte status code is read for each variable in the batch at the head of
        /// pendingMessages; the codes are read only to keep the stream aligned. The batch is then
        /// removed, and the request completes only once no batches remain, so a subscribe that
        /// queued an unsubscribe and then a subscribe batch completes on the second reply. Batches
        /// queued by Connect have no current request.
        /// </summary>
        private bool ParseUnsubscribeTransactionReply()
        {
            foreach (VarRefCounter v in pendingMessages.Peek().VarRefs)
            {
                DataBuffer buff = new DataBuffer(sizeof(int));
                if (!Receive(buff.Buffer))
                {
                    return false;
                }
                CDsTransCode transCode = new CDsTransCode(buff.DecodeInt(ByteOrder.LittleEndian));
            }
            pendingMessages.Dequeue();
            if (pendingMessages.Count == 0 && currentRequest != null)
            {
                currentRequest.Complete();
                currentRequest = null;
            }
            waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
            return true;
        }

        /// <summary>
        /// Status codes arrive in the order the variables were sent, so they pair one-to-one with
        /// the head batch. A failed code sets FailedSubscribe and marks the variable unreliable; a
        /// good one clears FailedSubscribe. Completion follows the same rule as the unsubscribe
        /// reply.
        /// </summary>
        private bool ParseSubscribeTransactionReply()
        {
            foreach (VarRefCounter v in pendingMessages.Peek().VarRefs)
            {
                DataBuffer buff = new DataBuffer(sizeof(int));
                if (!Receive(buff.Buffer))
                {
                    return false;
                }
                CDsTransCode transCode = new CDsTransCode(buff.DecodeInt(ByteOrder.LittleEndian));
                if (transCode.Failed)
                {
                    v.FailedSubscribe = true;
                    v.TheVariable.IsUnreliable = true;
                }
                else
                {
                    v.FailedSubscribe = false;
                }
            }
            pendingMessages.Dequeue();
            if (pendingMessages.Count == 0 && currentRequest != null)
            {
                currentRequest.Complete();
                currentRequest = null;
            }
            waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
            return true;
        }

        /// <summary>
        /// A write reply is a single status code. On failure the error code picks the request
        /// error, the variable is marked unreliable, since its value was already set locally, and a
        /// read is queued to fetch the server's value. On success the request completes only when
        /// the reported quality is exactly Known and Good.
        /// </summary>
        private bool ParseWriteTransactionReply()
        {
            DataBuffer buff = new DataBuffer(sizeof(int));
            if (!Receive(buff.Buffer))
            {
                return false;
            }
            CDsTransCode transCode = new CDsTransCode(buff.DecodeInt(ByteOrder.LittleEndian));
            if (transCode.Failed)
            {
                switch (transCode.Failed_Code1)
                {
                    case EDsTransactionStatusCodes.eDsTransCode_InvalidName:
                    case EDsTransactionStatusCodes.eDsTransCode_InvalidId:
                        currentRequest.Fail(RequestError.InvalidParameter);
                        break;
                    case EDsTransactionStatusCodes.eDsTransCode_AccessDenied:
                        string reference = ((WriteRequest)currentRequest).VariableToWrite.Address;
                        currentRequest.Fail(RequestError.UnsupportedOperation, String.Format("Write access to {0} denied", reference));
                        break;
                    default:
                        currentRequest.Fail(RequestError.RemoteError);
                        break;
                }
                // If the write transaction fails we can't really do anything about this,
                // so mark it up for poll
                RemoteVariable variable = ((WriteRequest)currentRequest).VariableToWrite;
                variable.IsUnreliable = true;
                // Queued at Normal priority, so it is served in turn with other requests.
                EnqueueRequest(new ReadRequest(variable), RequestPriority.Normal);
                waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
                return true;
            }
            else
            {
                // Check read quality is Good
                bool qualityGood = transCode.OK_DataQuality == (EDsQuality.eDsQuality_Known | EDsQuality.eDsQuality_Good);

                ((WriteRequest)currentRequest).VariableToWrite.IsUnreliable = !qualityGood;
                if (qualityGood)
                {
                    currentRequest.Complete();
                }
                else
                {
                    currentRequest.Fail(RequestError.RemoteError, "Quality of write variable is bad or unknown.");
                }
            }
            currentRequest = null;
            waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
            return true;
        }

        /// <summary>
        /// A failed read reply is only the status code. A successful one adds four time bytes, a
        /// little-endian data length and the data, which is applied only when the quality is
        /// exactly Known and Good. Either way the request is finished and waitingForReply cleared.
        /// </summary>
        private bool ParseReadTransactionReply()
        {
            DataBuffer buff = new DataBuffer(sizeof(int));
            if (!Receive(buff.Buffer))
            {
                return false;
            }
            CDsTransCode transCode = new CDsTransCode(buff.DecodeInt(ByteOrder.LittleEndian));
            RemoteVariable readVar;
            if (transCode.Failed)
            {
                switch (transCode.Failed_Code1)
                {
                    case EDsTransactionStatusCodes.eDsTransCode_InvalidName:
                    case EDsTransactionStatusCodes.eDsTransCode_InvalidId:
                        currentRequest.Fail(RequestError.InvalidParameter);
                        break;
                    case EDsTransactionStatusCodes.eDsTransCode_AccessDenied:
                        string reference = ((ReadRequest)currentRequest).VariableToRead.Address;
                        currentRequest.Fail(RequestError.UnsupportedOperation, String.Format("Read access to {0} denied", reference));
                        break;
                    default:
                        currentRequest.Fail(RequestError.RemoteError);
                        break;
                }
                ((ReadRequest)currentRequest).VariableToRead.IsUnreliable = true;
                currentRequest = null;
                waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
                return true;
            }
            // The variable returns the time - this is not used here.
            buff = new DataBuffer(sizeof(int) + sizeof(ushort));
            if (!Receive(buff.Buffer))
            {
                return false;
            }
            buff.Advance(4);
            ushort dataLength = buff.DecodeUshort(ByteOrder.LittleEndian);

            // The data is read in full whatever the quality, so the stream stays aligned.
            buff = new DataBuffer(dataLength);
            if (!Receive(buff.Buffer))
            {
                return false;
            }
            readVar = ((ReadRequest)currentRequest).VariableToRead;
            if (transCode.OK_DataQuality == (EDsQuality.eDsQuality_Known | EDsQuality.eDsQuality_Good))
            {
                UpdateVariable(readVar, buff);
                currentRequest.Complete();
            }
            else
            {
                readVar.IsUnreliable = true;
                currentRequest.Fail(RequestError.RemoteError, String.Format("Server reports bad data quality for variable: {0}", readVar.Name));
            }
            currentRequest = null;
            waitingForReply = EDsTransactionMethods.eDsTransMethod_None;
            return true;
        }

        /// <summary>
        /// Decodes the little-endian bytes by the variable's type: INT as a signed 16-bit value,
        /// UINT as unsigned 16-bit, DINT as signed 32-bit, UDINT as unsigned 32-bit held in a long,
        /// BOOL as a nonzero first byte, STRING as the whole buffer in UTF-16LE. Bytes 01 00 00 00
        /// give 1 for DINT. A buffer too short for the type throws, and the variable is then marked
        /// unreliable.
        /// </summary>
        private bool UpdateVariable(RemoteVariable v, DataBuffer buff)
        {
            if (v.IsLocked)
            {   // don't let polled values update a locked variable
                return true;
            }
            try
            {
                switch (v.DataType)
                {
                    case DataType.REAL:
                        v.SetFloatValue(buff.DecodeFloat(ByteOrder.LittleEndian), false);
                        break;
                    case DataType.INT:
                        v.SetIntValue(buff.DecodeShort(ByteOrder.LittleEndian), false);
                        break;
                    case DataType.DINT:
                        v.SetIntValue(buff.DecodeInt(ByteOrder.LittleEndian), false);
                        break;
                    case DataType.BOOL:
                        // Only the first byte is tested, so the four 0xff bytes written for true
                        // read back as true.
                        v.SetBoolValue(buff.GetByte() != 0, false);
                        break;
                    case DataType.STRING:
                        v.SetStringValue(Encoding.Unicode.GetString(buff.Buffer), false);
                        break;
                    case DataType.UINT:
                        v.SetIntValue(buff.DecodeUshort(ByteOrder.LittleEndian), false);
                        break;
                    case DataType.UDINT:
                        v.SetLongValue(buff.DecodeUint(ByteOrder.LittleEndian), false);
                        break;
                    // Integer follows the variable's sign format: unsigned reads a 32-bit uint
                    // into a long, otherwise a signed 32-bit int.
                    case DataType.Integer:
                        if (v.SignFormat == SignFormat.Unsigned)
                        {
                            v.SetLongValue(buff.DecodeUint(ByteOrder.LittleEndian), false);
                        }
                        else
                        {
                            v.SetIntValue(buff.DecodeInt(ByteOrder.LittleEndian), false);
                        }
                        break;
                    default:
                        v.IsUnreliable = true;
                        return false;
                }
            }
            catch (Exception ex)
            {
                Trace.Debug("Exception: " + ex.Message);
                v.IsUnreliable = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A heartbeat has no body; the Receive of its type byte has already refreshed lastReceive.
        /// </summary>
        private bool ReadHeartbeat()
        {
            // No action required
            return true;
        }

        /// <summary>
        /// One subscribe or unsubscribe batch in pendingMessages. VarRefs is the list sent to the
        /// server and then walked again when the reply arrives, so it must keep its order while the
        /// batch is at the head of the queue.
        /// </summary>
        private class DsMessageInfo
        {
            public EDsTransactionMethods Method;
            public List<VarRefCounter> VarRefs;
            public DsMessageInfo(EDsTransactionMethods method)
            {
                Method = method;
                VarRefs = new List<VarRefCounter>();
            }
            public DsMessageInfo(EDsTransactionMethods method, List<VarRefCounter> list)
            {
                Method = method;
                VarRefs = list;
            }
        }

        #region Notifications
        /* Notification field setting, parameter validation and state management */
        class DsErrorNotification : IStatefulNotification
        {

            /// <summary>
            /// The last error state set; NONE means no notification is needed.
            /// </summary>
            private DsErrorState mState;
            private bool mIsAcknowledged;
            private bool mIsRegistered;
            private DateTime mTimestamp;

            /// <summary>
            /// Public so Dispose can clear it, after which Message returns null.
            /// </summary>
            public DataSharingDevice mDevice;

            public DsErrorNotification(DataSharingDevice device)
            {
                this.mDevice = device;
            }

            /// <summary>
            /// Registration is tried on every call until RegisterNotification reports success.
            /// Setting the same state again returns early, so an acknowledged error stays
            /// acknowledged; a new state clears the acknowledgement and stamps the time.
            /// </summary>
            public void SetState(DsErrorState state)
            {
                if (!mIsRegistered)
                {
                    mIsRegistered = Global.Project.RegisterNotification(this);
                }
                if (mState == state)
                {
                    return;
                }
                mState = state;
                mIsAcknowledged = false;
                mTimestamp = DateTime.Now;
            }

            public bool IsNotificationRequired
            {
                get
                {
                    // An error stays reported until Acknowledge is called or the state changes
                    // back to NONE.
                    return (mState != DsErrorState.NONE) && !mIsAcknowledged;
                }
            }

            public DateTime Timestamp
            {
                get
                {
                    return mTimestamp;
                }
            }

            public string Message
            {
                get
                {
                    if (mDevice != null)
                    {
                        // The text is built by the device each time it is read, so it reflects the
                        // current state, address and target.
                        return mDevice.BuildErrorMessage(this.mState);
                    }
                    return null;
                }
            }

            public void Acknowledge()
            {
                mIsAcknowledged = true;
            }
        }

        /// <summary>
        /// Private states for connection and handshake errors, set by Connect and
        /// ReadInitializeAck.
        /// </summary>
        private enum DsErrorState { NONE, MAXCONNECTIONS, AIRPLUS_DISABLED,
            AIRPLUS_CONNECTED, AIR_CONNECTED, DIFFERENT_VERSION, DNS_FAILURE,
            CONNECTION_FAILURE };

        /// <summary>
        /// Builds the error message.
        /// </summary>
        private String BuildErrorMessage(DsErrorState state)
        {
            // Each state picks a localized Android string resource formatted with the device name;
            // a connection failure also gets the address and a DNS failure the target host. The
            // address may still be null when the connection failure is reported, in which case
            // String.Format puts an empty string in its place.
            Context context = Global.Context;
            switch (state)
            {
                case DsErrorState.AIR_CONNECTED:
                    return String.Format(context.GetString(Resource.String.Notification_DD_AIR_CONNECTED), this.Name);
                case DsErrorState.AIRPLUS_CONNECTED:
                    return String.Format(context.GetString(Resource.String.Notification_DD_AIRPLUS_CONNECTED), this.Name);
                case DsErrorState.AIRPLUS_DISABLED:
                    return String.Format(context.GetString(Resource.String.Notification_DD_AIRPLUS_DISABLED), this.Name);
                case DsErrorState.CONNECTION_FAILURE:
                    return String.Format(
                        context.GetString(Resource.String.Notification_DD_CONNECTION_FAILURE), this.Name, this.address);
                case DsErrorState.DIFFERENT_VERSION:
                    return String.Format(context.GetString(Resource.String.Notification_DD_DIFFERENT_VERSION), this.Name);
                case DsErrorState.DNS_FAILURE:
                    return String.Format(
                        context.GetString(Resource.String.Notification_DD_DNS_FAILURE), this.Name, this.target);
                case DsErrorState.MAXCONNECTIONS:
                    return String.Format(context.GetString(Resource.String.Notification_DD_MAXCONNECTIONS), this.Name);
                case DsErrorState.NONE:
                    return String.Empty;
                default:
                    Trace.Debug("Invalid DsErrorState passed to DataSharingDevice.BuildErrorMessage: " + state);
                    return state.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Type byte, a 4-byte version field and a 4-byte heart rate.
        /// </summary>
        const int InitializeLen = 9;
        /// <summary>
        /// The acknowledge is read as one fixed-size block even though only its first 13 bytes are
        /// parsed.
        /// </summary>
        const int InitializeAckLen = 33;
        /// <summary>
        /// Used both as the connect wait and as the minimum gap between connect attempts.
        /// </summary>
        const int ConnectTimeout = 2000;
        /// <summary>
        /// Bounds each wait for a receive chunk and each send.
        /// </summary>
        const int RxTimeout = 2000;
        const int TxTimeout = 2000;
        private const int BufferSize = 4096 + 128;

        /// <summary>
        /// Host name or literal IP address as set through the "IPAddress" member.
        /// </summary>
        private string target;
        /// <summary>
        /// Null until the first lookup; once set it is reused for every reconnect until a failed
        /// attempt on a host-name target triggers a new lookup.
        /// </summary>
        private IPAddress address;
        /// <summary>
        /// Null whenever there is no live session; Connected and CheckConnection both test it.
        /// </summary>
        private Socket tcp;
        /// <summary>
        /// Default port, replaced through the "Port" member.
        /// </summary>
        private int port = 6000;
        /// <summary>
        /// True when target was a host name, so a failed connect may be worth a new lookup.
        /// </summary>
        private bool dnsLookupNeeded;
        /// <summary>
        /// MinValue makes the elapsed-time checks pass on first use, so the first heartbeat and the
        /// first connect are not delayed.
        /// </summary>
        private DateTime lastSend = DateTime.MinValue;
        private DateTime lastReceive = DateTime.MinValue;
        private DateTime lastConnect = DateTime.MinValue;
        /// <summary>
        /// Sent in the first initialize request and replaced by the server's value after each
        /// handshake; zero or less turns heartbeat handling off.
        /// </summary>
        private int heartRate = 1000;

        /// <summary>
        /// Keeps each group's variables and their master indices, and provides the current interest
        /// list that Connect re-subscribes.
        /// </summary>
        private SubscribeListController subscriptions = new SubscribeListController();

        /// <summary>
        /// The method whose transaction reply is expected; while it is not None,
        /// ServiceRequestQueue sends nothing new.
        /// </summary>
        private EDsTransactionMethods waitingForReply;

        /// <summary>
        /// The request being served; handlers clear it when they finish so ResetConnection does not
        /// fail it again.
        /// </summary>
        private Request currentRequest;
        /// <summary>
        /// Batches are sent from the head and removed only when their reply is parsed.
        /// </summary>
        private Queue<DsMessageInfo> pendingMessages = new Queue<DsMessageInfo>();

        /// <summary>
        /// Every alarm group ever subscribed; Connect re-subscribes all of them and ResetConnection
        /// resets each.
        /// </summary>
        private List<DsRemoteAlarmGroup> alarmGroups = new List<DsRemoteAlarmGroup>();

        private DsErrorNotification mNotification;

        /// <summary>
        /// Holds a partly received object message between fragments; null when no object is in
        /// progress.
        /// </summary>
        private DataBuffer currentObjectBuffer;

        /// <summary>
        /// The notification is created up front but only registers itself on its first SetState.
        /// </summary>
        public DataSharingDevice(CoreStruct coreStruct)
            : base(coreStruct)
        {
            mNotification = new DsErrorNotification(this);
        }

        /// <summary>
        /// The reset runs first, closing the socket and failing any outstanding requests. Unlinking
        /// the notification afterwards makes its Message return null instead of reading this
        /// device.
        /// </summary>
        public override void Dispose()
        {
            ResetConnection();
            if (mNotification != null)
            {
                mNotification.mDevice = null;
                mNotification = null;
            }
            base.Dispose();
        }
    }
}
