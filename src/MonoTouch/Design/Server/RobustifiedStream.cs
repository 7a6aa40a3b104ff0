/*
 * A connection's stream. Reads loop until every byte asked for has come or the stream has ended.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace MonoTouch.Design.Server {
	public class RobustifiedStream {
		readonly Stream stream;

		public RobustifiedStream (Stream stream)
		{
			this.stream = stream;
			// A unix-socket client has no name of its own, so the socket path stands for it.
			var socket = (stream as NetworkStream)?.Socket;
			var far = socket?.RemoteEndPoint?.ToString ();
			EndPointDescription = string.IsNullOrEmpty (far) ? socket?.LocalEndPoint?.ToString () : far;
		}

		public string EndPointDescription { get; private set; }

		/// <summary>
		/// Returns fewer bytes than count only when the stream has ended.
		/// </summary>
		public async Task<int> ReadAsync (byte[] buffer, int offset, int count)
		{
			int total = 0, read;
			while (total < count && (read = await stream.ReadAsync (buffer, offset + total, count - total)) > 0)
				total += read;
			return total;
		}

		public async Task WriteAsync (byte[] buffer, int offset, int count)
		{
			await stream.WriteAsync (buffer, offset, count);
			await stream.FlushAsync ();
		}

		public void Close ()
		{
			stream.Close ();
		}
	}
}
