/*
 * Converts designer XML values, given as a ParseContext or as a bare XAttribute or XElement, into
 * UIKit values: booleans, images, strings, integers, flag sets, colors, fonts, offsets and string
 * attributes. Several ParseContext overloads only take the context's attribute or element and
 * forward it to an XML-level overload. ParseTextAttributes reuses those XML overloads (ParseFont,
 * ParseColor, ParseOffset) on keyed child elements. Booleans are the text "YES" in any case, and
 * flag sets are built by OR-ing one bit for each attribute that is YES. The color-space lookup
 * table is static, built on the first color parse and reused by every later call.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	static class TypeParser
	{
		public static bool ParseBool (ParseContext ctx)
		{
			return ParseBool (ctx.AsXAttribute);
		}

		public static bool ParseBool (XAttribute attr)
		{
			// A missing attribute gives false, as does any text other than YES in some letter
			// case: "yes" is true, but "true" or "1" is false.
			return attr != null && "YES".Equals (attr.Value, StringComparison.OrdinalIgnoreCase);
		}

		public static UIKit.UIImage ParseImage (ParseContext ctx)
		{
			// The controller is cast to SessionController, so any other controller type throws
			// InvalidCastException; the attribute text is the key passed to
			// ImageResources.GetImage.
			return ((Design.Server.SessionController)ctx.Controller).ImageResources.GetImage (ctx.AsXAttribute.Value);
		}

		public static UIKit.UIDataDetectorType ParseDataDetector (ParseContext ctx)
		{
			XElement e = ctx.AsXElement;
			// Starts at None and adds one flag for each attribute that is YES; absent attributes
			// add nothing. For example, phoneNumber="YES" link="YES" gives PhoneNumber | Link.
			UIKit.UIDataDetectorType ret = UIKit.UIDataDetectorType.None;

			if (ParseBool (e.Attribute ("phoneNumber")))
				ret |= UIKit.UIDataDetectorType.PhoneNumber;

			if (ParseBool (e.Attribute ("link")))
				ret |= UIKit.UIDataDetectorType.Link;

			if (ParseBool (e.Attribute ("address")))
				ret |= UIKit.UIDataDetectorType.Address;

			if (ParseBool (e.Attribute ("calendarEvent")))
				ret |= UIKit.UIDataDetectorType.CalendarEvent;

			if (ParseBool (e.Attribute ("shipmentTrackingNumber")))
				ret |= UIKit.UIDataDetectorType.ShipmentTrackingNumber;

			if (ParseBool (e.Attribute ("flightNumber")))
				ret |= UIKit.UIDataDetectorType.FlightNumber;

			if (ParseBool (e.Attribute ("lookupSuggestion")))
				ret |= UIKit.UIDataDetectorType.LookupSuggestion;

			return ret;
		}

		public static string ParseString (ParseContext ctx)
		{
			return ctx.XObject.GetValue ();
		}

		public static Int32 ParseInt (ParseContext ctx)
		{
			// An attribute is parsed from its own text; an element is accepted only when its local
			// name is "integer", and its "value" attribute is read. Anything else throws
			// NotSupportedException, and malformed or missing numbers make Int32.Parse throw.
			var xobj = ctx.XObject;

			if (xobj is XAttribute)
				return Int32.Parse (((XAttribute)xobj).Value);

			if (xobj is XElement && ctx.LocalName == "integer")
				return Int32.Parse ( ((XElement)xobj).AttributeOrDefault ("value", null) );

			throw new NotSupportedException (xobj.ToString ());
		}

		public static UIKit.UIColor ParseColor (ParseContext ctx)
		{
			return ParseColor (ctx.AsXElement);
		}

		/// <summary>
		/// Maps colour-space names to the switch cases below; several names share a case, e.g. both
		/// sRGB and calibratedRGB map to 3.
		/// </summary>
		static System.Collections.Generic.Dictionary<string,int> colorSpaceNameToIndex;

		public static UIKit.UIColor ParseColor (XElement elem)
		{
			// Alpha defaults to 1, fully opaque, when the attribute is absent.
			nfloat alpha = elem.AttributeOrDefault<float> ("alpha", 1);
			var colorSpaceName = elem.AttributeOrDefault ("colorSpace", null);
			// When colorSpace is "custom", the real name is read from customColorSpace.
			if (colorSpaceName == "custom") // v3.x uses this
				colorSpaceName = elem.AttributeOrDefault ("customColorSpace", null);

			CoreGraphics.CGColorSpace colorSpace = null;
			nfloat [] components = null;

			if (colorSpaceName != null) {
				if (colorSpaceNameToIndex == null) {
					colorSpaceNameToIndex = new System.Collections.Generic.Dictionary<string, int> (7) {
						{ "genericCMYKColorSpace", 0 },
						{ "deviceCMYK", 0 },
						{ "calibratedWhite", 1 },
						{ "deviceRGB", 2 },
						{ "sRGB", 3 },
						{ "calibratedRGB", 3 },
						{ "catalog", 4 },
					};
				}

				int colorSpaceIndex;
				// A name missing from the table leaves colorSpace null, so it ends at the error
				// log and returns Clear.
				if (colorSpaceNameToIndex.TryGetValue (colorSpaceName, out colorSpaceIndex)) {
					switch (colorSpaceIndex) {
						// CMYK
						case 0: {
							// CGColor takes its alpha as the last component: four CMYK channels
							// plus alpha, with any missing channel taken as 0.
							colorSpace = CoreGraphics.CGColorSpace.CreateDeviceCmyk ();
							components = new nfloat [] {
								elem.AttributeOrDefault<float> ("cyan", 0),
								elem.AttributeOrDefault<float> ("magenta", 0),
								elem.AttributeOrDefault<float> ("yellow", 0),
								elem.AttributeOrDefault<float> ("black", 0),
								alpha
							};
							break;
						}

						// White
						case 1:
							return UIKit.UIColor.FromWhiteAlpha (elem.AttributeOrDefault<float> ("white", 0), alpha);

						// RGB
						case 2: {
							// deviceRGB goes through an explicit device RGB CGColor, while case 3
							// uses FromRGBA directly.
							colorSpace = CoreGraphics.CGColorSpace.CreateDeviceRGB ();
							components = new nfloat [] {
								elem.AttributeOrDefault<float> ("red", 0),
								elem.AttributeOrDefault<float> ("green", 0),
								elem.AttributeOrDefault<float> ("blue", 0),
								alpha
							};
							break;
						}

						case 3:
							return UIKit.UIColor.FromRGBA (elem.AttributeOrDefault<float> ("red", 0), elem.AttributeOrDefault<float> ("green", 0), elem.AttributeOrDefault<float> ("blue", 0), alpha);

						// Catalog (iOS8+ only) based on *System* color name
						case 4:
							// Catalog colours always come back black, whatever the element's other
							// attributes are.
							return UIKit.UIColor.Black;

						default:
							break;
					}
				} else {
					// unrecognised colour space
				}
			} else {
				// With no colorSpace, a cocoaTouchSystemColor name is tried; if that is absent
				// too, the error path below is taken.
				var name = elem.AttributeOrDefault ("cocoaTouchSystemColor", null);
				if (name != null)
					return NativeExtensions.GetSystemColor (name);
			}

			// Only the CMYK and deviceRGB cases reach this point with a colour space set.
			if (colorSpace != null)
				return UIKit.UIColor.FromCGColor (new CoreGraphics.CGColor (colorSpace, components));

			// Parse failures are logged rather than thrown, and give a transparent colour.
			LoggingService.LogError (string.Format ("Could not parse UIColor specified with the following data: '{0}'", elem.ToString ()));
			return UIKit.UIColor.Clear;
		}

		public static UIKit.UIFont ParseFont (ParseContext ctx)
		{
			return ParseFont (ctx.AsXElement);
		}

		public static UIKit.UIFontWeight ParseFontWeight (XElement elem)
		{
			var val = elem.AttributeOrDefault ("weight", null);
			// A missing or empty weight, or one that matches no enum member after Pascal-casing,
			// gives Regular.
			if (String.IsNullOrEmpty (val))
				return UIKit.UIFontWeight.Regular;
			
			val = val.ToPascalCase ();

			UIKit.UIFontWeight ret;
			if (!Enum.TryParse<UIKit.UIFontWeight> (val, out ret))
				return UIKit.UIFontWeight.Regular;

			return ret;
		}

		public static UIKit.UIFont ParseFont (XElement elem)
		{
			// A text style takes precedence over size and type. Legacy-UI applications get null,
			// and Headline1 and Headline2 are renamed to Headline and Subhead before the lookup.
			if (elem.Attribute ("style") != null) {
				if (NativeExtensions.ApplicationUsesLegacyUI)
					return null;

				string textStyle = (string)elem.Attribute ("style");
				switch (textStyle) {
				case "UICTFontTextStyleHeadline1":
					textStyle = "UICTFontTextStyleHeadline";
					break;
				case "UICTFontTextStyleHeadline2":
					textStyle = "UICTFontTextStyleSubhead";
					break;
				}
				return ServerTypeSystem.FromXmlFontStyle (textStyle);
			}

			var pointSize = elem.AttributeOrDefault ("pointSize", null);
			var size = elem.AttributeOrDefault ("size", null);

			// The size is chosen in order: pointSize as a number, then the size keywords, then
			// size as a number, then the system size with a logged error.
			nfloat actualSize;
			if (!String.IsNullOrEmpty (pointSize))
				actualSize = pointSize.ToDesignerFloat ();
			else if (!String.IsNullOrEmpty (size)) {
				switch (size) {
				case "button":
					actualSize = UIKit.UIFont.ButtonFontSize;
					break;
				case "label":
					actualSize = UIKit.UIFont.LabelFontSize;
					break;
				case "smallSystem":
					actualSize = UIKit.UIFont.SmallSystemFontSize;
					break;
				case "system":
					actualSize = UIKit.UIFont.SystemFontSize;
					break;
				default:
					// Every exception from converting the text is caught, so an unparsable size
					// falls back to the system size instead of failing the whole font.
					try {
						actualSize = size.ToDesignerFloat ();
					} catch {
						actualSize = UIKit.UIFont.SystemFontSize;
						LoggingService.LogError ("Font property 'size' has unsupported value of '{0}'. Ignoring this.", size);
					}
					break;
				}
			} else {
				LoggingService.LogError ("'{0}' did not specify a 'pointSize' or 'size' attribute. Using system default font size.", elem.Name.LocalName);
				actualSize = UIKit.UIFont.SystemFontSize;
			}

			UIKit.UIFontWeight weight = UIKit.UIFontWeight.Regular;

			// iOS8 added support for a specific weight within UIFont.SystemFontOfSize()
			if (ServerParser.AtLeastiOS82 || ServerParser.IsTVOS || ServerParser.IsWatchOS)
				weight = ParseFontWeight (elem);

			UIKit.UIFont font = null;
			bool useName = false;
			// system, boldSystem and italicSystem choose system fonts; any other type, or no type
			// at all, falls through to lookup by name.
			var type = elem.AttributeOrDefault ("type", null);
			if (type != null) {
				switch (type) {
				case "system":
					// Regular weight uses the single-argument overload; other weights pass the
					// weight explicitly.
					if (weight == UIKit.UIFontWeight.Regular) {
						font = UIKit.UIFont.SystemFontOfSize (actualSize);
					} else {
						font = UIKit.UIFont.SystemFontOfSize (actualSize, weight);
					}

					break;
				case "boldSystem":
					font = UIKit.UIFont.BoldSystemFontOfSize (actualSize);
					break;
				case "italicSystem":
					font = UIKit.UIFont.ItalicSystemFontOfSize (actualSize);
					break;
				default:
					useName = true;
					break;
				}
			} else {
				useName = true;
			}

			if (useName) {
				var fontName = elem.AttributeOrDefault ("name", null);
				if (fontName != null) {
					font = UIKit.UIFont.FromName (fontName, actualSize);
					// An unknown name, giving null or a zero handle, falls back to the system font
					// at the same size; a missing name throws NotImplementedException.
					if (font == null || font.Handle == IntPtr.Zero)
						font = UIKit.UIFont.SystemFontOfSize (actualSize);
				} else {
					throw new NotImplementedException (elem.ToString ());
				}
			}
			return font;
		}

		public static UIKit.UIViewAutoresizing ParseAutoresizingMask (ParseContext ctx)
		{
			XElement e = ctx.AsXElement;
			UIKit.UIViewAutoresizing ret = UIKit.UIViewAutoresizing.None;

			// Each attribute except "key" names one flag; its name is converted with XmlToEnum
			// even when its value is not YES, but only YES values are OR-ed in.
			foreach (var attr in e.Attributes ().Where (attr => attr.Name.LocalName != "key")) {
				var mask = ServerTypeSystem.XmlToEnum<UIKit.UIViewAutoresizing> (attr.Name.LocalName);

				 if (ParseBool (attr))
					ret |= mask;
			}
				
			return ret;
		}

		public static UIKit.UIRectEdge ParseRectEdge (ParseContext ctx)
		{
			XElement e = ctx.AsXElement;
			UIKit.UIRectEdge ret = UIKit.UIRectEdge.None;

			// Uses the same scheme as ParseAutoresizingMask, with the attribute names mapped to
			// UIRectEdge flags.
			foreach (var attr in e.Attributes ().Where (attr => attr.Name.LocalName != "key")) {
				var mask = ServerTypeSystem.XmlToEnum<UIKit.UIRectEdge> (attr.Name.LocalName);

				 if (ParseBool (attr))
					ret |= mask;
			}
				
			return ret;
		}

		public static UIKit.UIOffset ParseOffset (ParseContext ctx)
		{
			return ParseOffset (ctx.AsXElement);
		}

		public static UIKit.UIOffset ParseOffset (XElement e)
		{
			// A missing component defaults to 0.
			return new UIKit.UIOffset (
				e.AttributeOrDefault<float> ("horizontal", 0),
				e.AttributeOrDefault<float> ("vertical", 0));
		}

		public static UIKit.UIStringAttributes ParseTextAttributes (ParseContext ctx)
		{
			return ParseTextAttributes (ctx.AsXElement);
		}

		public static UIKit.UIStringAttributes ParseTextAttributes (XElement e)
		{
			// Only the keyed children that are present set properties; the rest stay unset.
			var ret = new UIKit.UIStringAttributes ();

			if (e.ElementByKey ("fontDescription") != null)
				ret.Font = ParseFont (e.ElementByKey ("fontDescription"));

			if (e.ElementByKey ("textColor") != null)
				ret.ForegroundColor = ParseColor (e.ElementByKey ("textColor"));

			if (e.ElementByKey ("textShadowColor") != null) {
				// The shadow is created on first need and then shared, so a shadow colour and a
				// shadow offset both end up on one NSShadow.
				if (ret.Shadow == null)
					ret.Shadow = new UIKit.NSShadow ();
				ret.Shadow.ShadowColor = ParseColor (e.ElementByKey ("textShadowColor"));
			}

			if (e.ElementByKey ("textShadowOffset") != null) {
				if (ret.Shadow == null)
					ret.Shadow = new UIKit.NSShadow ();
				var offset = ParseOffset (e.ElementByKey ("textShadowOffset"));
				// The horizontal and vertical parts become the width and height of the shadow
				// offset.
				ret.Shadow.ShadowOffset = new CoreGraphics.CGSize (offset.Horizontal, offset.Vertical);
			}


			return ret;
		}
	}
}
