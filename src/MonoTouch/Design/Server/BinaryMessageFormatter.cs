/*
 * Frames messages on a connection: a 4-byte little-endian length, then the BinaryFormatter body.
 * The listener reads requests and writes responses; a client does the reverse.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace MonoTouch.Design.Server {
	public class BinaryMessageFormatter {
		readonly RobustifiedStream stream;
		readonly BinaryFormatter formatter = new BinaryFormatter ();

		public BinaryMessageFormatter (RobustifiedStream stream)
		{
			this.stream = stream;
		}

		public Task<CommandRequest> ReadAsync ()
		{
			return ReadAsync<CommandRequest> ();
		}

		/// <summary>
		/// Returns null when the stream ends before a message starts, and throws when it ends
		/// inside one.
		/// </summary>
		public async Task<T> ReadAsync<T> () where T : class
		{
			var header = new byte [4];
			var read = await stream.ReadAsync (header, 0, header.Length);
			if (read == 0)
				return null;

			if (read < header.Length)
				throw new EndOfStreamException ();

			var body = new byte [BinaryPrimitives.ReadInt32LittleEndian (header)];
			if (await stream.ReadAsync (body, 0, body.Length) < body.Length)
				throw new EndOfStreamException ();

			return (T) formatter.Deserialize (new MemoryStream (body));
		}

		public async Task WriteAsync (object message)
		{
			var body = new MemoryStream ();
			body.Position = 4;
			formatter.Serialize (body, message);
			BinaryPrimitives.WriteInt32LittleEndian (body.GetBuffer (), (int) body.Length - 4);
			await stream.WriteAsync (body.GetBuffer (), 0, (int) body.Length);
		}
	}
}
