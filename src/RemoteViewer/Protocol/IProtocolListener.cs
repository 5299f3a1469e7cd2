namespace RemoteViewer.Protocol
{
	/// <summary>
	/// Members take implicit values from 0 in declaration order, so inserting or reordering shifts
	/// every later value, and an unset ProtocolError equals Timeout.
	/// </summary>
	public enum ProtocolError
	{
		Timeout,
		InternalError,
		RemoteError,
		MaximumConnectionsExceeded,
		AirPlusConnected,
		ConnectionError,
		ProtocolError,
		InvalidProtocolVersionNumber,
		NewVersionAvailable,
		IncorrectCredentials,
		InsufficientRights,
		StreamReadTimeOut,
		DisabledByUser,
		NoInternetConnection
	}

	public enum ColorMode
	{
		/// <summary>
		/// Values are explicit and start at 1, so default(ColorMode), which is 0, matches no named
		/// mode.
		/// </summary>
		GrayScale8Bit = 1,
		RGB565 = 2,
		RGB888 = 3,
		JPEG = 4
	}	
	
	public interface IProtocolListener
	{
		/// <summary>
		/// Gets called when the connection has been established.
		/// </summary>
		void OnConnect();
		/// <summary>
		/// Gets called when a new frame has been sent by the HMI.
		/// </summary>
		/// <param name="frameData">The new frame data.</param>
		void OnFrame(byte[] frameData);
		/// <summary>
		/// Gets called when an error occurs within the protocol. The data connection will always be closed after this call.
		/// </summary>
		/// <param name="error">The protocol error that occurred.</param>
		/// <param name="willThreadTerminate">Determines, if the internal thread will terminate after
		/// this error, irrelevant of further calls.</param>
		void OnError(ProtocolError error, bool willThreadTerminate);
		/// <summary>
		/// Gets called when a credentials request is received on the server side. The user must be prompted to provide
		/// the credentials. Afterwards, the client must call SendCredentials of the protocol instance to inform
		/// the server about the credentials.
		/// </summary>
		void OnLoginRequired();
	}
}
