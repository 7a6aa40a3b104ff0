using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MonoTouch.Design;
using MonoTouch.Design.Server;
using UIKit;
using Xunit;

namespace CyneBex.Tests
{
	public class ResourceTests
	{
		// Without a usable "sky.png" the image view shows a placeholder and has no intrinsic size.
		const string Storyboard = @"<document type='com.apple.InterfaceBuilder3.CocoaTouch.Storyboard.XIB' version='3.0' targetRuntime='iOS.CocoaTouch' useAutolayout='YES' initialViewController='vc'>
<scenes><scene sceneID='s'><objects><viewController id='vc' sceneMemberID='viewController'>
<view key='view' contentMode='scaleToFill' id='root'><rect key='frame' x='0' y='0' width='320' height='568'/><subviews>
<imageView contentMode='scaleToFill' image='sky.png' id='image'><rect key='frame' x='10' y='10' width='100' height='100'/></imageView>
<label text='Hi' id='label'><rect key='frame' x='10' y='120' width='100' height='20'/>
<fontDescription key='fontDescription' name='CyneRounded-Regular' family='Cyne Rounded' pointSize='17'/></label>
</subviews></view></viewController></objects></scene></scenes>
<resources><image name='sky.png' width='30' height='30'/></resources></document>";

		[Fact]
		public void PostedImagesAndFontsAreUsedWhenADocumentRenders ()
		{
			using (var client = new Client ()) {
				var id = client.CreateSession ();
				var font = Resource (ImageResource.ResourceType.Font, "rounded.ttf", Font ("Cyne Rounded", "CyneRounded-Regular"));
				var fonts = Post (client, id, Resource (ImageResource.ResourceType.Image, "sky.png", Png (2, 1), 16, 8),
					Resource (ImageResource.ResourceType.Image, "sea.png", Png (4, 4), 4, 4), font);
				var info = Assert.Single (fonts);
				Assert.Equal ("Cyne Rounded", info.FontFamily);
				Assert.Equal (new [] { "CyneRounded-Regular" }, info.AvailableStyles);
				Assert.Single (Post (client, id, font));

				var views = Render (client, id);
				Assert.Equal (new SizeF (16, 8), views ["image"].IntrinsicSize);
				Assert.Null (views ["label"].Error);
				Assert.NotNull (UIFont.FromName ("CyneRounded-Regular", 17)); // what the label's font is read with
			}
		}

		[Fact]
		public void WhatIsNoImageOrNoFontIsLoggedAndLeftOut ()
		{
			using (var client = new Client ()) {
				var id = client.CreateSession ();
				FontLibrary.FontInfo [] fonts = null;
				var log = TestServer.CaptureLog (() => fonts = Post (client, id,
					Resource (ImageResource.ResourceType.Image, "sky.png", Encoding.ASCII.GetBytes ("not a picture"), 16, 8),
					Resource (ImageResource.ResourceType.Font, "broken.ttf", Png (1, 1))));
				Assert.Empty (fonts);
				Assert.Contains ("Custom font 'broken.ttf' could not be loaded", log);

				Dictionary<string, ProxiedView> views = null;
				log = TestServer.CaptureLog (() => views = Render (client, id));
				Assert.Contains ("Could not load image resource 'sky.png'", log);
				Assert.Equal (new SizeF (-1, -1), views ["image"].IntrinsicSize);
			}
		}

		static FontLibrary.FontInfo [] Post (Client client, string id, params ImageResource [] resources)
		{
			return client.Send<PostResourcesResponse> (new PostResourcesRequest { SessionId = id, Resources = resources }).Payload;
		}

		internal static Dictionary<string, ProxiedView> Render (Client client, string id, string subview = "")
		{
			var xml = new XElement ("render", new XAttribute ("xamarin-freeze-misplacements", "false"), new XElement ("full", XElement.Parse (Storyboard.Replace ("</subviews>", subview + "</subviews>"))));
			var result = client.Send<RenderStoryboardResponse> (new RenderStoryboardRequest { SessionId = id, Xml = xml.ToString (), ViewsToHide = new string [0] });
			return ((ModelObject) Assert.Single (result.Payload)).WalkChildren ().OfType<ProxiedView> ().ToDictionary (v => v.Id);
		}

		static ImageResource Resource (ImageResource.ResourceType type, string name, byte [] content, float width = 0, float height = 0)
		{
			return new ImageResource { Type = type, ResourceName = name, Content = content, Size = new SizeF (width, height) };
		}

		static byte [] BigEndian (params int [] values)
		{
			return values.SelectMany (v => new [] { (byte) (v >> 24), (byte) (v >> 16), (byte) (v >> 8), (byte) v }).ToArray ();
		}

		// A transparent RGBA PNG.
		internal static byte [] Png (int width, int height)
		{
			var pixels = new MemoryStream ();
			using (var z = new ZLibStream (pixels, CompressionLevel.Fastest, true))
				z.Write (new byte [(1 + width * 4) * height]);
			var png = new MemoryStream ();
			png.Write (new byte [] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G', 13, 10, 26, 10 });
			foreach (var (type, data) in new [] { ("IHDR", BigEndian (width, height).Concat (new byte [] { 8, 6, 0, 0, 0 }).ToArray ()), ("IDAT", pixels.ToArray ()), ("IEND", new byte [0]) }) {
				var chunk = Encoding.ASCII.GetBytes (type).Concat (data).ToArray ();
				uint crc = ~0u;
				foreach (var b in chunk) {
					crc ^= b;
					for (int k = 0; k < 8; k++)
						crc = crc >> 1 ^ 0xedb88320 & (uint) -(int) (crc & 1);
				}
				png.Write (BigEndian (data.Length));
				png.Write (chunk);
				png.Write (BigEndian ((int) ~crc));
			}
			return png.ToArray ();
		}

		// A TrueType file with one table, `name`: family (1), full (4) and PostScript (6) names.
		static byte [] Font (string family, string postScript)
		{
			var names = new [] { (1, family), (4, family), (6, postScript) };
			var strings = names.Select (n => Encoding.BigEndianUnicode.GetBytes (n.Item2)).ToArray ();
			var table = new List<byte> (Short (0, names.Length, 6 + 12 * names.Length));
			for (int i = 0, offset = 0; i < names.Length; offset += strings [i++].Length)
				table.AddRange (Short (3, 1, 0x409, names [i].Item1, strings [i].Length, offset));
			table.AddRange (strings.SelectMany (s => s));
			// Version 1.0, one table (search range 16), then its record: tag, checksum, offset, length.
			return Short (1, 0, 1, 16, 0, 0).Concat (Encoding.ASCII.GetBytes ("name")).Concat (BigEndian (0, 28, table.Count)).Concat (table).ToArray ();
		}

		static byte [] Short (params int [] values)
		{
			return values.SelectMany (v => new [] { (byte) (v >> 8), (byte) v }).ToArray ();
		}
	}
}
