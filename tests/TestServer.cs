using System;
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
