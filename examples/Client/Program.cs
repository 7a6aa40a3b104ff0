/*
 * The IDE's part in one short program: connects to the render server, creates one session and
 * runs the commands given on the command line in it.
 *   Client <unix socket path | host:port> COMMAND ARGS [COMMAND ARGS]...
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Xml.Linq;

using MonoTouch.Design;
using MonoTouch.Design.Server;

static class Program
{
	static readonly string[] Commands = { "session", "resources", "assemblies", "render", "optimised", "batch", "xaml", "convert" };

	static BinaryMessageFormatter formatter;
	static DesignSession session;

	static int Main (string[] args)
	{
		if (args.Length < 2) {
			Console.Error.WriteLine ("usage: Client <unix socket path | host:port> COMMAND ARGS [COMMAND ARGS]...");
			return 1;
		}

		formatter = new BinaryMessageFormatter (new RobustifiedStream (Connect (args [0])));
		session = Send<CreateSessionResponse> (new CreateSessionRequest ()).Payload;

		for (int i = 1; i < args.Length;) {
			var command = args [i++];
			var rest = new List<string> ();
			while (i < args.Length && !Commands.Contains (args [i]))
				rest.Add (args [i++]);
			Run (command, rest);
		}
		return 0;
	}

	static NetworkStream Connect (string address)
	{
		var colon = address.LastIndexOf (':');
		if (colon > 0 && int.TryParse (address.Substring (colon + 1), out var port)) {
			var tcp = new TcpClient (address.Substring (0, colon), port);
			return tcp.GetStream ();
		}
		var socket = new Socket (AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
		socket.Connect (new UnixDomainSocketEndPoint (address));
		return new NetworkStream (socket, true);
	}

	static T Send<T> (CommandRequest request) where T : CommandResponse
	{
		if (request is SessionCommandRequest sessionRequest)
			sessionRequest.SessionId = session.Id;
		formatter.WriteAsync (request).Wait ();
		var response = formatter.ReadAsync<CommandResponse> ().Result;
		if (response is T answer)
			return answer;
		if (response is ExceptionErrorResponse error)
			Console.Error.WriteLine ("error: {0}", error.Error);
		else
			Console.Error.WriteLine ("partial reload failed: send the full document first");
		Environment.Exit (1);
		return null;
	}

	static void Run (string command, List<string> args)
	{
		switch (command) {
		case "session":
			Console.WriteLine ("session {0}: iOS {1}, Xcode {2}, {3} fonts", session.Id, session.IosVersion, session.XcodeVersion, session.FontLibrary.SystemFonts.Length);
			break;
		case "resources":
			var resources = args.Select (f => new ImageResource {
				Type = f.EndsWith (".png") ? ImageResource.ResourceType.Image : ImageResource.ResourceType.Font,
				ResourceName = Path.GetFileName (f),
				Content = File.ReadAllBytes (f),
				Size = f.EndsWith (".png") ? PngSize (File.ReadAllBytes (f)) : SizeF.Empty,
			}).ToArray ();
			foreach (var font in Send<PostResourcesResponse> (new PostResourcesRequest { Resources = resources }).Payload)
				Console.WriteLine ("font {0}: {1}", font.FontFamily, string.Join (", ", font.AvailableStyles));
			break;
		case "assemblies":
			var assemblies = args.Select (f => new AssemblyResource { Name = Path.GetFileNameWithoutExtension (f), Content = File.ReadAllBytes (f) }).ToArray ();
			foreach (var info in Send<PostAssembliesResponse> (new PostAssembliesRequest { Assemblies = assemblies }).Payload.Values)
				Console.WriteLine ("class {0}: {1} ({2} properties)", info.ObjCTypeName, info.Type, info.CustomProperties?.Length ?? 0);
			break;
		case "render":
		case "optimised":
		case "batch":
			var document = XElement.Load (args [0]);
			var render = new XElement ("render", new XAttribute ("xamarin-freeze-misplacements", "false"));
			if (command == "render")
				render.Add (new XElement ("full", document));
			else if (command == "optimised")
				render.Add (new XElement ("optimised", document.Descendants ("scene").Concat (document.Element ("objects")?.Elements () ?? Enumerable.Empty<XElement> ())));
			else
				render.Add (new XElement ("batch", document), new XElement ("documentContext", document));
			foreach (var result in Send<RenderStoryboardResponse> (new RenderStoryboardRequest { Xml = render.ToString (), ViewsToHide = new string [0] }).Payload)
				Print (result);
			break;
		case "xaml":
			var context = new XamlRenderContext {
				Xaml = File.ReadAllText (args [0]),
				ContentScale = 2,
				Sizes = args.Skip (1).Select (s => s.Split ('x')).Select (s => new SizeF (float.Parse (s [0]), float.Parse (s [1]))).ToList (),
			};
			var data = Send<RenderXamlResponse> (new RenderXamlRequest { Context = context }).Payload;
			for (int n = 0; data.Images != null && n < data.Images.Count; n++)
				File.WriteAllBytes ("xaml-" + n + ".png", data.Images [n]);
			Console.WriteLine ("{0} images, error: {1}", data.Images?.Count ?? 0, data.Error);
			break;
		case "convert":
			var format = args.Count > 1 ? args [1] : null;
			Console.WriteLine (Send<ConvertDocumentResponse> (new ConvertDocumentRequest { Xml = File.ReadAllText (args [0]), Format = format }).Payload);
			break;
		default:
			Console.Error.WriteLine ("unknown command {0}", command);
			break;
		}
	}

	// A PNG's width and height, big-endian in its header.
	static SizeF PngSize (byte[] png)
	{
		return new SizeF (System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian (png.AsSpan (16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian (png.AsSpan (20)));
	}

	// Prints one returned model object and its children, writing each rendered PNG as <id>.png.
	static void Print (object result)
	{
		if (result is not ModelObject model)
			return;
		foreach (var visual in new[] { model }.Concat (model.WalkChildren ()).OfType<VisualObject> ()) {
			if (visual.RenderedImage != null)
				File.WriteAllBytes (visual.Id + ".png", visual.RenderedImage);
			Console.WriteLine ("{0} {1} {2} {3}", visual.Id, visual.GetType ().Name, visual.Frame, visual.Error);
		}
	}
}
