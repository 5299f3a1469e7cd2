using HMI.Utils;
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
    public class UpdateRequest : RefreshRequest
    {
        protected static ushort UPDATE_REQUEST_ID = 5;
        protected static ushort UPDATE_RESPONSE_ID = 261;

        public override void Execute(ProtocolStream stream)
        {
            this.Stream = stream;

            NumBytesPerPixel = ColorModeUtil.BytesPerPixel(ColorMode);
            NumBytesPerScanline = ScreenWidth * NumBytesPerPixel;
            NumBytesPerFrame = ScreenHeight * NumBytesPerScanline;

            Buffer = new DataBuffer(REFRESH_REQUEST_LENGTH);

            Buffer.EncodeUshort(UPDATE_REQUEST_ID, ByteOrder);
            Stream.WriteBytes(Buffer);

            Buffer.Reset();

            Stream.ReadBytes(Buffer, REFRESH_RESPONSE_HEADER_LENGTH);
            if (Buffer.DecodeUshort(ByteOrder) != UPDATE_RESPONSE_ID)
            {
                Trace.Debug("Invalid Message ID for Update response");
                throw new ProtocolException(ProtocolError.ProtocolError);
            }

            // The frame is written over FrameData in place
            DecodeUncompressedImage();
        }
    }
}
