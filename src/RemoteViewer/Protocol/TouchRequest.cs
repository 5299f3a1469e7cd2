/*
 * Sends one touch event as a 10-byte little-endian message without reading a reply. The message is
 * the ID (6), a reserved zero, an action (1 for press, 2 for release), then X and Y.
 * GeniusProtocol queues these in pairs so that presses and releases alternate.
 */
using System;
using HMI.Utils;
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
  public class TouchRequest : Request
  {
      protected static ushort TOUCH_REQUEST_ID = 6;
      protected static int TOUCH_REQUEST_LENGTH = 10;

      public int X;
      public int Y;
      public bool IsPressed;

      public TouchRequest(int x, int y, bool isPressed)
      {
          X = x;
          Y = y;
          IsPressed = isPressed;
      }

      public override void Execute(ProtocolStream stream)
      {
          ByteOrder byteOrder = ByteOrder.LittleEndian;
          DataBuffer dataBuffer = new DataBuffer(TOUCH_REQUEST_LENGTH);

          dataBuffer.EncodeUshort(TOUCH_REQUEST_ID, byteOrder);      // Message ID
          dataBuffer.EncodeUshort(0, byteOrder);                   // Reserved
          if (IsPressed)
          {
              dataBuffer.EncodeUshort(1, byteOrder);
          }
          else
          {
              dataBuffer.EncodeUshort(2, byteOrder);
          }
          // The casts keep only the low 16 bits, so -1 is sent as 65535.
          dataBuffer.EncodeUshort((UInt16)X, byteOrder);       // X coordinate
          dataBuffer.EncodeUshort((UInt16)Y, byteOrder);       // Y coordinate

          stream.WriteBytes(dataBuffer);
      }
  }
}
