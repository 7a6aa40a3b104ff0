using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using Xunit;

namespace CyneBex.Tests
{
	public class XamlTests
	{
		const string Forms = "xmlns=\"http://xamarin.com/schemas/2014/forms\" xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\"";

		// Label 20 points high, 6 points spacing, then the box 50 points high.
		static string Page (string attributes = "") => $"<ContentPage {Forms} {attributes} BackgroundColor=\"Yellow\"><StackLayout><Label Text=\"Hi\" /><BoxView Color=\"Blue\" HeightRequest=\"50\" /></StackLayout></ContentPage>";

		// The app's assembly: a page class whose constructor loads its XAML, then turns the page red,
		// and a page whose renderer is a green view, not a view controller.
		static readonly Lazy<byte []> app = new Lazy<byte []> (() => Compile ("Demo", @"
using Xamarin.Forms;
using Xamarin.Forms.Platform.iOS;
using Xamarin.Forms.Xaml;
[assembly: ExportRenderer (typeof (Demo.ViewPage), typeof (Demo.ViewPageRenderer))]
namespace Demo {
	public class RedPage : ContentPage { public RedPage () { this.LoadFromXaml (typeof (RedPage)); BackgroundColor = Color.Red; } }
	public class ArgPage : ContentPage { public ArgPage (int a) { } }
	public class ViewPage : ContentPage { }
	public class ViewPageRenderer : UIKit.UIView, IVisualElementRenderer {
		public VisualElement Element { get; private set; }
		public UIKit.UIView NativeView => this;
		public void SetElement (VisualElement element) { Element = element; BackgroundColor = UIKit.UIColor.FromRGBA (0f, 1f, 0f, 1f); }
	}
}"));

		internal static byte [] Compile (string name, string source)
		{
			var refs = ((string) AppContext.GetData ("TRUSTED_PLATFORM_ASSEMBLIES")).Split (Path.PathSeparator)
				.Where (p => Path.GetFileNameWithoutExtension (p) != name).Select (p => MetadataReference.CreateFromFile (p));
			var compilation = CSharpCompilation.Create (name, new [] { CSharpSyntaxTree.ParseText (source) }, refs, new CSharpCompilationOptions (OutputKind.DynamicallyLinkedLibrary));
			var dll = new MemoryStream ();
			var result = compilation.Emit (dll);
			Assert.True (result.Success, string.Join ("\n", result.Diagnostics));
			return dll.ToArray ();
		}

		static XamlViewer.RenderData Render (Func<CommandRequest, CommandResponse> send, string session, string xaml, string assembly = null, params SizeF [] sizes)
		{
			var context = new XamlRenderContext { Xaml = xaml, XamlAssembly = assembly, ContentScale = 2, Sizes = sizes.Length > 0 ? sizes : new [] { new SizeF (200, 300) } };
			var response = send (new RenderXamlRequest { SessionId = session, Context = context });
			Assert.True (response is RenderXamlResponse, (response as ExceptionErrorResponse)?.Error?.ToString ());
			return ((RenderXamlResponse) response).Payload;
		}

		static void PostApp (Client client, string session)
		{
			client.Send<PostAssembliesResponse> (new PostAssembliesRequest { SessionId = session, Assemblies = new [] { new AssemblyResource { Name = "Demo.dll", Content = app.Value } } });
		}

		// Size and pixels (as ARGB) of a PNG of 8-bit RGBA rows, each row with filter 0 (none).
		static (int Width, int Height, Func<int, int, int> Argb) Decode (byte [] png)
		{
			int Int (int at) => png [at] << 24 | png [at + 1] << 16 | png [at + 2] << 8 | png [at + 3];
			Assert.Equal (new byte [] { 8, 6 }, png [24..26]);
			var idat = new MemoryStream ();
			for (int at = 8; at < png.Length; at += Int (at) + 12)
				if (Encoding.ASCII.GetString (png, at + 4, 4) == "IDAT")
					idat.Write (png, at + 8, Int (at));
			idat.Position = 0;
			var raw = new MemoryStream ();
			new ZLibStream (idat, CompressionMode.Decompress).CopyTo (raw);
			var rows = raw.ToArray ();
			int width = Int (16), stride = width * 4 + 1;
			return (width, Int (20), (x, y) => {
				Assert.Equal (0, rows [y * stride]);
				var i = y * stride + 1 + x * 4;
				return rows [i + 3] << 24 | rows [i] << 16 | rows [i + 1] << 8 | rows [i + 2];
			});
		}

		[Fact]
		public void RendersAPageAtEachSizeTimesTheContentScale ()
		{
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				var data = Render (client.Send, session, Page (), null, new SizeF (200, 300), new SizeF (300, 240));

				Assert.Equal (2, data.Images.Count);
				foreach (var (png, w, h) in new [] { (data.Images [0], 200, 300), (data.Images [1], 300, 240) }) {
					var image = Decode (png);
					Assert.Equal ((w, h), (image.Width, image.Height));
					Assert.Equal (Color.Blue.ToArgb (), image.Argb (w / 2, 100));
					Assert.Equal (Color.Yellow.ToArgb (), image.Argb (w / 2, h - 4));
				}

				var box = Decode (Render (client.Send, session, $"<BoxView {Forms} Color=\"Blue\" />").Images.Single ());
				Assert.Equal (Color.Blue.ToArgb (), box.Argb (100, 290));

				PostApp (client, session);
				var page = Decode (Render (client.Send, session, Page ("x:Class=\"Demo.RedPage\""), "Demo").Images.Single ());
				Assert.Equal (Color.Blue.ToArgb (), page.Argb (100, 100));
				Assert.Equal (Color.Red.ToArgb (), page.Argb (100, 290));

				var view = Decode (Render (client.Send, session, Page ("x:Class=\"Demo.ViewPage\""), "Demo").Images.Single ());
				Assert.Equal ((200, 300), (view.Width, view.Height));
				Assert.Equal (Color.Lime.ToArgb (), view.Argb (100, 290));
			}
		}

		[Fact]
		public void LoaderErrorsSetTheirFlags ()
		{
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				PostApp (client, session);

				Assert.Equal (2, Render (client.Send, session, $"<ContentPage {Forms}>\n\n<Label></ContentPage>").InvalidXmlAtLine);
				Assert.True (Render (client.Send, session, Page ("x:Class=\"Demo.Missing\"")).BaseClassNotFound);
				Assert.Equal ("Demo.ArgPage", Render (client.Send, session, Page ("x:Class=\"Demo.ArgPage\""), "Demo").XamarinFormsNoDefaultConstructor);
				Assert.Equal ("Xamarin.Forms.Application", Render (client.Send, session, $"<Application {Forms} />").UnsupportedType);
				var other = Render (client.Send, session, $"<ContentPage {Forms}><Frobnicator /></ContentPage>");
				Assert.Null (other.Images);
				Assert.Contains ("Frobnicator", other.Error.Message);
			}
		}

		// The loader is made once per process, so this runs its own server, in a copy of the output
		// folder whose Xamarin.Forms.Xaml lacks Internals.XamlLoader.XamlFileProvider.
		[Fact]
		public void AXamarinFormsWithoutTheMembersTheLoaderNeedsIsTooOld ()
		{
			var dir = Directory.CreateTempSubdirectory ("cynebex-").FullName;
			try {
				foreach (var file in Directory.GetFiles (AppContext.BaseDirectory))
					File.Copy (file, Path.Combine (dir, Path.GetFileName (file)));
				File.WriteAllBytes (Path.Combine (dir, "Xamarin.Forms.Xaml.dll"), Compile ("Xamarin.Forms.Xaml",
					"namespace Xamarin.Forms.Xaml { static class XamlLoader { static object Create (string xaml, bool doNotThrow) => null; } }"));
				OwnProcess.Run (dir, (client, session) => Assert.True (Render (client.Send, session, Page ()).XamarinFormsTooOld));
			} finally {
				Directory.Delete (dir, true);
			}
		}
	}
}
