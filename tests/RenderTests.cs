using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using Xunit;

namespace CyneBex.Tests
{
	public class RenderTests
	{
		static readonly XElement Sample = XElement.Load (Path.Combine (TestServer.RepoRoot, "examples", "Sample.storyboard"));

		// One scene: a root view holding a view "box" (with the given attributes) and the given constraints.
		static XElement Storyboard (string box, string constraints) => XElement.Parse ($@"<document
type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' targetRuntime='iOS.CocoaTouch' useAutolayout='YES'><scenes><scene sceneID='s'><objects>
<viewController id='vc' sceneMemberID='viewController'><view key='view' id='root'><rect key='frame' x='0.0' y='0.0' width='320' height='568'/>
<subviews><view translatesAutoresizingMaskIntoConstraints='NO' id='box' {box}><rect key='frame' x='0.0' y='0.0' width='50' height='50'/></view></subviews><constraints>{constraints}</constraints>
</view></viewController></objects></scene></scenes></document>");

		static string Pin (string attribute, string constant, bool toRoot = true) => $"<constraint firstItem='box' firstAttribute='{attribute}' " +
			(toRoot ? $"secondItem='root' secondAttribute='{attribute}' " : "") + $"constant='{constant}' id='{attribute}{constant}'/>";

		static CommandResponse Send (Client client, string session, string body, bool freeze = false) =>
			client.Send (new RenderStoryboardRequest { SessionId = session, Xml = $"<render xamarin-freeze-misplacements='{freeze.ToString ().ToLower ()}'>{body}</render>", ViewsToHide = new string [0] });

		static object[] Render (Client client, string session, string body, bool freeze = false) =>
			Assert.IsType<RenderStoryboardResponse> (Send (client, session, body, freeze)).Payload;

		static T Find<T> (ModelObject root, string id) where T : ModelObject =>
			Assert.IsAssignableFrom<T> (root.WalkChildren ().Single (m => m.Id == id));

		static RectangleF DocumentFrame (string id)
		{
			var rect = Sample.Descendants ().Single (e => (string) e.Attribute ("id") == id).Element ("rect");
			return new RectangleF ((float) rect.Attribute ("x"), (float) rect.Attribute ("y"), (float) rect.Attribute ("width"), (float) rect.Attribute ("height"));
		}

		// A PNG of the object's size at the 2x scale.
		static void AssertPng (VisualObject visual)
		{
			Assert.Equal (new byte [] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G' }, visual.RenderedImage.Take (4));
			var size = new [] { 16, 20 }.Select (o => visual.RenderedImage.Skip (o).Take (4).Aggregate (0, (n, b) => n << 8 | b));
			Assert.Equal (new [] { (int) (visual.ContentSize.Width * 2), (int) (visual.ContentSize.Height * 2) }, size);
		}

		[Fact]
		public void FullRenderOfAStoryboardGivesOnePngPerVisualObjectAtTheDocumentsFrames ()
		{
			using (var client = new Client ()) {
				var storyboard = Assert.IsType<Storyboard> (Assert.Single (Render (client, client.CreateSession (), $"<full>{Sample}</full>")));

				Assert.Equal (new [] { "nav-scn", "vc-scn" }, storyboard.Scenes.Select (s => s.Id));
				Assert.IsType<ProxiedNavigationController> (storyboard.Scenes.First ().ViewController);
				var rendered = storyboard.WalkChildren ().OfType<VisualObject> ().Where (v => v.RenderedImage != null).ToList ();
				Assert.Equal (new [] { "nav-ctl", "vc-ctl", "vc-view", "vc-label", "vc-button", "vc-image", "vc-table", "vc-cell", "vc-cell-content", "vc-cell-label" }, rendered.Select (v => v.Id));
				foreach (var visual in rendered) {
					AssertPng (visual);
					Assert.Null (visual.Error);
				}
				var view = Find<ProxiedView> (storyboard, "vc-view");
				Assert.Equal (new [] { "vc-label", "vc-button", "vc-image", "vc-table" }, view.Subviews.Select (v => v.Id));
				Assert.Equal (8, view.Constraints.Length);
				foreach (var id in new [] { "vc-view", "vc-label", "vc-button", "vc-image", "vc-table" })
					Assert.Equal (DocumentFrame (id), Find<VisualObject> (storyboard, id).Frame);
				Assert.DoesNotContain (storyboard.WalkChildren ().OfType<Constraint> (), c => c.IsConflicting);
			}
		}

		[Fact]
		public void XibWithATopLevelViewRenders ()
		{
			var xib = @"<document type='com.apple.InterfaceBuilder3.CocoaTouch.XIB' targetRuntime='iOS.CocoaTouch'><objects>
<placeholder placeholderIdentifier='IBFilesOwner' id='-1'/><view id='top'><rect key='frame' x='0.0' y='0.0' width='200' height='100'/>
<subviews><label text='Xib' id='lbl'><rect key='frame' x='10' y='10' width='180' height='21'/></label></subviews></view></objects></document>";
			using (var client = new Client ()) {
				var document = Assert.IsType<Xib> (Assert.Single (Render (client, client.CreateSession (), $"<full>{xib}</full>")));

				var top = Assert.IsType<ProxiedView> (document.Objects.Single (o => o.Id == "top"));
				Assert.Equal (new RectangleF (0, 0, 200, 100), top.Frame);
				Assert.Equal (new RectangleF (10, 10, 180, 21), Assert.Single (top.Subviews).Frame);
				AssertPng (top);
				AssertPng (top.Subviews [0]);
			}
		}

		[Fact]
		public void OptimisedReloadReturnsOnlyTheScenesSentInInputOrder ()
		{
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				Render (client, session, $"<full>{Sample}</full>");
				var scenes = new XElement (Sample).Descendants ("scene").ToArray ();
				scenes [1].Descendants ("label").First ().Element ("rect").SetAttributeValue ("y", "90");

				var scene = Assert.IsType<Scene> (Assert.Single (Render (client, session, $"<optimised>{scenes [1]}</optimised>")));
				Assert.Equal (new RectangleF (20, 90, 280, 21), Find<VisualObject> (scene, "vc-label").Frame);
				Assert.NotNull (Find<VisualObject> (scene, "vc-label").RenderedImage);

				// The navigation controller's segue makes its root view controller's scene load first.
				var result = Render (client, session, $"<optimised>{scenes [0]}{scenes [1]}</optimised>");
				Assert.Equal (new [] { "nav-scn", "vc-scn" }, result.Cast<Scene> ().Select (s => s.Id));
			}
		}

		[Fact]
		public void BatchRendersAgainstItsDocumentContextWithoutTouchingTheSession ()
		{
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				var scene = Sample.Descendants ("scene").Last ();
				Assert.IsType<PartialReloadFailedErrorResponse> (Send (client, session, $"<optimised>{scene}</optimised>"));

				var rendered = Assert.IsType<Scene> (Assert.Single (Render (client, session, $"<batch>{scene}</batch><documentContext>{Sample}</documentContext>")));
				Assert.NotNull (Find<VisualObject> (rendered, "vc-view").RenderedImage);

				Assert.IsType<PartialReloadFailedErrorResponse> (Send (client, session, $"<optimised>{scene}</optimised>"));
			}
		}

		[Fact]
		public void BadRenderCommandsAnswerErrors ()
		{
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				var request = new RenderStoryboardRequest { SessionId = session, Xml = "<render><full>", ViewsToHide = new string [0] };
				Assert.Equal (typeof (IPhoneDesignerException).FullName, client.Send<ExceptionErrorResponse> (request).Error.TypeName);
				request.Xml = $"<draw><full>{Sample}</full></draw>";
				Assert.Equal (typeof (NotSupportedException).FullName, client.Send<ExceptionErrorResponse> (request).Error.TypeName);
			}
		}

		[Fact]
		public void TwoWidthsForOneViewMarkTheConstraintsConflicting ()
		{
			var document = Storyboard ("", Pin ("leading", "20") + Pin ("top", "20") + Pin ("height", "100", false) + Pin ("width", "100", false) + Pin ("width", "200", false));
			using (var client = new Client ()) {
				var storyboard = (Storyboard) Assert.Single (Render (client, client.CreateSession (), $"<full>{document}</full>"));

				Assert.Equal (new [] { "width100", "width200" }, storyboard.WalkChildren ().OfType<Constraint> ().Where (c => c.IsConflicting).Select (c => c.Id).OrderBy (id => id));
			}
		}

		// Native objects stay on the server: a long press recognizer is made, a cell's label id
		// finds the cell's own label, a CMYK colour takes its magenta and yellow in that order.
		[Fact]
		public void ParserMakesTheNativeObjectsTheIdsName ()
		{
			Assert.NotEqual (0, TestServer.Port);
			var document = new XElement (Sample);
			document.Descendants ("objects").Last ().Add (XElement.Parse ("<pongPressGestureRecognizer allowableMovement=\"10\" minimumPressDuration=\"0.5\" id=\"press\"/>"));
			document.Descendants ("subviews").First ().Add (XElement.Parse ("<view id=\"cmyk\"><rect key=\"frame\" x=\"0.0\" y=\"0.0\" width=\"50\" height=\"50\"/>" +
				"<color key=\"backgroundColor\" cyan=\"0.0\" magenta=\"1\" yellow=\"0.0\" black=\"0.0\" alpha=\"1\" colorSpace=\"custom\" customColorSpace=\"genericCMYKColorSpace\"/></view>"));
			var model = (ModelObject) new SessionController ("parser").LoadFullXml (document);

			Assert.IsType<UIKit.UILongPressGestureRecognizer> (Find<ProxiedLongPressGestureRecognizer> (model, "press").ProxiedObject);
			var cell = (UIKit.UITableViewCell) Find<ProxiedTableViewCell> (model, "vc-cell").ProxiedObject;
			Assert.Same (cell.TextLabel, Find<ProxiedView> (model, "vc-cell-label").ProxiedObject);
			((UIKit.UIView) Find<ProxiedView> (model, "cmyk").ProxiedObject).BackgroundColor.GetRGBA (out var r, out var g, out var b, out var a);
			Assert.Equal (new [] { 1.0, 0, 1, 1 }, new [] { r, g, b, a }.Select (c => (double) c));
		}

		[Fact]
		public void FrozenMisplacementsTakeTheirFramesFromTheConstraintsUnlessMarkedMisplaced ()
		{
			var constraints = Pin ("leading", "20") + Pin ("trailing", "-20") + Pin ("top", "40") + Pin ("height", "100", false);
			using (var client = new Client ()) {
				var session = client.CreateSession ();
				var storyboard = (Storyboard) Assert.Single (Render (client, session, $"<full>{Storyboard ("", constraints)}</full>", freeze: true));
				Assert.Equal (new RectangleF (20, 40, 280, 100), Find<VisualObject> (storyboard, "box").Frame);

				storyboard = (Storyboard) Assert.Single (Render (client, session, $"<full>{Storyboard ("misplaced='YES'", constraints)}</full>", freeze: true));
				Assert.Equal (new RectangleF (0, 0, 50, 50), Find<VisualObject> (storyboard, "box").Frame);
			}
		}
	}
}
