namespace RemoteViewer.Protocol
{
    /// <summary>
    /// The steady-state frame request: a refresh under the UPDATE ids, filling FrameData in place.
    /// </summary>
    public class UpdateRequest : RefreshRequest
    {
        protected static ushort UPDATE_REQUEST_ID = 5;
        protected static ushort UPDATE_RESPONSE_ID = 261;

        protected override ushort RequestId { get { return UPDATE_REQUEST_ID; } }
        protected override ushort ResponseId { get { return UPDATE_RESPONSE_ID; } }
    }
}
