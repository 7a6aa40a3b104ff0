/*
 * Runs the designer's render server. A listener subclass supplies connection streams, and each
 * connection reads binary command requests in a loop. A Router dispatches each request by its type
 * to a handler, and the handler's response is written back on the same stream. Session requests
 * are routed along with the SessionController stored under their SessionId in a dictionary that
 * CreateSession fills and all connections share. Create picks the transport from the environment.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Net.Sockets;
using System.Drawing;
using CyneBex;
using Xamarin.Designer;

namespace MonoTouch.Design.Server {
	public abstract class CommandListener {
		readonly Router router;
		/// <summary>
		/// Live sessions keyed by the id CreateSession generates; session requests from every
		/// connection look their controller up here.
		/// </summary>
		Dictionary<string, SessionController> sessions = new Dictionary<string, SessionController> ();

		/// <summary>
		/// Waits for the next client connection and wraps it; Listen calls this once per
		/// connection.
		/// </summary>
		public abstract Task<RobustifiedStream> AcceptStreamAsync ();

		/// <summary>
		/// Registers one handler per request type; plain Routes take only the request, while
		/// SessionRoutes also receive the session's controller.
		/// </summary>
		public CommandListener ()
		{
			router = new Router ();
			Router.AddRoute<CreateSessionRequest> (new Route (CreateSession));
			Router.AddRoute<ConvertDocumentRequest> (new Route (ConvertXml));
			Router.AddRoute<RenderStoryboardRequest> (new SessionRoute (LoadXml));
			Router.AddRoute<PostResourcesRequest> (new SessionRoute (PostResources));
			Router.AddRoute<PostAssembliesRequest> (new SessionRoute (LoadAssembly));
			Router.AddRoute<RenderXamlRequest> (new SessionRoute (RenderXaml));
		}

		/// <summary>
		/// True when a file named xamarin-ios-designer-enable-http exists in the Documents folder
		/// or any folder above it, e.g. from /a/b/Documents it checks /a/b/Documents, /a/b, /a and
		/// /, and stops when GetDirectoryName of the root returns null.
		/// </summary>
		static bool UseHttpListener
		{
			get
			{
				var path = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments);
				while (!string.IsNullOrEmpty (path)) {
					if (File.Exists (Path.Combine (path, "xamarin-ios-designer-enable-http"))) {
						return true;
					}

					path = Path.GetDirectoryName (path);
				}
				return false;
			}
		}

		/// <summary>
		/// Transport order: UNIX_PORT gives a Unix socket path, else HTTP_PORT gives a loopback TCP
		/// port (int.Parse throws if it is not a number), else the marker file selects loopback
		/// port 8085; with none of these it logs and returns null, so the result must be checked
		/// before Listen.
		/// </summary>
		public static CommandListener Create ()
		{
			var unixPort = Environment.GetEnvironmentVariable ("UNIX_PORT");
			if (unixPort != null) {
			    return new UnixCommandListener (unixPort);
			}

			var httpPort = Environment.GetEnvironmentVariable ("HTTP_PORT");
			if (httpPort != null) {
				return new SocketCommandListener (IPAddress.Loopback, int.Parse (httpPort));
			}

			if (UseHttpListener) {
				return new SocketCommandListener (IPAddress.Loopback, 8085);
			}

			LoggingService.LogError ("You must specify either the `UNIX_PORT` or `HTTP_PORT` environment variable to launch the renderer");
			return null;
		}

		Router Router {
			get { return router; }
		}

		/// <summary>
		/// HandleRequestAsync is not awaited: it returns at its first pending await, and control
		/// comes back here to accept the next client, so connections are served concurrently. An
		/// exception from accepting is logged and the loop continues.
		/// </summary>
		public async void Listen ()
		{
			while (true) {
				try {
					var stream = await AcceptStreamAsync ();

					HandleRequestAsync (stream);
				} catch (Exception e) {
					LoggingService.LogError ("An error occurred while processing a request", e);
				}
			}
		}

		/// <summary>
		/// Serves one connection by repeating read, route, write and log, until the peer ends the
		/// stream (a null read) or a read or write fails; each of those exits sets disconnect, so
		/// the stream is then closed.
		/// </summary>
		async void HandleRequestAsync (RobustifiedStream stream)
		{
			var formatter = new BinaryMessageFormatter (stream);
			var disconnect = false;

			while (true) {
				CommandRequest request;
				var response = default (CommandResponse);

				try {
					request = await formatter.ReadAsync ();
					if (request == null) {
						disconnect = true;
						break;
					}
				} catch (Exception e) {
					// Bad request
					disconnect = true;
					LoggingService.LogError ("{0} bad request: {1}", stream.EndPointDescription, e);
					break;
				}

				var sw = new Stopwatch ();
				sw.Start ();

				try {
					// An unknown SessionId makes the dictionary indexer throw
					// KeyNotFoundException, which the catch below turns into an
					// ExceptionErrorResponse sent to the client.
					response = request is SessionCommandRequest sessionRequest ? Router.Route (sessionRequest, sessions [sessionRequest.SessionId]) : Router.Route (request);
				} catch (Exception e) {
					// Generic render error occurred.
					response = new ExceptionErrorResponse (e);
					LoggingService.LogError ("Caught exception from request {0}", request.CommandId);
					LoggingService.LogError ("Exception was: {0}", e);
				}

				// Routing and rendering time; the write time logged below is the total minus this.
				var renderTime = sw.ElapsedMilliseconds;

				// render complete
				try {
					await formatter.WriteAsync (response);
				} catch (Exception e) {
					disconnect = true;
					LoggingService.LogError ("{0} Bad response for request {1}\nError was: {2}", stream.EndPointDescription, request.CommandId, e);
					break;
				}

				sw.Stop ();
				var totalTime = sw.ElapsedMilliseconds;

				// Forces a generation-0 collection before reading the heap size, which is reported
				// in whole megabytes by integer division, e.g. 52,428,800 bytes / 1,048,576 = 50
				// MB.
				GC.Collect (0, GCCollectionMode.Forced);
				var memoryUsed = GC.GetTotalMemory(false) / (1024 * 1024);
				LoggingService.LogInfo (String.Format ("{0}: Render:{1}ms Write:{2}ms MemoryUsed:{3}MB", "PreviewHost", renderTime, totalTime - renderTime, memoryUsed));
			}

			if (disconnect) {
				LoggingService.LogInfo ("{0}: End Connection", stream.EndPointDescription);
				stream.Close ();
			}
		}

		/// <summary>
		/// Runs under the sessions lock, drawing a new GUID while the id already exists, and
		/// returns the new controller's Session as the payload.
		/// </summary>
		CreateSessionResponse CreateSession (CommandRequest request)
		{
			lock (sessions) {
				string sessionId;
				do {
					sessionId = Guid.NewGuid ().ToString ();
				} while (sessions.ContainsKey (sessionId));

				var controller = new SessionController (sessionId);
				sessions.Add (sessionId, controller);

				return new CreateSessionResponse () { Payload = controller.Session };
			}
		}
				
		/// <summary>
		/// Renders XAML at the requested content scale and reports known failures as fields of the
		/// RenderData payload, so failures inside the try still yield a RenderXamlResponse instead
		/// of an exception.
		/// </summary>
		CommandResponse RenderXaml (CommandRequest untypedRequest, SessionController controller)
		{
			controller.ImageResources.DuplicateImages = true;
			controller.ImageResources.SetCurrent();
			var request = (RenderXamlRequest)untypedRequest;
			try {
				var context = request.Context;
				// ScaleFactor is static, so it keeps the scale of the latest render request.
				Renderer.ScaleFactor = context.ContentScale;
				// Each requested size is divided by the content scale, e.g. 750x1334 at scale 2
				// becomes 375x667.
				context = context.WithSizes (context.Sizes.Select (s => new SizeF (s.Width / context.ContentScale, s.Height / context.ContentScale)));
				var images = XamlToPng.RenderXamls (context);

				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData(images);
				return renderResponse;
			} catch (XamarinFormsInvalidXamlException e) {
				var renderResponse = new RenderXamlResponse();
				// The message must hold the line number as an integer; int.Parse on other text
				// throws, and that exception escapes this method instead of reaching the later
				// catch clauses.
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData () { InvalidXmlAtLine = int.Parse (e.Message) };
				return renderResponse;
			} catch (XamarinFormsBaseClassNotFoundException) {
				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData () { BaseClassNotFound = true };
				return renderResponse;
			} catch (XamarinFormsTooOldException) {
				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData () { XamarinFormsTooOld = true };
				return renderResponse;
			} catch (UnsupportedTypeException e) {
				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData () { UnsupportedType = e.Message };
				return renderResponse;
			} catch (XamarinFormsDefaultConstructorNotFoundException e) {
				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData () { XamarinFormsNoDefaultConstructor = e.FullTypeName };
				return renderResponse;
			} catch (XamlViewer.LoadXamlException e) {
				var renderResponse = new RenderXamlResponse();
				// Only the inner exception is forwarded, so the client sees the underlying load
				// failure rather than the wrapper.
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData (new ProxiedException (e.InnerException));
				return renderResponse;
			} catch (Exception e) {
				var renderResponse = new RenderXamlResponse();
				renderResponse.Payload = new MonoTouch.Design.XamlViewer.RenderData (new ProxiedException (e));
				return renderResponse;
			}
		}

		/// <summary>
		/// Handles storyboard renders under a root element named render. A batch child loads each
		/// of its elements against one shared document context; otherwise a full child reloads the
		/// whole document and an optimised child applies partial updates to the session's existing
		/// RootContext.
		/// </summary>
		CommandResponse LoadXml (CommandRequest untypedRequest, SessionController controller)
		{
			var request = (RenderStoryboardRequest)untypedRequest;
			string[] viewsToHide = request.ViewsToHide;

			XElement doc;

			try {
				doc = XDocument.Parse (request.Xml).Root;
			} catch (XmlException xe) {
				LoggingService.LogError ("Invalid XML posted to LoadXml:", xe);
				return new ExceptionErrorResponse (new IPhoneDesignerException ("Bad request"));
			}

			if (doc.Name != "render")
				return new ExceptionErrorResponse (new NotSupportedException ("Invalid render command sent to the server"));

			var batch = doc.Element ("batch");
			if (batch != null) {
				// Batch mode requires a documentContext element with at least one child; its first
				// child is shared by every batched element.
				var documentContext = doc.Element ("documentContext").Elements ().First ();

				var start = DateTime.Now;
				var batchResults = batch.Elements ().Select (e => controller.LoadBatchedXml (documentContext, e, viewsToHide)).ToArray ();
				LoggingService.LogInfo ("Performed batched reload in {0}ms", (int) (DateTime.Now - start).TotalMilliseconds);
				return new RenderStoryboardResponse () { Payload = batchResults };
			}

			var fullXml = doc.Element ("full");
			var partialXml = doc.Element ("optimised");
			// Required outside batch mode: a missing attribute casts to null and bool.Parse
			// throws, as it does for text other than true or false.
			var freezeMisplacements = bool.Parse ((string)doc.Attribute ("xamarin-freeze-misplacements"));

			// Partial updates alone need the session's RootContext; without it the reload is
			// reported as failed.
			if (fullXml == null && controller.RootContext == null)
				return new PartialReloadFailedErrorResponse ();

			object[] results = null;

			if (fullXml != null) {
				var start = DateTime.Now;
				// The full element must hold exactly one child element; Single throws otherwise.
				results = new[] { controller.LoadFullXml (fullXml.Elements ().Single (), freezeMisplacements, viewsToHide) };
				LoggingService.LogInfo ("Reloaded full xml in {0}ms", (int) (DateTime.Now - start).TotalMilliseconds);
			}

			// When both full and optimised are present, the optimised results replace the full
			// results.
			if (partialXml != null) {
				var start = DateTime.Now;
				try {
					results = controller.LoadOptimisedXml (partialXml.Elements ().ToArray (), freezeMisplacements, viewsToHide);
				} catch (Exception e) {
					LoggingService.LogError ("An error occurred during optimised reloading", e);
					return new PartialReloadFailedErrorResponse ();
				}
				LoggingService.LogInfo ("Reloaded partial xml in {0}ms", (int) (DateTime.Now - start).TotalMilliseconds);
			}

			// results stays null when neither full nor optimised is present but a RootContext
			// exists.
			if (results != null)
				return new RenderStoryboardResponse () { Payload = results };
			else
				return new ExceptionErrorResponse (new NotSupportedException ("Invalid render command sent to the server"));
		}

		/// <summary>
		/// Stores the posted resources in the session and answers with the user fonts its font
		/// library holds afterwards.
		/// </summary>
		CommandResponse PostResources (CommandRequest untypedRequest, SessionController controller)
		{
			var request = (PostResourcesRequest)untypedRequest;

			controller.PostResources (request.Resources);

			return new PostResourcesResponse () { Payload = controller.FontLibrary.UserFonts };
		}

		CommandResponse LoadAssembly (CommandRequest untypedRequest, SessionController controller)
		{
			var request = (PostAssembliesRequest)untypedRequest;

			// Loads the posted assemblies into the session, then refreshes the static
			// Xamarin.Forms registrar before answering with the session's custom classes.
			controller.LoadAssemblies (request.Assemblies);
			XamlToPng.RefreshXamarinFormsRegistrar();

			return new PostAssembliesResponse () { Payload = controller.CustomClassManager.Classes };
		}

		/// <summary>
		/// Converts a design document without a session. Malformed XML is answered with its
		/// XmlException; the parsed root only serves format detection, while TryConvert receives
		/// the original text.
		/// </summary>
		CommandResponse ConvertXml (CommandRequest untypedRequest)
		{
			var request = (ConvertDocumentRequest)untypedRequest;
			var xml = request.Xml;

			XElement doc;

			try {
				doc = XDocument.Parse (xml).Root;
			} catch (XmlException xe) {
				LoggingService.LogError ("Invalid XML posted to ConvertXml:", xe);
				return new ExceptionErrorResponse (xe);
			}

			// An explicit Format is used only when it names a loadable, non-abstract FileFormat
			// subtype, which Activator builds with its parameterless constructor; any other value,
			// or none, falls back to detecting the format from the document root.
			var format = (request.Format != null && Type.GetType (request.Format) is var t && t != null && typeof (FileFormat).IsAssignableFrom (t) && !t.IsAbstract) ? (FileFormat)Activator.CreateInstance (t) : FileFormat.GetFormat (doc);
			// Conversion runs against the Xcode developer root, with ibtool expected at
			// usr/bin/ibtool beneath it.
			var converted = format.TryConvert (SessionController.XcodeDeveloperRoot, Path.Combine (SessionController.XcodeDeveloperRoot, "usr", "bin", "ibtool"), xml);
			return new ConvertDocumentResponse () { Payload = converted };
		}
	}

	/// <summary>
	/// Accepts clients on a Unix domain socket whose path is passed as port; listening starts in
	/// the constructor.
	/// </summary>
	public sealed class UnixCommandListener : CommandListener {
		readonly Mono.Unix.UnixListener listener;

		public UnixCommandListener (string port)
		{
			LoggingService.LogInfo ("UnixListener setup on end point: {0}", port);
			listener = new Mono.Unix.UnixListener (port);
			Listener.Start ();
		}

		Mono.Unix.UnixListener Listener {
			get { return listener; }
		}

		public override async Task<RobustifiedStream> AcceptStreamAsync ()
		{
			// AcceptSocket blocks, so it runs on the thread pool; the NetworkStream owns the
			// socket, so closing the stream also closes the connection.
			var socket = await Task.Run (() => Listener.AcceptSocket ()).ConfigureAwait (false);
			return new RobustifiedStream (new NetworkStream (socket, true));
		}
	}
}
