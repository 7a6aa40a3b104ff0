using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using Xunit;

namespace CyneBex.Tests
{
	public class ConvertTests
	{
		const string StoryboardType = "com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB";
		const string XibType = "com.apple.InterfaceBuilder3.CocoaTouch.XIB";

		static string Document (string type) =>
			"<document type=\"" + type + "\" version=\"3.0\" toolsVersion=\"9531\"><objects><view id=\"v1\"/></objects></document>";

		static XElement Convert (string xml, string format = null)
		{
			using (var client = new Client ()) {
				var payload = client.Send<ConvertDocumentResponse> (new ConvertDocumentRequest { Xml = xml, Format = format }).Payload;
				Assert.NotNull (payload);
				return XDocument.Parse (payload).Root;
			}
		}

		static void AssertConverted (XElement root, string type)
		{
			Assert.Equal (type, (string) root.Attribute ("type"));
			Assert.Equal (DesignSession.ReadXcodeVersion (TestServer.XcodeAppRoot).ToString (), (string) root.Attribute ("toolsVersion"));
			Assert.Equal ("v1", (string) root.Element ("objects").Element ("view").Attribute ("id"));
		}

		[Fact]
		public void StoryboardAndXibComeBackConvertedInTheirOwnFormat ()
		{
			AssertConverted (Convert (Document (StoryboardType)), StoryboardType);
			AssertConverted (Convert (Document (XibType)), XibType);
		}

		[Fact]
		public void TheRequestedFormatIsTheOneWritten ()
		{
			AssertConverted (Convert (Document (StoryboardType), typeof (XibFormat).AssemblyQualifiedName), XibType);
		}

		[Fact]
		public void MalformedXmlIsAnsweredWithAnError ()
		{
			using (var client = new Client ())
				Assert.NotNull (client.Send<ExceptionErrorResponse> (new ConvertDocumentRequest { Xml = "<document" }).Error);
		}

		static Socket Connect (string port)
		{
			for (int i = 0; ; i++) {
				var socket = new Socket (AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
				try {
					socket.Connect (new UnixDomainSocketEndPoint (port));
					return socket;
				} catch (SocketException) when (i < 300) {
					socket.Dispose ();
					Thread.Sleep (100);
				}
			}
		}

		// The developer root is fixed when the server starts, so this starts a second server, on an
		// Xcode install that has its version.plist but no ibtool.
		[Fact]
		public void WithoutIbtoolThePayloadIsNullAndTheServerLogsWhy ()
		{
			var folder = Directory.CreateTempSubdirectory ("xcode");
			var contents = Directory.CreateDirectory (Path.Combine (folder.FullName, "Xcode.app", "Contents")).FullName;
			File.Copy (Path.Combine (TestServer.XcodeAppRoot, "Contents", "version.plist"), Path.Combine (contents, "version.plist"));
			var port = Path.Combine (folder.FullName, "server.sock");
			var start = new ProcessStartInfo ("dotnet", new [] { Path.Combine (AppContext.BaseDirectory, "CyneBex.iOS.dll") }) { RedirectStandardError = true };
			start.Environment ["UNIX_PORT"] = port;
			start.Environment ["XCODE_APP_ROOT"] = Path.GetDirectoryName (contents);
			start.Environment ["MONOTOUCH_ASSEMBLY_ROOT"] = AppContext.BaseDirectory;
			start.Environment.Remove ("HTTP_PORT");
			using (var server = Process.Start (start)) {
				var log = server.StandardError.ReadToEndAsync ();
				try {
					using (var socket = Connect (port)) {
						var formatter = new BinaryMessageFormatter (new RobustifiedStream (new NetworkStream (socket)));
						formatter.WriteAsync (new ConvertDocumentRequest { Xml = Document (XibType) }).Wait ();
						var response = Assert.IsType<ConvertDocumentResponse> (formatter.ReadAsync<CommandResponse> ().Result);
						Assert.Null (response.Payload);
					}
				} finally {
					server.Kill ();
					server.WaitForExit ();
					folder.Delete (true);
				}
				Assert.Contains ("Could not convert the document with ibtool '" + Path.Combine (contents, "Developer", "usr", "bin", "ibtool") + "'", log.Result);
			}
		}
	}
}
