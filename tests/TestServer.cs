using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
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
			var free = FreePort ();
			StartListening (new SocketCommandListener (IPAddress.Loopback, free));
			return free;
		}

		public static int FreePort ()
		{
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			var free = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop ();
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

	// The server as a process of its own, started from the folder given on a unix socket (on the
	// Xcode install given, else the stand-in), connected to once it listens: the action gets a
	// client and a session id, the process ends with it, and Run returns its log (standard error).
	static class OwnProcess
	{
		public static string Run (string dir, Action<Client, string> action, string xcodeAppRoot = null)
		{
			var path = Path.Combine (Path.GetTempPath (), Guid.NewGuid () + ".sock");
			var start = new ProcessStartInfo ("dotnet") { ArgumentList = { Path.Combine (dir, "CyneBex.iOS.dll") }, RedirectStandardError = true, RedirectStandardOutput = true };
			start.Environment ["UNIX_PORT"] = path;
			start.Environment ["XCODE_APP_ROOT"] = xcodeAppRoot ?? TestServer.XcodeAppRoot;
			start.Environment ["MONOTOUCH_ASSEMBLY_ROOT"] = dir;
			var log = new StringBuilder ();
			using (var server = Process.Start (start)) {
				try {
					server.ErrorDataReceived += (sender, e) => { lock (log) log.AppendLine (e.Data); };
					server.BeginErrorReadLine ();
					server.BeginOutputReadLine ();
					Client client = null;
					for (int i = 0; client == null; i++) {
						try {
							client = new Client (new UnixDomainSocketEndPoint (path));
						} catch (SocketException) when (i < 300 && !server.HasExited) {
							Thread.Sleep (100);
						}
					}
					using (client)
						action (client, client.CreateSession ());
				} finally {
					server.Kill ();
					server.WaitForExit ();
					File.Delete (path);
				}
			}
			lock (log)
				return log.ToString ();
		}
	}

	// The IDE's side of one connection.
	sealed class Client : IDisposable
	{
		readonly NetworkStream stream;
		readonly BinaryMessageFormatter formatter;

		public Client () : this (new IPEndPoint (IPAddress.Loopback, TestServer.Port))
		{
		}

		public Client (EndPoint server)
		{
			var socket = new Socket (server.AddressFamily, SocketType.Stream, ProtocolType.Unspecified);
			socket.Connect (server);
			stream = new NetworkStream (socket, ownsSocket: true);
			formatter = new BinaryMessageFormatter (new RobustifiedStream (stream));
		}

		public NetworkStream Stream => stream;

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
			stream.Dispose ();
		}
	}
}
