using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MonoTouch.Design.Server;
using Xunit;

namespace CyneBex.Tests
{
	public class SessionTests
	{
		[Fact]
		public void CreateSessionAnswersTheSessionInfo ()
		{
			using (var client = new Client ()) {
				var session = client.Send<CreateSessionResponse> (new CreateSessionRequest ()).Payload;

				Assert.False (string.IsNullOrEmpty (session.Id));
				Assert.Equal (new Version (12, 0), session.IosVersion);
				Assert.Equal (DesignSession.ReadXcodeVersion (TestServer.XcodeAppRoot), session.XcodeVersion);
				Assert.NotEmpty (session.FontLibrary.SystemFonts);
				Assert.Empty (session.FontLibrary.UserFonts);
				Assert.NotEmpty (session.LocaleRegistry);
				Assert.NotEmpty (session.DefaultPredefinedColors);
				Assert.NotEqual (session.Id, client.CreateSession ());
			}
		}

		[Fact]
		public void UnixSocketListenerServesASession ()
		{
			Assert.NotEqual (0, TestServer.Port);
			var path = Path.Combine (Path.GetTempPath (), Guid.NewGuid () + ".sock");
			Environment.SetEnvironmentVariable ("UNIX_PORT", path);
			try {
				var listener = CommandListener.Create ();
				TestServer.StartListening (listener);
			} finally {
				Environment.SetEnvironmentVariable ("UNIX_PORT", null);
			}
			using (var client = new Client (new UnixDomainSocketEndPoint (path)))
				Assert.False (string.IsNullOrEmpty (client.CreateSession ()));
		}

		// HTTP_PORT listens on this machine's loopback address alone, not on its other addresses
		// (127.0.0.2 stands for them: Linux routes all of 127/8 to the loopback device).
		[Fact]
		public void HttpPortListenerServesThisMachineAlone ()
		{
			var port = TestServer.FreePort ();
			Environment.SetEnvironmentVariable ("HTTP_PORT", port.ToString ());
			try {
				TestServer.StartListening (CommandListener.Create ());
			} finally {
				Environment.SetEnvironmentVariable ("HTTP_PORT", null);
			}
			using (var client = new Client (new IPEndPoint (IPAddress.Loopback, port)))
				Assert.False (string.IsNullOrEmpty (client.CreateSession ()));
			using (var tcp = new TcpClient ())
				Assert.Throws<SocketException> (() => tcp.Connect (IPAddress.Parse ("127.0.0.2"), port));
		}

		[Fact]
		public void UnknownSessionIsAnsweredWithAnError ()
		{
			using (var client = new Client ()) {
				var response = client.Send<ExceptionErrorResponse> (new PostResourcesRequest { SessionId = "no-such-session", Resources = new ImageResource [0] });
				Assert.NotNull (response.Error);
			}
		}

		[Fact]
		public void AFrameThatIsNoRequestDropsOnlyThatConnection ()
		{
			var log = TestServer.CaptureLog (() => {
				using (var client = new Client ()) {
					var garbage = new byte [] { 4, 0, 0, 0, 1, 2, 3, 4 };
					client.Stream.Write (garbage, 0, garbage.Length);
					Assert.Equal (0, client.Stream.Read (new byte [4], 0, 4));
				}
			});
			Assert.Contains ("bad request", log);
			using (var client = new Client ())
				Assert.NotNull (client.CreateSession ());
		}

		[Fact]
		public void WithoutAPortTheServerLogsItsError ()
		{
			var log = TestServer.CaptureLog (() => Assert.Null (CommandListener.Create ()));
			Assert.Contains ("UNIX_PORT", log);
		}
	}
}
