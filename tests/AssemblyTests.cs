/*
 * Compiles user code and posts it to a design session, or hands nested test types straight to a
 * CustomClassManager. It then checks which registered classes come back as custom classes and what
 * each one offers: catalog snippet, editable properties, enum values and any static constructor
 * failure. Two tests reach a live server through Client: one renders a compiled view and reads the
 * created instance back by reflection, and the other runs inside OwnProcess.Run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Foundation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using UIKit;
using Xunit;

namespace CyneBex.Tests
{
	public class AssemblyTests
	{
		/// <summary>
		/// GaugeView is registered and has two browsable exported properties: an NFloat and an enum
		/// whose values are 0 and 5. PlainView has no Register attribute. BrokenView's static
		/// constructor always throws. The assertions below expect only the two registered classes
		/// to be listed.
		/// </summary>
		const string UserCode = @"using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Foundation;
using UIKit;

namespace User {
	public enum Mode { A = 0, B = 5 }

	[Register (""GaugeView"")]
	public class GaugeView : UIView {
		public static GaugeView Made;
		public GaugeView (IntPtr handle) : base (handle) { Made = this; }
		[Export (""level""), Browsable (true)] public NFloat Level { get; set; }
		[Export (""mode""), Browsable (true)] public Mode Mode { get; set; }
	}

	public class PlainView : UIView {
		public PlainView (IntPtr handle) : base (handle) { }
	}

	[Register (""BrokenView"")]
	public class BrokenView : UIView {
		static BrokenView () { throw new InvalidOperationException (""no gauge today""); }
		public BrokenView (IntPtr handle) : base (handle) { }
	}
}";

		[Fact]
		public void PostedAssemblyListsItsEligibleClasses ()
		{
			// On .NET, typeof(object) lives in System.Private.CoreLib, so System.Runtime.dll from
			// the same folder is added for the forwarded types. Distinct drops an assembly that
			// two of the listed types share.
			var runtime = Path.Combine (Path.GetDirectoryName (typeof (object).Assembly.Location), "System.Runtime.dll");
			var references = new [] { typeof (object), typeof (BrowsableAttribute), typeof (UIView) }
				.Select (t => t.Assembly.Location).Append (runtime).Distinct ().Select (p => MetadataReference.CreateFromFile (p));
			var compilation = CSharpCompilation.Create ("UserViews", new [] { CSharpSyntaxTree.ParseText (UserCode) }, references,
				new CSharpCompilationOptions (OutputKind.DynamicallyLinkedLibrary));
			var image = new MemoryStream ();
			// The 6 by 3 PNG is embedded under a content resource name. The rendered view keyed
			// "image" is later expected to report exactly that intrinsic size.
			var art = new ResourceDescription ("__monotouch_content_sky.png", () => new MemoryStream (ResourceTests.Png (6, 3)), true);
			var emitted = compilation.Emit (image, manifestResources: new [] { art });
			// On failure, the compiler diagnostics are joined into the assertion message, one per
			// line.
			Assert.True (emitted.Success, string.Join ("\n", emitted.Diagnostics));

			using (var client = new Client ()) {
				var id = client.CreateSession ();
				var classes = client.Send<PostAssembliesResponse> (new PostAssembliesRequest { SessionId = id,
					Assemblies = new [] { new AssemblyResource { Name = "UserViews", Content = image.ToArray () } } }).Payload;

				// BrokenView is still listed even though its static constructor throws. Its
				// exception message is reported instead.
				Assert.Equal (new [] { "BrokenView", "GaugeView" }, classes.Keys.OrderBy (k => k));
				var gauge = classes ["GaugeView"];
				Assert.Null (gauge.StaticCtorException);
				Assert.Equal ("view", gauge.CatalogItem.Snippet.CreateFragmentElements () [0].Name.LocalName);
				var properties = gauge.CustomProperties.ToDictionary (p => p.Name);
				Assert.Equal (new [] { "level", "mode" }, properties.Keys.OrderBy (k => k));
				// An NFloat property maps to format "number" with hint "float". The nint Count on
				// Dial gets an empty hint.
				Assert.Equal (("number", "float"), (properties ["level"].Format, properties ["level"].FormatHint));
				Assert.Equal ("number", properties ["mode"].Format);
				// The list starts with a "Default Value" entry that has an empty value, followed
				// by each enum member as value and name: A is 0 and B is 5.
				Assert.Equal (new [] { ":Default Value", "0:A", "5:B" }, properties ["mode"].Values.Select (v => v.Value + ":" + v.Name));
				Assert.Equal ("no gauge today", classes ["BrokenView"].StaticCtorException.Message);
				// The user-defined runtime attribute sets the key path "level" to 0.5 on the
				// GaugeView being rendered.
				var views = ResourceTests.Render (client, id, @"<view customClass='GaugeView' id='gauge'><rect key='frame' x='0' y='150' width='50' height='50'/>
<userDefinedRuntimeAttributes><userDefinedRuntimeAttribute type='number' keyPath='level'><real key='value' value='0.5'/></userDefinedRuntimeAttribute></userDefinedRuntimeAttributes></view>");
				Assert.Equal (new SizeF (6, 3), views ["image"].IntrinsicSize);
				Assert.Null (views ["gauge"].Error);
				// The constructor stores each instance in the static Made field. Reading it from
				// the last loaded UserViews assembly reaches the instance the render created.
				var made = (UIView) AppDomain.CurrentDomain.GetAssemblies ().Last (a => a.GetName ().Name == "UserViews").GetType ("User.GaugeView").GetField ("Made").GetValue (null);
				// Level is an NFloat, so the boxed value is unboxed as NFloat before it is cast to
				// double.
				Assert.Equal (0.5, (double) (System.Runtime.InteropServices.NFloat) made.GetType ().GetProperty ("Level").GetValue (made));
			}
		}

		// In a server that has rendered nothing yet, a posted class that loads an image by name in
		// its static constructor gets the bundle's answer, not a crash.
		[Fact]
		public void AnImageLoadedBeforeAnyRenderFallsBackToTheBundle ()
		{
			var dll = XamlTests.Compile ("IconViews", @"using System; using Foundation; using UIKit;
[Register (""IconView"")] public class IconView : UIView {
	public static readonly UIImage Icon = UIImage.FromBundle (""icon"");
	public IconView (IntPtr handle) : base (handle) { }
}");
			OwnProcess.Run (AppContext.BaseDirectory, (client, session) => {
				var classes = client.Send<PostAssembliesResponse> (new PostAssembliesRequest { SessionId = session,
					Assemblies = new [] { new AssemblyResource { Name = "IconViews", Content = dll } } }).Payload;
				// This only checks that the static constructor reported no exception; the image it
				// loaded is not inspected.
				Assert.Null (classes ["IconView"].StaticCtorException);
			});
		}

		[Register ("Hidden"), DesignTimeVisible (false)]
		public class HiddenView : UIView { public HiddenView (IntPtr handle) : base (handle) { } }

		[Register]
		public class UnnamedView : UIView { public UnnamedView (IntPtr handle) : base (handle) { } }

		[Register ("NoHandle")]
		public class NoHandleView : UIView { }

		[Register ("Model")]
		public class Model : NSObject { public Model (IntPtr handle) : base (handle) { } }

		[Register ("VisibleModel"), DesignTimeVisible (true)]
		public class VisibleModel : NSObject { public VisibleModel (IntPtr handle) : base (handle) { } }

		[Register ("Thing"), DesignTimeVisible (true)]
		public class Thing { public Thing (IntPtr handle) { } }

		[Register ("FancyButton")]
		public class FancyButton : UIButton { public FancyButton (IntPtr handle) : base (handle) { } }

		[Register ("Screen"), DesignTimeVisible (true)]
		public class Screen : UIViewController { public Screen (IntPtr handle) : base (handle) { } }

		[Fact]
		public void OnlyVisibleRegisteredObjectsWithAHandleConstructorAreEligible ()
		{
			// Each type is rejected for one reason: HiddenView is DesignTimeVisible(false),
			// NoHandleView has no IntPtr constructor, Model is an NSObject not marked visible, and
			// Thing is visible but not an NSObject.
			Assert.Null (Add (typeof (HiddenView)));
			Assert.Null (Add (typeof (NoHandleView)));
			Assert.Null (Add (typeof (Model)));
			Assert.Null (Add (typeof (Thing)));
			// A Register attribute without a name gives the managed full name as the Objective-C
			// name.
			Assert.Equal (typeof (UnnamedView).FullName, Add (typeof (UnnamedView)).ObjCTypeName);
			var model = Add (typeof (VisibleModel)).CatalogItem;
			// Once marked visible, a plain NSObject subclass gets class "NSObject", a drag image,
			// and its register name split into words.
			Assert.Equal (("NSObject", true, "Visible Model"), (model.Class, model.IconDragImage, model.Name));
		}

		[Fact]
		public void TheSnippetCreatesTheClassFromItsNearestKnownBase ()
		{
			// FancyButton derives from UIButton, so its snippet is a single button element whose
			// customClass names it.
			var button = Assert.Single (Add (typeof (FancyButton)).CatalogItem.Snippet.CreateFragmentElements ());
			Assert.Equal (("button", "FancyButton"), (button.Name.LocalName, (string) button.Attribute ("customClass")));

			var scene = Assert.Single (Add (typeof (Screen)).CatalogItem.Snippet.CreateFragmentElements ());
			var controller = scene.Descendants ().Single (e => (string) e.Attribute ("customClass") == "Screen");
			// Screen, a UIViewController, yields a scene. The controller element inside it carries
			// the custom class, has the viewController member ID, and has no child elements.
			Assert.Equal ("viewController", (string) controller.Attribute ("sceneMemberID"));
			Assert.Empty (controller.Elements ());
		}

		[Register ("Dial")]
		public class Dial : UIView {
			/// <summary>
			/// A byte-backed enum is not offered, even though it is browsable and exported: only
			/// Hue and count survive.
			/// </summary>
			public enum Small : byte { A }
			public Dial (IntPtr handle) : base (handle) { }
			[Export ("small"), Browsable (true)] public Small Tiny { get; set; }
			[Export ("hidden"), Browsable (false)] public int Hidden { get; set; }
			[Browsable (true)] public int NotExported { get; set; }
			[Export ("readOnly"), Browsable (true)] public int ReadOnly => 0;
			/// <summary>
			/// Export without a name leaves the property name, Hue, as the key, and DisplayName
			/// supplies the label.
			/// </summary>
			[Export, Browsable (true), DisplayName ("Tint hue")] public UIColor Hue { get; set; }
			[Export ("count"), Browsable (true)] public nint Count { get; set; }
		}

		[Fact]
		public void OnlyBrowsableExportedWritablePropertiesOfAKnownFormatAreOffered ()
		{
			// Ordinal order puts "Hue" before "count", because uppercase letters sort before
			// lowercase ones.
			var properties = Add (typeof (Dial)).CustomProperties.OrderBy (p => p.Name, StringComparer.Ordinal);
			Assert.Equal (new [] { "Hue Tint hue color ", "count Count number " }, properties.Select (p => $"{p.Name} {p.DisplayName} {p.Format} {p.FormatHint}"));
		}

		// The session controller selects the catalogs the manager walks.
		static CustomClassInfo Add (Type type)
		{
			// The client is disposed as soon as a session exists, and each call then builds a
			// fresh CustomClassManager.
			using (var client = new Client ())
				client.CreateSession ();
			return new CustomClassManager ().Add (type);
		}
	}
}
