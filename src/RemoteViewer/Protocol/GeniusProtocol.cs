/*
 * Client side of a remote screen-viewing protocol over TCP. A background thread running Run drives
 * connectionState: it connects and sends an initialize message, logs in if the server asks,
 * configures to learn screen size and color mode, then repeatedly fetches frames into frameData.
 * Touch, key and refresh requests from UI callers are queued under a lock on requests and sent by
 * that same thread between frames. A second thread, DecodeBufferData, hands each frame to
 * listeners. The two semaphores make the threads alternate: FrameComplete keeps Run from
 * overwriting frameData while listeners use it, and FrameAvailable wakes the decoder once a frame
 * has arrived.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using HMI.Utils;
using HMI.DataHandling;


namespace RemoteViewer.Protocol
{
  public class GeniusProtocol
  {
      // Supported protocol version number
      protected static ushort SUPPORTED_VERSION_NUMBER = 6;

      // Initialize
      protected static ushort INITIALIZE_REQUEST_ID = 1;
      /// <summary>
      /// Each response ID is its request ID plus 256: 1→257, 2→258, 3→259.
      /// </summary>
      protected static ushort INITIALIZE_RESPONSE_ID = 257;
      /// <summary>
      /// Request: 2-byte ID, 4-byte protocol ID, 2-byte version, 8 zero bytes. Response: ID,
      /// version, status, login option (2 bytes each), then an 8-byte key.
      /// </summary>
      protected static int INITIALIZE_REQUEST_LENGTH = 16;
      protected static int INITIALIZE_RESPONSE_LENGTH = 16;

      // Login
      protected static ushort LOGIN_REQUEST_ID = 2;
      protected static ushort LOGIN_RESPONSE_ID = 258;
      /// <summary>
      /// Login response: 2-byte ID followed by a 2-byte status.
      /// </summary>
      protected static int LOGIN_RESPONSE_LENGTH = 4;

      // Login response status codes
      protected static int LOGIN_REQUIRED = 1;
      /// <summary>
      /// These values are compared with the login response status. LOGIN_REQUIRED is instead
      /// compared with the login option field of the initialize response.
      /// </summary>
      protected static int LOGIN_RESPONSE_OK = 0;
      protected static int LOGIN_RESPONSE_INVALID = 1;
      protected static int LOGIN_RESPONSE_INSUFFICIENT_RIGHTS = 2;

      // Configure
      protected static ushort CONFIG_REQUEST_ID = 3;
      protected static ushort CONFIG_RESPONSE_ID = 259;
      /// <summary>
      /// Both request and response are four ushorts: ID, width, height and color mode.
      /// </summary>
      protected static int CONFIG_REQUEST_LENGTH = 8;
      protected static int CONFIG_RESPONSE_LENGTH = 8;

      // Connection states
      public enum ConnectionState
      {
          NOTCONNECTED,
          CONNECTING,
          /// <summary>
          /// Run waits here, polling every 100 ms, until credentials are cached.
          /// </summary>
          LOGINREQUIRED,
          LOGINFAILED,
          CONNECTED,
          DISCONNECT
      };

      protected static int NUM_PREV_FRAMES = 2;

      public string HostAddress;
      public int Port;
      public int ConnectTimeoutMS;
      public int RequestTimeoutMS;

      /// <summary>
      /// Set from the configure response; together with colorMode they size frameData.
      /// </summary>
      protected int screenWidth;
      protected int screenHeight;
      /// <summary>
      /// A touch-down is enqueued only while fewer than this many requests are pending.
      /// </summary>
      private const int EVENT_QUEUE_MAX = 2;

      protected List<IProtocolListener> listeners;
      /// <summary>
      /// Shared between UI callers and the communication thread; every Enqueue, Dequeue and Clear
      /// happens inside lock (requests).
      /// </summary>
      protected Queue<Request> requests;
      protected Thread communicationThread;
      /// <summary>
      /// A single buffer reused for every frame: update and refresh requests fill it, and listeners
      /// receive the same array.
      /// </summary>
      protected byte[] frameData;
      protected TcpClient tcpClient;
      protected ProtocolStream stream = null;
      /// <summary>
      /// Checked at the top of each Run loop pass and by DecodeBufferData; once set, both threads
      /// end.
      /// </summary>
      protected bool isStopRequested;
      /// <summary>
      /// Taken from the initialize response; ConfigureConnection uses it to choose the request
      /// format.
      /// </summary>
      protected ushort mServerVersion = 0;



      /// <summary>
      /// Makes touch events alternate, so a touch-up is sent only after an accepted touch-down.
      /// </summary>
      protected bool isTouchDown = false;

      protected ColorMode colorMode = ColorMode.GrayScale8Bit;

      protected Stopwatch fpsStopwatch;
      protected int framesThisInterval;

      /// <summary>
      /// Read from the initialize response; DoLogin writes the credentials only when it is zero.
      /// </summary>
      private UInt64 encryptionKey = 0;
      /// <summary>
      /// Recreated by each successful InitializeConnection: FrameAvailable starts at 0 and
      /// FrameComplete at 1, each with a maximum of 1.
      /// </summary>
      public Semaphore FrameAvailable;
      public Semaphore FrameComplete;

      public int ScreenWidth
      {
          get { return screenWidth; }
      }
      public int ScreenHeight
      {
          get { return screenHeight; }
      }
      public int PreferredWidth
      {
          get;
          set;
      }
      public int PreferredHeight
      {
          get;
          set;
      }

      public ColorMode ColorMode
      {
          get { return colorMode; }
      }
      /// <summary>
      /// Average rate since the previous read or since StartFPS. Reading also resets the count,
      /// e.g. 30 frames over 1.5 s gives 20. The setter ignores its value.
      /// </summary>
      public float FramesPerSecond
      {
          get
          {
              fpsStopwatch.Stop();

              float elapsedSeconds = ((float)fpsStopwatch.ElapsedMilliseconds / 1000);
              fpsStopwatch.Restart();

              float frameRate = framesThisInterval / elapsedSeconds;
              framesThisInterval = 0;

              return frameRate;
          }
          set
          {
              // do nothing
          }
      }

      public bool IsConnected()
      {
          return connectionState == GeniusProtocol.ConnectionState.CONNECTED;
      }

      /// <summary>
      /// Only stores the settings; no connection is made until StartCommunication.
      /// </summary>
      public GeniusProtocol(string hostAddress = null, int port = 0, int requestTimeoutMS = 1000, int connectTimeoutMS = 5000)
      {
          listeners = new List<IProtocolListener>();
          requests = new Queue<Request>();
          communicationThread = null;
          frameData = null;
          tcpClient = null;
          stream = null;
          isStopRequested = false;

          HostAddress = hostAddress;
          Port = port;
          ConnectTimeoutMS = connectTimeoutMS;
          RequestTimeoutMS = requestTimeoutMS;


          connectionState = ConnectionState.NOTCONNECTED;

          // default values until we know better
          PreferredWidth = 640;
          PreferredHeight = 480;

          fpsStopwatch = new Stopwatch();
      }

      /// <summary>
      /// Each call starts a new thread running Run.
      /// </summary>
      public void StartCommunication()
      {
          isStopRequested = false;
          communicationThread = new Thread(Run);
          communicationThread.Start();
      }

      /// <summary>
      /// Only sets the flag. Run sees it at the top of its next loop pass, so a blocking read
      /// finishes or times out first.
      /// </summary>
      public void StopCommunication()
      {
          isStopRequested = true;
      }

      /// <summary>
      /// A listener already registered is not added a second time.
      /// </summary>
      public void AddProtocolListener(IProtocolListener listener)
      {
          if (!listeners.Contains(listener))
          {
              listeners.Add(listener);
          }
      }

      public void RemoveProtocolListener(IProtocolListener listener)
      {
          listeners.Remove(listener);
      }

      protected void NotifyConnected()
      {
          fpsStopwatch.Start();

          // Listeners are called on a snapshot, so one may add or remove listeners from inside its
          // callback without disturbing this loop.
          IProtocolListener[] tmpListeners = new IProtocolListener[listeners.Count];
          listeners.CopyTo(tmpListeners);

          foreach (IProtocolListener listener in tmpListeners)
          {
              listener.OnConnect();
          }
      }

      protected void NotifyError(ProtocolError error, bool willThreadTerminate)
      {
          IProtocolListener[] tmpListeners = new IProtocolListener[listeners.Count];
          listeners.CopyTo(tmpListeners);

          foreach (IProtocolListener listener in tmpListeners)
          {
              listener.OnError(error, willThreadTerminate);
          }
      }

      protected void NotifyNewFrame(byte[] frameData)
      {
          // Frames that arrive after a stop request are dropped instead of being passed on.
          if (isStopRequested)
          {
              return;
          }

          IProtocolListener[] tmpListeners = new IProtocolListener[listeners.Count];
          listeners.CopyTo(tmpListeners);

          foreach (IProtocolListener listener in tmpListeners)
          {
              listener.OnFrame(frameData);
          }
      }

      protected void NotifyLoginRequired()
      {
          IProtocolListener[] tmpListeners = new IProtocolListener[listeners.Count];
          listeners.CopyTo(tmpListeners);

          foreach (IProtocolListener listener in tmpListeners)
          {
              listener.OnLoginRequired();
          }
      }

      private void DecodeBufferData()
      {
          // Serves the connection it was started for: it ends on a stop or once a new connection
          // has made its own semaphores, which the wait's timeout lets it see.
          Semaphore frameAvailable = FrameAvailable, frameComplete = FrameComplete;
          while (!isStopRequested && frameAvailable == FrameAvailable)
          {
              // The timeout lets the loop recheck the stop flag and the semaphore identity even
              // when no frame arrives.
              if (!frameAvailable.WaitOne(RequestTimeoutMS))
              {
                  continue;
              }

              NotifyNewFrame(frameData);

              // Lets Run fetch the next frame into frameData, which is why listeners must be
              // finished with it by now.
              frameComplete.Release();
          }
      }

      /// <summary>
      /// Enqueued whatever the connection state; Run executes it only once CONNECTED, and Connect
      /// clears the queue first.
      /// </summary>
      public void ForceRefresh()
      {
          lock (requests)
          {
              RefreshRequest refreshRequest = new RefreshRequest();
              SetupUpdateOrRefreshRequest(refreshRequest);
              requests.Enqueue(refreshRequest);
          }
      }

      /// <summary>
      /// Returns true only when the touch-down was queued. With two requests already pending it is
      /// refused, isTouchDown stays false, and the following touch-up also returns false.
      /// </summary>
      public bool OnTouchDown(int x, int y)
      {
          if (connectionState == GeniusProtocol.ConnectionState.CONNECTED)
          {
              lock (requests)
              {
                  if (!isTouchDown)
                  {
                      // Send a Touch Down event if there isn't a Touch Down pending
                      // We don't want to let the request queue grow without bound
                      if (requests.Count < EVENT_QUEUE_MAX)
                      {
                          requests.Enqueue(new TouchRequest(x, y, true));
                          isTouchDown = true;
                          // and indicate we did
                          return true;
                      }
                  }
              }
          }
          // and indicate we didn't
          return false;
      }

      /// <summary>
      /// Not limited by EVENT_QUEUE_MAX, so a touch-up accepted after a touch-down is always
      /// queued.
      /// </summary>
      public bool OnTouchUp(int x, int y)
      {
          if (connectionState == GeniusProtocol.ConnectionState.CONNECTED)
          {
              lock (requests)
              {
                  if (isTouchDown)
                  {
                      // Send a Touch Up event only if there was a TouchDown pending.
                      requests.Enqueue(new TouchRequest(x, y, false));
                      isTouchDown = false;
                      return true;
                  }
              }
          }
          return false;
      }

      /// <summary>
      /// Key events are queued only while connected, without a size limit.
      /// </summary>
      public void KeyDown(int keyCode)
      {
          if (connectionState == GeniusProtocol.ConnectionState.CONNECTED)
          {
              lock (requests)
              {
                  requests.Enqueue(new KeyboardRequest(keyCode, true));
              }
          }
      }

      public void KeyUp(int keyCode)
      {
          if (connectionState == GeniusProtocol.ConnectionState.CONNECTED)
          {
              lock (requests)
              {
                  requests.Enqueue(new KeyboardRequest(keyCode, false));
              }
          }
      }

      protected void Connect()
      {
          lock (requests)
          {
              // Input queued for an earlier connection is dropped.
              requests.Clear();
          }

          // Open the connection to the specified host
          tcpClient = new TcpClient();

          if (tcpClient == null)
          {
              throw new ProtocolException(ProtocolError.InternalError);
          }

          tcpClient.ReceiveBufferSize = 32768;
          // Disables Nagle's algorithm, so small input messages go out without being delayed for
          // coalescing.
          tcpClient.NoDelay = true;

          try
          {
              IAsyncResult connectResult = tcpClient.BeginConnect(HostAddress, Port, null, null);
              // A timeout escapes the filter below unchanged as Timeout. Any other connect failure
              // becomes ConnectionError, which makes Run stop rather than retry.
              if (! connectResult.AsyncWaitHandle.WaitOne(ConnectTimeoutMS, false) )
              {
                  throw new ProtocolException(ProtocolError.Timeout);
              }
              tcpClient.EndConnect(connectResult);
          }
          catch (Exception e) when (!(e is ProtocolException))
          {
              throw new ProtocolException(ProtocolError.ConnectionError);
          }

          NetworkStream networkStream;
          try 
          {
              networkStream = tcpClient.GetStream();
          }
          catch (System.IO.IOException)
          {
              throw new ProtocolException(ProtocolError.ConnectionError);
          }
          

          if (networkStream == null)
          {
              throw new ProtocolException(ProtocolError.ConnectionError);
          }
          // Every later read and write on this connection waits at most RequestTimeoutMS.
          stream = new ProtocolStream(networkStream, RequestTimeoutMS);

          // Initialize the connection
          InitializeConnection();

          // With cached credentials, a successful login sets CONNECTING, and Run's CONNECTING case
          // then configures. Without them, listeners are asked to log in and Run polls.
          if (connectionState == GeniusProtocol.ConnectionState.LOGINREQUIRED)
          {
              if (credentialsAreCached)
              {
                  DoLogin();
              }
              else
              {
                  NotifyLoginRequired();
              }
          }
          else
          {
              // Without login the connection is configured right away, so frames start without
              // passing through the CONNECTING case.
              ConfigureConnection();
              connectionState = GeniusProtocol.ConnectionState.CONNECTED;
              NotifyConnected();

              // One decoder thread per connection; it exits once a later InitializeConnection
              // replaces the semaphores.
              new Thread(DecodeBufferData).Start();
          }
      }

      /// <summary>
      /// Only caches the credentials; Run's LOGINREQUIRED case sends them on its next pass.
      /// </summary>
      public void Login(string userName, string password)
      {
          SetCredentials(userName, password);
      }

      protected void DoLogin()
      {
          if (!credentialsAreCached)
          {
              return;
          }

          ByteOrder byteOrder = ByteOrder.LittleEndian;
          // 6 bytes cover the message ID and the two length fields; each UTF-16 character takes 2
          // bytes. For example, "admin"/"1234" gives 6 + 10 + 8 = 24.
          DataBuffer dataBuffer = new DataBuffer(6 + cachedUsername.Length * 2 + cachedPassword.Length * 2);

          dataBuffer.EncodeUshort(LOGIN_REQUEST_ID, byteOrder);   // Message ID
          
          UnicodeEncoding encoding = new UnicodeEncoding();

          int responseStatus;

          if (encryptionKey == 0)
          {
            // The length fields count characters, not bytes.
            dataBuffer.EncodeUshort((UInt16)cachedUsername.Length, byteOrder);
            dataBuffer.SetBytes(encoding.GetBytes(cachedUsername));

            dataBuffer.EncodeUshort((UInt16)cachedPassword.Length, byteOrder);
            dataBuffer.SetBytes(encoding.GetBytes(cachedPassword));
          }

          if (stream == null)
          {
              return;
          }
          stream.WriteBytes(dataBuffer);

          dataBuffer.Reset();
          stream.ReadBytes(dataBuffer, LOGIN_RESPONSE_LENGTH);

          if (dataBuffer.DecodeUshort(byteOrder) != LOGIN_RESPONSE_ID)
          {
              throw new ProtocolException(ProtocolError.ProtocolError);
          }

          responseStatus = dataBuffer.DecodeUshort(byteOrder);

          // OK moves on to CONNECTING. Invalid or insufficient rights clear the credentials,
          // report an error that ends the thread, and stop. Any other status leaves the state at
          // LOGINREQUIRED, so the same credentials are retried.
          if (responseStatus == LOGIN_RESPONSE_OK)
          {
              connectionState = ConnectionState.CONNECTING;
          } 
          else if (responseStatus == LOGIN_RESPONSE_INVALID)
          {
              ResetCredentials();
              connectionState = ConnectionState.LOGINFAILED;
              NotifyError(ProtocolError.IncorrectCredentials, true);
              CancelLogin();
          }
          else if (responseStatus == LOGIN_RESPONSE_INSUFFICIENT_RIGHTS)
          {
              ResetCredentials();
              connectionState = ConnectionState.LOGINFAILED;
              NotifyError(ProtocolError.InsufficientRights, true);
              CancelLogin();              
          }
      }
        
      public void ResetCredentials()
      {
          credentialsAreCached = false;
          cachedUsername = null;
          cachedPassword = null;
      }

      public void SetCredentials(string userName, string password)
      {
          credentialsAreCached = true;
          cachedUsername = userName;
          cachedPassword = password;
      }

      /// <summary>
      /// Clears pending requests and closes the socket but leaves isStopRequested unchanged, so Run
      /// reconnects unless it was also aborted.
      /// </summary>
      protected void Disconnect()
      {
          lock (requests)
          {
              requests.Clear();
          }

          if (tcpClient != null)
          {
              tcpClient.Close();
              tcpClient = null;
              stream = null;
          }

          connectionState = ConnectionState.NOTCONNECTED;
      }


      protected void InitializeConnection()
      {
          ByteOrder byteOrder = ByteOrder.LittleEndian;

          DataBuffer dataBuffer = new DataBuffer(INITIALIZE_REQUEST_LENGTH);

          dataBuffer.EncodeUshort(INITIALIZE_REQUEST_ID, byteOrder);      // Message ID
          dataBuffer.EncodeUint(0x6E4F95A7, byteOrder);                   // Protocol ID
          
          dataBuffer.EncodeUshort(SUPPORTED_VERSION_NUMBER, byteOrder);   // Version number we speak
          // Eight zero bytes pad the request out to its 16 bytes.
          dataBuffer.EncodeUlong(0, byteOrder);

          stream.WriteBytes(dataBuffer);

          dataBuffer.Reset();
          stream.ReadBytes(dataBuffer, INITIALIZE_RESPONSE_LENGTH);

          if (dataBuffer.DecodeUshort(byteOrder) != INITIALIZE_RESPONSE_ID)
          {
              throw new ProtocolException(ProtocolError.ProtocolError);
          }

          mServerVersion = dataBuffer.DecodeUshort(byteOrder);
          // A server newer than SUPPORTED_VERSION_NUMBER fails with NewVersionAvailable, which Run
          // treats as fatal. Equal or older versions are accepted.
          CheckVersionNumber(mServerVersion);

          int responseStatus = dataBuffer.DecodeUshort(byteOrder);

          // Any nonzero status ends the attempt. Only status 0 reads the login option and key.
          if (responseStatus == 1)
          {
              throw new ProtocolException(ProtocolError.DisabledByUser);
          }
          else if (responseStatus == 2)
          {
              throw new ProtocolException(ProtocolError.MaximumConnectionsExceeded);
          }
          else if (responseStatus == 4)
          {
              throw new ProtocolException(ProtocolError.AirPlusConnected);
          }
          else if (responseStatus != 0)
          {
              throw new ProtocolException(ProtocolError.RemoteError);
          }
          else
          {
              ushort loginOption = dataBuffer.DecodeUshort(byteOrder);
              this.encryptionKey = dataBuffer.DecodeUlong(byteOrder);

              if (loginOption == LOGIN_REQUIRED)
              {
                  connectionState = ConnectionState.LOGINREQUIRED;
              }
              else
              {
                  connectionState = ConnectionState.CONNECTING;
              }

              // Fresh semaphores here make any older decoder thread exit. FrameComplete starting
              // at 1 lets Run fetch the first frame without waiting.
              FrameAvailable = new Semaphore(0, 1);
              FrameComplete = new Semaphore(1, 1);
          }
      }

     
      protected void CheckVersionNumber(int version)
      {
          if (version > SUPPORTED_VERSION_NUMBER)
          {
              throw new ProtocolException(ProtocolError.NewVersionAvailable);
          }
      }

      protected void ConfigureConnection()
      {
          ByteOrder byteOrder = ByteOrder.LittleEndian;

          DataBuffer dataBuffer = null;

          // Servers older than version 4 receive only the message ID and choose the screen size
          // themselves. Newer ones receive the preferred size and an 8-bit grayscale request.
          if (mServerVersion < 4)
          {
              dataBuffer = new DataBuffer(2);

              dataBuffer.EncodeUshort(CONFIG_REQUEST_ID, byteOrder);   // Message ID
              
              stream.WriteBytes(dataBuffer);
          }
          else
          {
              dataBuffer = new DataBuffer(CONFIG_REQUEST_LENGTH);

              dataBuffer.EncodeUshort(CONFIG_REQUEST_ID, byteOrder);          // Message ID
              dataBuffer.EncodeUshort((ushort)PreferredWidth, byteOrder);     // Screen Width
              dataBuffer.EncodeUshort((ushort)PreferredHeight, byteOrder);        // Screen Height
              dataBuffer.EncodeUshort((ushort)ColorMode.GrayScale8Bit, byteOrder);        // Desired Color Mode

              stream.WriteBytes(dataBuffer);
          }

          dataBuffer = new DataBuffer(CONFIG_RESPONSE_LENGTH);
          stream.ReadBytes(dataBuffer, CONFIG_RESPONSE_LENGTH);

          if (dataBuffer.DecodeUshort(byteOrder) != CONFIG_RESPONSE_ID)
          {
              throw new ProtocolException(ProtocolError.ProtocolError);
          }

          // Save the screen width and height for later use
          screenWidth = dataBuffer.DecodeUshort(byteOrder);
          screenHeight = dataBuffer.DecodeUshort(byteOrder);

          // ok, we have something to draw, allocate for it
          colorMode = ColorModeUtil.ColorModeFromInt(dataBuffer.DecodeUshort(byteOrder));
              
          // frameData is reallocated on every configure, so the update request must be set up
          // again afterwards.
          AllocateFrameData();
      }

      protected void AllocateFrameData()
      {
          // Compute the amount of space needed for the previous frames based
          // on the screen dimensions and bytes per pixel
          int size = screenWidth * screenHeight * ColorModeUtil.BytesPerPixel(colorMode);

          // If the mode used one byte per pixel, 800×480 would give 384000 bytes.
          frameData = new byte[size];
      }
  
      protected void Run()
      {
          UpdateRequest updateRequest = new UpdateRequest();

          for (; ; )
          {
              if (isStopRequested == true)
              {
                  break;
              }

              try
              {
                  switch (connectionState)
                  {
                      case ConnectionState.NOTCONNECTED:
                          {
                              Connect();
                              
                              // This covers the no-login path, where Connect has already
                              // configured. After a login, the CONNECTING case sets the request up
                              // again.
                              SetupUpdateOrRefreshRequest( updateRequest );
                          }
                          break;

                      case ConnectionState.LOGINREQUIRED:
                          {
                              if (credentialsAreCached)
                              {
                                  DoLogin();
                              }
                              else
                              {
                                  // Waits for SetCredentials without spinning.
                                  Thread.Sleep(100);
                              }
                          }
                          break;

                      case ConnectionState.LOGINFAILED:
                          {
                              // Reached when a login failure did not already stop the thread;
                              // CancelLogin sets the stop flag.
                              CancelLogin();
                          }
                          break;


                      case ConnectionState.CONNECTING:
                          {
                              ConfigureConnection();

                              connectionState = ConnectionState.CONNECTED;
                              NotifyConnected();

                              SetupUpdateOrRefreshRequest(updateRequest);
                              
                              // Resets the frame count for the connection that has just begun.
                              StartFPS();

                              new Thread(DecodeBufferData).Start();
                          }
                          break;

                      case ConnectionState.CONNECTED:
                          {
                              // Queued input and refresh requests are sent before the next frame
                              // update.
                              if (requests.Count > 0)
                              {
                                  Request request;
                                  lock (requests)
                                  {
                                      request = requests.Dequeue();
                                  }

                                  request.Execute(stream);
                              }
                              else
                              {
                                    // Blocks until the decoder has released the previous frame, so
                                    // frameData is not overwritten while listeners read it.
                                    FrameComplete.WaitOne();

                                    updateRequest.Execute(stream);

                                    // Wakes DecodeBufferData to pass the new frame to listeners.
                                    FrameAvailable.Release();

                                    framesThisInterval++;
                              }
                          }
                          break;

                      case ConnectionState.DISCONNECT:
                          {
                          }
                          break;
                  }
              }
              catch (Exception e)
              {
                  // Always disconnects first. The listed errors and any exception that is not a
                  // ProtocolException then stop the thread through AbortConnection. Other codes
                  // such as Timeout or StreamReadTimeOut leave the flag clear, and the loop
                  // reconnects after one second.
                  Disconnect();

                  if (e is ProtocolException )
                  {
                      ProtocolException pe = (ProtocolException) e;
                      if (pe.ErrorCode == ProtocolError.RemoteError ||
                          pe.ErrorCode == ProtocolError.MaximumConnectionsExceeded ||
                          pe.ErrorCode == ProtocolError.InvalidProtocolVersionNumber ||
                          pe.ErrorCode == ProtocolError.NewVersionAvailable ||
                          pe.ErrorCode == ProtocolError.DisabledByUser ||
                          pe.ErrorCode == ProtocolError.ConnectionError )
                      {
                          AbortConnection();
                          Thread.Sleep(3000);
                      }
                  }
                  else
                  {
                      HMI.Utils.Trace.Debug( e.StackTrace );
                      AbortConnection();
                      Thread.Sleep(3000);
                  }

                  // Notify error information to protocol listeners
                  if (e is ProtocolException)
                  {
                      ProtocolException protocolException = (ProtocolException)e;
                      // isStopRequested now reflects the abort decision above, so it tells
                      // listeners whether the thread is about to end.
                      NotifyError(protocolException.ErrorCode, isStopRequested);
                  }
                  else
                  {
                      NotifyError(ProtocolError.InternalError, isStopRequested);
                  }

                  // Exit the loop and thread if this thread was asked to stop
                  if (!isStopRequested)
                  {
                      // Reconnect after a delay 
                      Thread.Sleep(1000);
                  }
              }
          }

          // Runs once the loop exits and leaves the object ready for another StartCommunication.
          Disconnect();
          connectionState = ConnectionState.NOTCONNECTED;
          communicationThread = null;
      }

      /// <summary>
      /// Copies the current size and color mode and points the request at the current frameData
      /// array. It must be called again after each ConfigureConnection.
      /// </summary>
      protected void SetupUpdateOrRefreshRequest(RefreshRequest request)
      {
        request.ScreenWidth = this.ScreenWidth;
        request.ScreenHeight = this.ScreenHeight;
        request.ColorMode = this.ColorMode;
        request.FrameData = frameData;
      }

      /// <summary>
      /// Ends the communication thread rather than only the login attempt.
      /// </summary>
      public void CancelLogin()
      {
          AbortConnection();
      }

      protected void StartFPS()
      {
          framesThisInterval = 0;
          fpsStopwatch.Start();
      }

      /// <summary>
      /// Run exits at its next loop pass, because the stop flag is set after disconnecting.
      /// </summary>
      public void AbortConnection()
      {
          Disconnect();
          isStopRequested = true;
          communicationThread = null;
      }

      private bool credentialsAreCached = false;
      private string cachedUsername = "";
      private string cachedPassword = "";

    /// <summary>
    /// Written by the communication thread and read without a lock by IsConnected and the input
    /// methods.
    /// </summary>
    public ConnectionState connectionState;
  }
}
