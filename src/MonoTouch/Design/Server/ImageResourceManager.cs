/*
 * Routes UIImage's name- and file-based loading selectors through one static current manager,
 * which is chosen with SetCurrent. That manager looks each name up in its table of lazily created
 * images, and a load falls back to the original implementation when it yields no image. Entries
 * come from prefixed, escaped manifest resources, from SetImage, or from RegisterResource, which
 * supplies a drawn placeholder. Static helpers draw a mountain-and-sun placeholder and a dashed
 * group outline.
 */
using System.Reflection;
using Foundation;
using CoreGraphics;
using UIKit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using ObjCRuntime;

namespace MonoTouch.Design.Server
{
	public class ImageResourceManager
	{
		const string ASM_RESOURCE_PREFIX = "__monotouch_content_";

		/// <summary>
		/// Created during type initialization, before the static constructor body runs, as a
		/// 150×150 placeholder.
		/// </summary>
		internal static UIImage defaultPlaceholder = DrawPlaceholder ((CGSize)new SizeF (150, 150));


		/// <summary>
		/// Installs swizzledImageLoader for three class selectors and initWithContentsOfFile:. This
		/// runs once per type, so it covers every instance.
		/// </summary>
		static ImageResourceManager ()
		{
			var uiImage = new Class ("UIImage");

			uiImage.SwizzleClassMethod (Selector.GetHandle ("fromBundle:"),
				swizzledImageLoader);
			uiImage.SwizzleClassMethod (Selector.GetHandle ("imageNamed:"),
				swizzledImageLoader);
			uiImage.SwizzleClassMethod (Selector.GetHandle ("imageWithContentsOfFile:"),
				swizzledImageLoader);
			uiImage.SwizzleInstanceMethod (Selector.GetHandle ("initWithContentsOfFile:"),
				swizzledImageLoader);
		}

		Dictionary<string, Lazy<UIImage>> imageResources = new Dictionary<string, Lazy<UIImage>> ();
		
		public bool DuplicateImages { get; set; }

		/// <summary>
		/// Takes the string form of the name argument and asks the current manager for it. A zero
		/// name, no current manager, or a missing or failing image falls back to the original
		/// implementation with the same arguments.
		/// </summary>
		static IntPtr swizzledImageLoader (IMP1 original, IntPtr id, IntPtr sel, IntPtr name)
		{
			UIImage toReturn = null;

			if (name != IntPtr.Zero) {
				string loadedImageId;
				var sname = Runtime.GetNSObject (name);
				loadedImageId = sname.ToString ();

				toReturn = current?.GetImage (loadedImageId);
			} 

			return toReturn == null ? 
						original (id, sel, name) : 
						toReturn.Handle;
		}

		/// <summary>
		/// Shared by all instances. Only the manager last passed to SetCurrent answers swizzled
		/// loads.
		/// </summary>
		static ImageResourceManager current;

		public void SetCurrent ()
		{
			current = this;
		}

		public void RegisterResource (string name, SizeF size)
		{
			// An existing entry wins, so a placeholder never replaces an image that is already
			// registered. The placeholder is drawn only when it is first read.
			if (!imageResources.ContainsKey (name))
				imageResources.Add (name, new Lazy<UIImage> (() => DrawPlaceholder ((CGSize)size)));
		}

		public void RegisterAssembly (Assembly asm)
		{
			foreach (var name in asm.GetManifestResourceNames ()) {
				if (name.StartsWith (ASM_RESOURCE_PREFIX, StringComparison.Ordinal)) {
					string imageName = null;
					try {
						imageName = UnescapeMangledResource (name.Substring (ASM_RESOURCE_PREFIX.Length));
						// The stream is opened only on first read, so decoding errors surface in
						// GetImage rather than here.
						Lazy<UIImage> imageResource = new Lazy<UIImage> (() => {
							using (var stream = asm.GetManifestResourceStream (name)) {
								return stream.ToImage ();
							}
						});

						SetImage (imageName, imageResource);
					} catch {
						// Reached when the escaped part is malformed. In that case imageName is
						// still null in the message.
						LoggingService.LogError ("Could not register resource '{0}' with storyboardName '{1}'", name, imageName);
					}
				}
			}
		}

		public UIImage GetImage (string name)
		{
			Lazy<UIImage> original;

			// The exact key is tried first, then the key with ".png" appended, so "icon" also
			// finds "icon.png".
			if (!imageResources.TryGetValue (name, out original))
				imageResources.TryGetValue (name + ".png", out original);

			try {
				var value = original?.Value;
				// With DuplicateImages set, each call wraps the shared CGImage in a new UIImage,
				// so callers get distinct objects over one bitmap.
				return value == null || !DuplicateImages ? value : new UIImage (value.CGImage);
			} catch (Exception ex) {
				LoggingService.LogError ("Could not retrieve an image for the resource '{0}'. {1}", name, ex);
				// Dropping the failing entry makes later lookups miss, so the swizzled loader uses
				// the original. The ".png" key is removed only when no exact key existed.
				if (!imageResources.Remove (name))
					imageResources.Remove (name + ".png");
				return null;
			}
		}

		public void SetImage (string name, Lazy<UIImage> value)
		{
			imageResources[name] = value;
		}
							
		/// <summary>
		/// Each '_' consumes the next character: "__" gives '_', "_f" gives '/', and "_b" gives
		/// '\'. For example, "img_fa__b.png" becomes "img/a_b.png".
		/// </summary>
		static string UnescapeMangledResource (string mangled)
		{
			StringBuilder sb = new StringBuilder (mangled.Length);
			for (int i = 0; i < mangled.Length; i++) {
				char c = mangled[i];
				if (c == '_') {
					i++;
					char code = mangled[i];

					switch (code) {
					case '_': // '_' => '_'
						sb.Append ('_');
						break;
					case 'f': // "_f" -> '/'
						sb.Append ('/');
						break;
					case 'b': // "_b" -> '\\'
						sb.Append ('\\');
						break;
					default:
						throw new Exception ("Unknown resource escape char '" + code + "'");
					}
				} else
					sb.Append (c);
			}

			return sb.ToString ();
		}

	
		public static UIImage DrawPlaceholder (CGSize size)
		{
			UIGraphics.BeginImageContextWithOptions (size, true, 1f);
			try {
				var context = UIGraphics.GetCurrentContext ();
				if (context == null)
					return null;

				PlaceholderView.DrawPlaceholderBackground (context, new CGRect (CGPoint.Empty, size), false);

				var drawSize = size;

				// Limits the drawing to a 2:1 aspect either way. For 300×100, drawSize width
				// becomes 200 and centeringX is (300−200)/2 = 50, which centers the scene
				// horizontally.
				if (drawSize.Height > 2 * drawSize.Width)
					drawSize.Height = 2 * drawSize.Width;
				else if (drawSize.Width > 2 * drawSize.Height)
					drawSize.Width = 2 * drawSize.Height;

				var centeringX = (nfloat)Math.Abs (size.Width - drawSize.Width) / 2;

				var path = new CGPath ();


				path.AddLines (new[] {
						new CGPoint (2 + centeringX, drawSize.Height - 2),
						new CGPoint (drawSize.Width/4 + centeringX, drawSize.Height/4),
						new CGPoint (drawSize.Width*2/4 + centeringX, drawSize.Height*3/4),
						new CGPoint (drawSize.Width*3/4 + centeringX, drawSize.Height*2/4),
						new CGPoint (drawSize.Width-4 + centeringX, drawSize.Height-2)
					});
				path.CloseSubpath ();

				var gradient = new CGGradient (CGColorSpace.CreateDeviceRGB (),
								  new[] {
									  SharedStyles.ImageViewPlaceholderMountainGradientStart.ToCGColor (),
									  SharedStyles.ImageViewPlaceholderMountainGradientEnd.ToCGColor ()
								  });

				// Clipping to the mountain outline sits between save and restore, so the later
				// stroke and sun fill are not clipped.
				context.SaveState ();
				context.AddPath (path);
				context.Clip ();
				context.DrawLinearGradient (gradient, new CGPoint (0, drawSize.Height - 2), new CGPoint (0, drawSize.Height / 4), CGGradientDrawingOptions.DrawsBeforeStartLocation | CGGradientDrawingOptions.DrawsAfterEndLocation);
				context.RestoreState ();

				context.AddPath (path);
				context.SetStrokeColor (SharedStyles.ImageViewPlaceholderMountainStroke.ToCGColor ());
				context.SetLineWidth (0.2f);
				context.StrokePath ();

				var sunSize = (nfloat)Math.Max ((double)(drawSize.Width / 8), (double)(drawSize.Height / 8));
				context.AddEllipseInRect (new CGRect (6 * drawSize.Width / 8 + centeringX, drawSize.Height / 8, sunSize, sunSize));
				context.SetFillColor (SharedStyles.ImageViewPlaceholderSunColor.ToCGColor ());
				context.FillPath ();

				return UIGraphics.GetImageFromCurrentImageContext ();
			} finally {
				UIGraphics.EndImageContext ();
			}
		}

		public static UIImage DrawWKInterfaceGroupPlaceholder (CGSize size, string label = "Group")
		{
			// The context is not opaque, so the area around the dashed outline stays transparent.
			UIGraphics.BeginImageContextWithOptions (size, false, 1f);
			try {
				var dashLength = 5f;
				// The outline is sized with RoundToMultiples of the dash length and centered
				// within the requested size.
				var roundedSize = size.RoundToMultiples (dashLength);
				var beziRect = new CGRect (
					(size.Width - roundedSize.Width) / 2,
					(size.Height - roundedSize.Height) / 2,
					roundedSize.Width,
					roundedSize.Height
				);
				var center = beziRect.Center ();

				var color = new UIColor (1, 1, 1, .67f);
				color.SetStroke ();
				UIColor.Clear.SetFill ();

				var rectPath = UIBezierPath.FromRect (beziRect);
				rectPath.LineWidth = 3;
				rectPath.SetLineDash (new nfloat[] { 10, 10 }, dashLength);
				rectPath.Fill ();
				rectPath.Stroke ();

				var nsstring = new Foundation.NSString (label);
				// The label is measured with the same font it is drawn with, so pt centers the
				// text on the outline.
				var stringSize = nsstring.GetStringSize (UIFont.PreferredBody, size);
				var pt = new CGPoint (
					center.X - (stringSize.Width / 2),
					center.Y - (stringSize.Height / 2)
				);
				var attr = new UIStringAttributes (){ 
					Font = UIFont.PreferredBody,
					ForegroundColor = color
				};

				nsstring.DrawString (pt, attr);

				return UIGraphics.GetImageFromCurrentImageContext ();
			} finally {
				UIGraphics.EndImageContext ();
			}
		}
	}
}
