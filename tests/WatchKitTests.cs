using System;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using UIKit;
using Xunit;

namespace CyneBex.Tests
{
	public class WatchKitTests
	{
		// An interface controller (label, image, group of two buttons, table with one empty row),
		// a glance controller and a notification controller, as Xcode writes them.
		const string Storyboard = @"<document type=""com.apple.InterfaceBuilder.WatchKit.Storyboard"" version=""3.0"" toolsVersion=""14113"" targetRuntime=""watchKit"" propertyAccessControl=""none"" useAutolayout=""YES"" useTraitCollections=""YES"" colorMatched=""YES"" initialViewController=""ctl"">
    <device id=""watch38"" orientation=""portrait""><adaptation id=""fullscreen""/></device>
    <scenes>
        <scene sceneID=""s1"">
            <objects>
                <controller id=""ctl"">
                    <items>
                        <label alignment=""left"" text=""Hello"" id=""lbl"">
                            <color key=""textColor"" red=""1"" green=""0"" blue=""0"" alpha=""1"" colorSpace=""calibratedRGB""/>
                        </label>
                        <imageView alignment=""left"" id=""img""/>
                        <group width=""1"" alignment=""left"" id=""grp"">
                            <items>
                                <button width=""1"" alignment=""left"" title=""One"" id=""b1""/>
                                <button width=""1"" alignment=""left"" title=""Two"" id=""b2""/>
                            </items>
                        </group>
                        <table alignment=""left"" id=""tbl"">
                            <items>
                                <tableRow identifier=""Row"" id=""row"">
                                    <group key=""rootItem"" width=""1"" alignment=""left"" id=""rgp""/>
                                </tableRow>
                            </items>
                        </table>
                    </items>
                </controller>
            </objects>
            <point key=""canvasLocation"" x=""0"" y=""0""/>
        </scene>
        <scene sceneID=""s2"">
            <objects>
                <glanceController id=""glc"">
                    <items>
                        <group alignment=""left"" id=""g1""/>
                        <group alignment=""left"" id=""g2""/>
                    </items>
                </glanceController>
            </objects>
        </scene>
        <scene sceneID=""s3"">
            <objects>
                <notificationController id=""ntf"">
                    <items>
                        <label alignment=""left"" text=""Alert"" id=""nlb""/>
                    </items>
                    <notificationCategory key=""notificationCategory"" identifier=""cat"" id=""cat""/>
                </notificationController>
            </objects>
        </scene>
    </scenes>
</document>";

		static XElement Document => XElement.Parse (Storyboard);

		[Fact]
		public void RendersEachControllerAndItemStackedAsTheGeneratorPlacedThem ()
		{
			using var client = new Client ();
			var id = client.CreateSession ();
			var xml = new XElement ("render", new XAttribute ("xamarin-freeze-misplacements", "false"), new XElement ("full", Document));
			var result = client.Send<RenderStoryboardResponse> (new RenderStoryboardRequest { SessionId = id, Xml = xml.ToString (), ViewsToHide = new string [0] });

			var model = (ModelObject) result.Payload [0];
			var objects = model.WalkChildren ().OfType<VisualObject> ().ToDictionary (v => v.Id);
			// Items below the 19-point status bar; a group's buttons and a row within their parent.
			var frames = "ctl 0 0 136 170, lbl 0 19 136 30, img 0 49 80 40, grp 0 89 136 60, b1 0 0 136 30, b2 0 30 136 30, "
				+ "tbl 0 149 136 40, row 0 0 136 40, rgp 0 0 136 40, glc 0 0 136 170, g1 0 19 136 40, g2 0 59 136 40, ntf 0 0 136 170, nlb 0 19 136 30";
			foreach (var f in frames.Split (", ")) {
				var p = f.Split (' ');
				var visual = objects [p [0]];
				Assert.Null (visual.Error);
				Assert.Equal (new RectangleF (float.Parse (p [1]), float.Parse (p [2]), float.Parse (p [3]), float.Parse (p [4])), visual.Frame);
				var png = visual.RenderedImage;
				Assert.Equal ((int) visual.Frame.Width * 2, png [16] << 24 | png [17] << 16 | png [18] << 8 | png [19]);
				Assert.Equal ((int) visual.Frame.Height * 2, png [20] << 24 | png [21] << 16 | png [22] << 8 | png [23]);
			}
		}

		// The placeholders the renderer gives empty watch image views: the image and the empty row's
		// group get one, a group with items keeps none. The image view is one only when the image's
		// plist overload ran after the general ones (which set "type" to the element name).
		[Fact]
		public void EmptyImageAndTableRowGetPlaceholders ()
		{
			var model = (ModelObject) new SessionController ("watch-placeholders").LoadFullXml (Document);
			var objects = model.WalkChildren ().OfType<ProxiedUiKitObject> ().ToDictionary (v => v.Id);

			Assert.Equal (new SizeF (80, 40), ((UIImageView) objects ["img"].ProxiedObject).Image.Size.ToSizeF ());
			Assert.Equal (new SizeF (136, 40), ((UIImageView) objects ["rgp"].ProxiedObject).Image.Size.ToSizeF ());
			Assert.Null (((UIImageView) objects ["grp"].ProxiedObject).Image);
		}

		static void Pick (ArgumentNullException e, string s) { }
		static void Pick (Exception e, string s) { }
		static void Pick (FormatException e, string s) { }
		static void Pick (object e, object s) { }
		static void Pick (ArgumentException e, string s) { }
		static void Pick (ArgumentException e) { }

		// Every overload that takes the arguments, the most general first, whatever their order in the source.
		[Fact]
		public void GetMethodsOrdersMatchingOverloadsFromMostGeneral ()
		{
			Expression<Action> template = () => Pick ((Exception) null, null);
			var methods = Expressions.GetMethods (new [] { typeof (ArgumentNullException), typeof (string) }, template, InvokeMode.AllMatching);

			Assert.Equal (new [] { "Object", "Exception", "ArgumentException", "ArgumentNullException" },
				methods.Select (m => m.GetParameters () [0].ParameterType.Name));
		}
	}
}
