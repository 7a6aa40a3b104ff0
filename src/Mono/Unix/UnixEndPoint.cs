/*
 * Endpoint for a Unix domain socket named by a filesystem path. It converts between the path
 * string and the SocketAddress layout of two family bytes, the path bytes and a terminating zero.
 * Equality and hashing depend only on the path.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace Mono.Unix {

	[Serializable]
	public class UnixEndPoint : EndPoint {
		string filename;

		public UnixEndPoint (string filename)
		{
			if (filename == null)
				throw new ArgumentNullException ("filename");

			if (filename == "")
				throw new ArgumentException ("Cannot be empty.", "filename");

			this.filename = filename;
		}

		public string Filename {
			get { return filename; }
			set { filename = value; }
		}

		public override AddressFamily AddressFamily {
			get { return AddressFamily.Unix; }
		}

		/// <summary>
		/// The object initializer overwrites the name after construction, so an address holding
		/// only the two family bytes gives an endpoint with an empty Filename, which the
		/// constructor alone would reject.
		/// </summary>
		public override EndPoint Create (SocketAddress socketAddress)
		{
			if (socketAddress.Size == 2)
				return new UnixEndPoint ("a") { filename = "" };

			// Drops the two family bytes and the trailing zero, so a 9-byte address carries a
			// 6-byte path such as "/tmp/s".
			byte[] path = new byte [socketAddress.Size - 2 - 1];

			for (int i = 0; i < path.Length; i ++) {
				path [i] = socketAddress [i + 2];
			}

			string name = Encoding.Default.GetString (path);

			return new UnixEndPoint (name);
		}

		public override SocketAddress Serialize ()
		{
			// The path is encoded with the platform default encoding, the same one Create uses to
			// decode it.
			byte [] path = Encoding.Default.GetBytes (filename);

			SocketAddress address = new SocketAddress (AddressFamily, 2 /* af */ 
				+ path.Length
				+ 1 /* null termination */);

			for (int i = 0; i < path.Length; i ++)
				address [2 + i] = path [i];

			address [2 + path.Length] = 0; // nullterminated
			return address;
		}

		public override string ToString ()
		{
			return filename;
		}

		public override int GetHashCode ()
		{
			return filename.GetHashCode ();
		}

		public override bool Equals (object o)
		{
			UnixEndPoint other = o as UnixEndPoint;

			if (other == null)
				return false;

			return other.filename == filename;
		}
	}

}
