/*
 * Wraps a NetworkStream with timed reads and writes that report failures as ProtocolException.
 * ReadBytes keeps reading until exactly the requested count has arrived; for example, 16 bytes
 * arriving as 10 and then 6 take two passes, each waiting at most TimeoutMS. WriteBytes sends the
 * bytes up to the buffer's EndPosition.
 */
using System;
using System.IO;
using System.Net.Sockets;
using HMI.Utils;
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
  public class ProtocolStream
  {
      public NetworkStream Stream;
      public int TimeoutMS;

      public ProtocolStream(NetworkStream stream, int timeoutMS)
      {
          Stream = stream;
          TimeoutMS = timeoutMS;
      }

      /// <summary>
      /// Reads into the DataBuffer's backing array, starting at offset.
      /// </summary>
      public void ReadBytes(DataBuffer dataBuffer, int numBytesToRead, int offset = 0)
      {
          ReadBytes(dataBuffer.Buffer, numBytesToRead, offset);
      }

      public void ReadBytes(byte[] dataBuffer, int numBytesToRead, int offset = 0)
      {
          int totNumBytesRead = 0;

          while (totNumBytesRead < numBytesToRead)
          {
              // Each pass asks only for the bytes still missing and places them after those
              // already received.
              IAsyncResult readResult = Stream.BeginRead(dataBuffer, totNumBytesRead + offset, numBytesToRead - totNumBytesRead, null, null);

              if (readResult.AsyncWaitHandle.WaitOne(TimeoutMS))
              {
                  try
                  {
                      int numBytesRead = Stream.EndRead(readResult);

                      // Zero bytes means the peer closed the connection before the full count
                      // arrived.
                      if (numBytesRead == 0)
                      {
                          // hmm, what should we do? we know how many bytes we wanted, and we didn't get them...
                          throw new ProtocolException(ProtocolError.StreamReadTimeOut);
                      }

                      totNumBytesRead += numBytesRead;
                  }
                  catch (Exception e) when (!(e is ProtocolException))
                  {
                      throw new ProtocolException(ProtocolError.ProtocolError);
                  }
              }
              else
              {
                  throw new ProtocolException(ProtocolError.StreamReadTimeOut);
              }
          }
      }

      public void WriteBytes(DataBuffer dataBuffer)
      {
        IAsyncResult asyncResult = Stream.BeginWrite(dataBuffer.Buffer, 0, dataBuffer.EndPosition, null, null);
        // A write that does not finish within TimeoutMS is reported as ConnectionError, which
        // makes Run stop.
        if (asyncResult.AsyncWaitHandle.WaitOne(TimeoutMS) == true)
        {
          Stream.EndWrite(asyncResult);
        }
        else
        {
          Trace.Debug("Write error - data may not have been sent");
          throw new ProtocolException(ProtocolError.ConnectionError);
        }
      }
  }
}
