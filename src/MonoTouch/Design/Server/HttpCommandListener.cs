/*
 * Listens for HTTP requests on localhost at the given port and builds a context for each one,
 * reading its command from the request body. Each context then goes to HandleRequestOnMainThread,
 * and its response is serialized to memory and written back as raw bytes.
 */
using System;
using System.Net;
using System.IO;

namespace MonoTouch.Design.Server {
	public class HttpCommandListener : CommandListener {
		HttpListener listener;

		public HttpCommandListener (string port)
		{
			listener = new HttpListener ();
			listener.Prefixes.Add ("http://localhost:" + port + "/");
		}

		public override void Listen ()
		{
			listener.Start ();

			listener.BeginGetContext (HandleRequest, null);
		}

		void HandleRequest (IAsyncResult iar)
		{
			var ctx = listener.EndGetContext (iar);

			// Re-arms the listener before handling this request, so further connections can be
			// accepted meanwhile.
			listener.BeginGetContext (HandleRequest, null);

			HandleRequestOnMainThread (new HttpContext (ctx));
		}

		class HttpContext : RequestContext {
			readonly HttpListenerContext ctx;

			public HttpContext (HttpListenerContext ctx)
			{
				this.ctx = ctx;
				DeserializeRequest (new RobustifiedStream (ctx.Request.InputStream));
			}

			public override void SendResponse (CommandResponse response)
			{
				using (var ms = new MemoryStream ()) {
					SerializeResponse (ms, response);

					ctx.Response.ContentType = "application/octet-stream";
					// The length comes from the buffered copy, which is why the response is
					// serialized to memory first.
					ctx.Response.ContentLength64 = ms.Length;

					using (var robuststream = new RobustifiedStream (ctx.Response.OutputStream)) {
						robuststream.Write (ms.ToArray (), 0, (int)ms.Length);
					}
				}
			}
		}
	}
}
