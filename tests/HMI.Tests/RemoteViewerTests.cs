/*
 * Streams frames from a ViewerServer to a GeniusProtocol client over loopback, and checks what
 * reaches the client and what reaches the server. Session starts the server on a port the system
 * picks and builds the client on that port. It registers a Listener and only then starts
 * communication; on dispose it stops the client before the server. The Listener turns the client's
 * callbacks, which come on the client's own threads, into blocking queues that tests drain with a
 * time limit. The server's log lines, written to a StringWriter, show that touches and refreshes
 * arrived.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RemoteDevice;
using RemoteViewer.Protocol;
using Xunit;

namespace HMI.Tests
{
    public class RemoteViewerTests
    {
        /// <summary>
        /// Milliseconds that any single wait for a frame, an error or a log line may take before
        /// the test fails.
        /// </summary>
        const int Wait = 5000;

        class Listener : IProtocolListener
        {
            /// <summary>
            /// Must be set before communication starts, since OnLoginRequired answers through it.
            /// </summary>
            public GeniusProtocol Protocol;
            public string User, Password;
            public readonly BlockingCollection<byte[]> Frames = new BlockingCollection<byte[]>();
            public readonly BlockingCollection<ProtocolError> Errors = new BlockingCollection<ProtocolError>();
            public readonly ManualResetEventSlim LoginAsked = new ManualResetEventSlim();
            public Thread FrameThread;   // the thread that handed on the last frame
            public void OnConnect() { }
            /// <summary>
            /// Queues a clone, so the stored frame stays independent of the array the client passed
            /// in.
            /// </summary>
            public void OnFrame(byte[] frameData) { FrameThread = Thread.CurrentThread; Frames.Add((byte[])frameData.Clone()); }
            public void OnError(ProtocolError error, bool willThreadTerminate) => Errors.Add(error);
            /// <summary>
            /// Answers with the given password, which a test can set apart from the server's
            /// password to try a wrong one.
            /// </summary>
            public void OnLoginRequired() { LoginAsked.Set(); Protocol.SetCredentials(User, Password); }

            public byte[] NextFrame()
            {
                // TryTake returns false when nothing arrives within Wait, so a stalled stream
                // becomes a failed assertion instead of a hang.
                Assert.True(Frames.TryTake(out byte[] frame, Wait), "no frame");
                return frame;
            }

            public ProtocolError NextError(int timeoutMS = Wait)
            {
                Assert.True(Errors.TryTake(out ProtocolError error, timeoutMS), "no error");
                return error;
            }
        }

        // A viewer server on an ephemeral port and a client connected to it; disposing stops both.
        class Session : IDisposable
        {
            public readonly StringWriter Log = new StringWriter();
            public readonly ViewerServer Server;
            public readonly GeniusProtocol Protocol;
            public readonly Listener Listener;

            public Session(int colorMode = 1, string user = null, string password = null, string givenPassword = null)
            {
                // Port 0 lets the system choose a free port, which is read back from Server.Port
                // once the server has started; frames are 64 by 48 pixels.
                Server = new ViewerServer(0, 64, 48, colorMode, user, password, Log);
                Server.Start();
                Protocol = new GeniusProtocol("127.0.0.1", Server.Port, 3000);   // reads may wait for a busy thread pool
                Listener = new Listener { Protocol = Protocol, User = user, Password = givenPassword };
                Protocol.AddProtocolListener(Listener);
                Protocol.StartCommunication();
            }

            public void WaitForLog(string line)
            {
                // SpinUntil only stops at the timeout; the assertion after it fails with the log's
                // whole text.
                SpinWait.SpinUntil(() => Log.ToString().Contains(line), Wait);
                Assert.Contains(line, Log.ToString());
            }

            public void Dispose()
            {
                Protocol.StopCommunication();
                Server.Stop();
            }
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        [InlineData(3, 3)]
        public void ReceivesSuccessiveFramesOfTheConfiguredSize(int colorMode, int bytesPerPixel)
        {
            using (Session s = new Session(colorMode))
            {
                byte[] first = s.Listener.NextFrame(), second = s.Listener.NextFrame();
                // Each pixel takes as many bytes as the colour mode number here: mode 2 gives 64 ×
                // 48 × 2 = 6144 bytes.
                Assert.Equal(64 * 48 * bytesPerPixel, first.Length);
                Assert.Equal(first.Length, second.Length);
                // Two frames in a row differ, so the server is sending changing pictures and not
                // one repeated buffer.
                Assert.NotEqual(first, second);
                Assert.Equal((ColorMode)colorMode, s.Protocol.ColorMode);
                Assert.Empty(s.Listener.Errors);
            }
        }

        [Fact]
        public void LogsInWhenAskedAndThenReceivesFrames()
        {
            using (Session s = new Session(user: "operator", password: "secret", givenPassword: "secret"))
            {
                Assert.Equal(64 * 48, s.Listener.NextFrame().Length);
                // The server asked for a login before the first frame came.
                Assert.True(s.Listener.LoginAsked.IsSet);
                Assert.Empty(s.Listener.Errors);
            }
        }

        [Fact]
        public void WrongPasswordGivesIncorrectCredentials()
        {
            using (Session s = new Session(user: "operator", password: "secret", givenPassword: "guess"))
            {
                Assert.Equal(ProtocolError.IncorrectCredentials, s.Listener.NextError());
                // The refused login leaves the frame queue empty.
                Assert.Empty(s.Listener.Frames);
            }
        }

        [Fact]
        public void TouchDownAndUpReachTheServerAtTheirCoordinates()
        {
            using (Session s = new Session())
            {
                s.Listener.NextFrame();
                Assert.True(s.Protocol.OnTouchDown(10, 20));
                Assert.True(s.Protocol.OnTouchUp(30, 40));
                s.WaitForLog("viewer touch down 10 20");
                s.WaitForLog("viewer touch up 30 40");
            }
        }

        [Fact]
        public void ForceRefreshBringsAFrameAndTheStreamGoesOn()
        {
            using (Session s = new Session(2))
            {
                s.Listener.NextFrame();
                s.Protocol.ForceRefresh();
                s.WaitForLog("viewer refresh");
                // Drains frames that may predate the refresh, so the three counted below all come
                // after it.
                while (s.Listener.Frames.TryTake(out _)) { }
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(64 * 48 * 2, s.Listener.NextFrame().Length);
                }
                Assert.Empty(s.Listener.Errors);
            }
        }

        [Fact]
        public void ServerNotThereGivesConnectionError()
        {
            // Binding to port 0 and stopping at once yields a port on which nothing is listening.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            GeniusProtocol protocol = new GeniusProtocol("127.0.0.1", port);
            Listener listener = new Listener { Protocol = protocol };
            protocol.AddProtocolListener(listener);
            protocol.StartCommunication();
            try
            {
                // The protocol waits 3 s after a connection error before it reports it.
                Assert.Equal(ProtocolError.ConnectionError, listener.NextError(8000));
            }
            finally
            {
                protocol.StopCommunication();
            }
        }

        [Fact]
        public void ServerClosingGivesStreamReadTimeOut()
        {
            using (Session s = new Session())
            {
                s.Listener.NextFrame();
                // The thread that delivered frames on the first connection.
                Thread firstFrameThread = s.Listener.FrameThread;
                s.Server.Stop();
                Assert.Equal(ProtocolError.StreamReadTimeOut, s.Listener.NextError());

                // Back again, the client reconnects; the first connection's frame thread ends
                s.Server.Start();
                // Drops frames queued before the stop, so the next one comes from the new
                // connection.
                while (s.Listener.Frames.TryTake(out _)) { }
                s.Listener.NextFrame();
                // Join returns false if that thread is still running after Wait.
                Assert.True(firstFrameThread.Join(Wait));
            }
        }
    }
}
