using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using MonoTouch.Design.Server;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace CyneBex.Tests
{
	// One real SocketCommandListener on a free loopback port for the whole test run.
	static class TestServer
	{
		static readonly Lazy<int> port = new Lazy<int> (Start);

		public static string RepoRoot => Path.GetDirectoryName (SourceFolder ());

		static string SourceFolder ([CallerFilePath] string file = null) => Path.GetDirectoryName (file);

		public static string XcodeAppRoot => Path.Combine (RepoRoot, "stubs", "Xcode.app");

		public static int Port => port.Value;

		static int Start ()
		{
			Environment.SetEnvironmentVariable ("XCODE_APP_ROOT", XcodeAppRoot);
			Environment.SetEnvironmentVariable ("MONOTOUCH_ASSEMBLY_ROOT", AppContext.BaseDirectory);
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			var free = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop ();
			StartListening (new SocketCommandListener (IPAddress.Loopback, free));
			return free;
		}

		// Listen is async void: started off the test framework's synchronization context, which
		// would otherwise wait for it to end.
		public static void StartListening (CommandListener listener)
		{
			var thread = new Thread (() => {
				SynchronizationContext.SetSynchronizationContext (null);
				listener.Listen ();
			});
			thread.Start ();
			thread.Join ();
		}

		// Runs an action with the server's log (standard error) captured.
		public static string CaptureLog (Action action)
		{
			var old = Console.Error;
			var log = new StringWriter ();
			Console.SetError (TextWriter.Synchronized (log));
			try {
				action ();
			} finally {
				Console.SetError (old);
			}
			return log.ToString ();
		}
	}

	// The server as a process of its own, started from the folder given on a unix socket: the
	// action gets a sender and a session id, and the process ends with it.
	static class OwnProcess
	{
		public static void Run (string dir, Action<Func<CommandRequest, CommandResponse>, string> action)
		{
			var path = Path.Combine (Path.GetTempPath (), Guid.NewGuid () + ".sock");
			var start = new ProcessStartInfo ("dotnet") { ArgumentList = { Path.Combine (dir, "CyneBex.iOS.dll") }, RedirectStandardError = true, RedirectStandardOutput = true };
			start.Environment ["UNIX_PORT"] = path;
			start.Environment ["XCODE_APP_ROOT"] = TestServer.XcodeAppRoot;
			start.Environment ["MONOTOUCH_ASSEMBLY_ROOT"] = dir;
			using (var server = Process.Start (start))
			using (var socket = new Socket (AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified)) {
				try {
					server.BeginErrorReadLine ();
					server.BeginOutputReadLine ();
					for (int i = 0; i < 300 && !File.Exists (path) && !server.HasExited; i++)
						Thread.Sleep (100);
					socket.Connect (new UnixDomainSocketEndPoint (path));
					var formatter = new BinaryMessageFormatter (new RobustifiedStream (new NetworkStream (socket)));
					Func<CommandRequest, CommandResponse> send = request => {
						formatter.WriteAsync (request).Wait ();
						return formatter.ReadAsync<CommandResponse> ().Result;
					};
					action (send, ((CreateSessionResponse) send (new CreateSessionRequest ())).Payload.Id);
				} finally {
					server.Kill ();
					server.WaitForExit ();
					File.Delete (path);
				}
			}
		}
	}

	// The IDE's side of one connection.
	sealed class Client : IDisposable
	{
		readonly TcpClient tcp;
		readonly BinaryMessageFormatter formatter;

		public Client ()
		{
			tcp = new TcpClient ();
			tcp.Connect (IPAddress.Loopback, TestServer.Port);
			formatter = new BinaryMessageFormatter (new RobustifiedStream (tcp.GetStream ()));
		}

		public NetworkStream Stream => tcp.GetStream ();

		public CommandResponse Send (CommandRequest request)
		{
			formatter.WriteAsync (request).Wait ();
			return formatter.ReadAsync<CommandResponse> ().Result;
		}

		public T Send<T> (CommandRequest request) where T : CommandResponse
		{
			var response = Send (request);
			Assert.True (response is T, (response as ExceptionErrorResponse)?.Error?.ToString ());
			return (T) response;
		}

		public string CreateSession ()
		{
			return Send<CreateSessionResponse> (new CreateSessionRequest ()).Payload.Id;
		}

		public void Dispose ()
		{
			tcp.Dispose ();
		}
	}
}
