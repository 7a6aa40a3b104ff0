/*
 * Listens on a unix-domain socket at a filesystem path and accepts its connections.
 */
using System;
using System.Net.Sockets;

namespace Mono.Unix {

	public class UnixListener {
		readonly Socket socket = new Socket (AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
		readonly UnixEndPoint endPoint;

		public UnixListener (string path)
		{
			endPoint = new UnixEndPoint (path);
		}

		public void Start ()
		{
			socket.Bind (endPoint);
			socket.Listen ();
		}

		public Socket AcceptSocket ()
		{
			return socket.Accept ();
		}
	}

}
