/*
 * Reads commands from streams and writes responses to them with one static BinaryFormatter that
 * every context shares, so each use takes a lock on it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace MonoTouch.Design.Server {
	public interface IRequestContext {
		CommandRequest Request { get; }
		void SendResponse (CommandResponse response);
	}

	internal abstract class RequestContext : IRequestContext {
		static readonly BinaryFormatter serializer = new BinaryFormatter ();

		public abstract void SendResponse (CommandResponse response);

		public CommandRequest Request {
			get;
			private set;
		}

		protected void DeserializeRequest (Stream stream)
		{
			lock (serializer) {
				Request = (CommandRequest)serializer.Deserialize (stream);
			}
		}

		protected void SerializeResponse (Stream stream, CommandResponse untypedResponse)
		{
			var response = untypedResponse as CommandResponse<object[]>;

			// For object-array payloads, each ModelObject's Parent is detached so that the
			// formatter does not pull in the parent graph. The parents are restored in finally,
			// even if serialization throws.
			if (response != null) {
				var parents = new Queue<ModelObject> ();
				foreach (var node in response.Payload.OfType<ModelObject> ()) {
					parents.Enqueue (node.Parent);
					node.Parent = null;
				}

				try {
					lock (serializer) {
						serializer.Serialize (stream, response);
					}
				} finally {
					foreach (var node in response.Payload.OfType<ModelObject> ()) {
						// Restoring relies on OfType visiting the payload in the same order as
						// when the queue was filled.
						node.Parent = parents.Dequeue ();
					}
				}
			} else {
				lock (serializer) {
					serializer.Serialize (stream, untypedResponse);
				}
			}
		}
	}
}
