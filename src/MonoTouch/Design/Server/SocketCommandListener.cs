/*
 * Accepts TCP connections on a given address and port and returns each one as a wrapped stream.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MonoTouch.Design.Server
{
	public sealed class SocketCommandListener : CommandListener
	{
		readonly TcpListener listener;

		public SocketCommandListener (IPAddress address, int port)
		{
			LoggingService.LogInfo ("SocketListener setup on end point: {0}", port);
			listener = new TcpListener (address, port);
			// The listener starts in the constructor, so connections can queue before the first
			// accept call.
			Listener.Start ();
		}

		TcpListener Listener
			=> listener;

		public override async Task<RobustifiedStream> AcceptStreamAsync ()
		{
			Socket socket;

			socket = await Listener.AcceptSocketAsync ();
			// The network stream owns the socket, so disposing that stream also closes the socket.
			return new RobustifiedStream (new NetworkStream (socket, ownsSocket: true));
		}
	}
}
