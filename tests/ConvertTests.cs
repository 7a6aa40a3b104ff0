using System;
using System.IO;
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

		// The developer root is fixed when the server starts, so this starts a second server, on an
		// Xcode install that has its version.plist but no ibtool.
		[Fact]
		public void WithoutIbtoolThePayloadIsNullAndTheServerLogsWhy ()
		{
			var folder = Directory.CreateTempSubdirectory ("xcode");
			var contents = Directory.CreateDirectory (Path.Combine (folder.FullName, "Xcode.app", "Contents")).FullName;
			File.Copy (Path.Combine (TestServer.XcodeAppRoot, "Contents", "version.plist"), Path.Combine (contents, "version.plist"));
			try {
				var log = OwnProcess.Run (AppContext.BaseDirectory, (client, session) =>
					Assert.Null (client.Send<ConvertDocumentResponse> (new ConvertDocumentRequest { Xml = Document (XibType) }).Payload),
					Path.GetDirectoryName (contents));
				Assert.Contains ("Could not convert the document with ibtool '" + Path.Combine (contents, "Developer", "usr", "bin", "ibtool") + "'", log);
			} finally {
				folder.Delete (true);
			}
		}
	}
}
