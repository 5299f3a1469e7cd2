using System;
using System.IO;

using HMI.Utils;
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
    /// <summary>
    /// Sends a 2-byte ID and expects a 2-byte ID followed by exactly NumBytesPerFrame raw pixel
    /// bytes. FrameData must hold at least that many.
    /// </summary>
    public class RefreshRequest : Request
    {
        protected static ushort REFRESH_REQUEST_ID = 4;
        protected static ushort REFRESH_RESPONSE_ID = 260;
        protected static int REFRESH_REQUEST_LENGTH = 2;
        protected static int REFRESH_RESPONSE_HEADER_LENGTH = 2;

        public int ScreenWidth;
        public int ScreenHeight;
        public ColorMode ColorMode;
        public byte[] FrameData;

        protected int NumBytesPerFrame;

        protected int NumBytesPerPixel;
        protected int NumBytesPerScanline;


        // Instance variables simplify passing around values
        protected ProtocolStream Stream;
        protected DataBuffer Buffer;
        protected ByteOrder ByteOrder;

        // The request and reply ids; UpdateRequest asks for the same frame under its own ids.
        protected virtual ushort RequestId { get { return REFRESH_REQUEST_ID; } }
        protected virtual ushort ResponseId { get { return REFRESH_RESPONSE_ID; } }

        public RefreshRequest()
        {
            ByteOrder = ByteOrder.LittleEndian;  // Hard-code for now
            ColorMode = ColorMode.GrayScale8Bit; // This changes for color support
        }

        public override void Execute(ProtocolStream stream)
        {
            this.Stream = stream;
            
            NumBytesPerPixel = ColorModeUtil.BytesPerPixel(ColorMode);
            NumBytesPerScanline = ScreenWidth * NumBytesPerPixel;
            // For example, 800 wide at 2 bytes per pixel gives 1600 per scanline, and 600 lines
            // give 960000 bytes.
            NumBytesPerFrame = ScreenHeight * NumBytesPerScanline;

            Buffer = new DataBuffer(REFRESH_REQUEST_LENGTH);

            Buffer.EncodeUshort(RequestId, ByteOrder);
            Stream.WriteBytes(Buffer);

            Buffer.Reset();

            Stream.ReadBytes(Buffer, REFRESH_RESPONSE_HEADER_LENGTH);
            if (Buffer.DecodeUshort(ByteOrder) != ResponseId)
            {
                Trace.Debug("Invalid Message ID for Refresh response");
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // Now read the result into the desired byte array
            // N.B. Currently we always get an uncompressed frame offered
            DecodeUncompressedImage();
        }

        protected void DecodeUncompressedImage()
        {
            // Reads straight into FrameData with no length field, so the server's frame must match
            // the size configured here.
            Stream.ReadBytes(FrameData , NumBytesPerFrame);
        }
    }
}
