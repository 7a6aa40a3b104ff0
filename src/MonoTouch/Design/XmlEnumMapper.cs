/*
 * Translates enum values between design-document XML names and .NET enum members in both
 * directions. A hand-built table covers XML names that differ from member names, and the static
 * constructor derives the reverse table from it, so lookups in either direction agree. Names
 * missing from the tables fall back to changing the case of the first letter. Line-break modes use
 * their own paragraph-style names, checked before either path.
 */
using System;
using System.Linq;
using CoreGraphics;
using System.Collections.Generic;
using XmlEnumValue = System.Tuple<System.Type, string>;

namespace MonoTouch.Design {
	public static class XmlEnumMapper {
		/// <summary>
		/// Reverse of XmlToEnumMap: (enum type, member name) to XML name, filled by the static
		/// constructor.
		/// </summary>
		static readonly Dictionary<XmlEnumValue, string> EnumToXmlMap = new Dictionary<XmlEnumValue, string> ();
		/// <summary>
		/// (enum type, XML name) to the member name passed to Enum.Parse.
		/// </summary>
		static readonly Dictionary<XmlEnumValue, string> XmlToEnumMap;

		static XmlEnumMapper ()
		{
			XmlToEnumMap = CreateXmlToEnumMap ();

			// Dictionary.Add throws on a repeated key, so no two XML names may map to the same
			// member of one enum type; a repeat would make the type initializer fail.
			foreach (var entry in XmlToEnumMap)
				EnumToXmlMap.Add (Tuple.Create (entry.Key.Item1, entry.Value), entry.Key.Item2);
		}

		/// <summary>
		/// Covers XML names the first-letter fallback cannot produce, e.g. "URL" stays "URL" but
		/// the member is Url, and "flexibleMinX" corresponds to FlexibleLeftMargin.
		/// </summary>
		static Dictionary<XmlEnumValue, string> CreateXmlToEnumMap ()
		{
			var map = new Dictionary<XmlEnumValue, string> ();

			map.Add (Tuple.Create (typeof (UIKit.UITableViewCellSeparatorStyle), "default"), UIKit.UITableViewCellSeparatorStyle.SingleLine.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIStatusBarStyle), "blackTranslucent"), UIKit.UIStatusBarStyle.BlackTranslucent.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIStatusBarStyle), "blackOpaque"), UIKit.UIStatusBarStyle.BlackOpaque.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIStatusBarStyle), "lightContent"), "LightContent");
			map.Add (Tuple.Create (typeof (UIKit.UITableViewCellStyle), "IBUITableViewCellStyleDefault"), UIKit.UITableViewCellStyle.Default.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UITableViewCellStyle), "IBUITableViewCellStyleSubtitle"), UIKit.UITableViewCellStyle.Subtitle.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UITableViewCellStyle), "IBUITableViewCellStyleValue1"), UIKit.UITableViewCellStyle.Value1.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UITableViewCellStyle), "IBUITableViewCellStyleValue2"), UIKit.UITableViewCellStyle.Value2.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "flexibleMinX"), UIKit.UIViewAutoresizing.FlexibleLeftMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "flexibleMaxX"), UIKit.UIViewAutoresizing.FlexibleRightMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "flexibleMinY"), UIKit.UIViewAutoresizing.FlexibleTopMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "flexibleMaxY"), UIKit.UIViewAutoresizing.FlexibleBottomMargin.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "heightSizable"), UIKit.UIViewAutoresizing.FlexibleHeight.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewAutoresizing), "widthSizable"), UIKit.UIViewAutoresizing.FlexibleWidth.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewContentMode), "TopLeft"), UIKit.UIViewContentMode.TopLeft.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewContentMode), "TopRight"), UIKit.UIViewContentMode.TopRight.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewContentMode), "BottomLeft"), UIKit.UIViewContentMode.BottomLeft.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIViewContentMode), "BottomRight"), UIKit.UIViewContentMode.BottomRight.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIKeyboardType), "alphabet"), UIKit.UIKeyboardType.ASCIICapable.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIKeyboardType), "URL"), UIKit.UIKeyboardType.Url.ToString ());
			map.Add (Tuple.Create (typeof (FormFactor), "iOS.CocoaTouch"), "Phone");
			map.Add (Tuple.Create (typeof (FormFactor), "iOS.CocoaTouch.iPad"), "Pad");
			map.Add (Tuple.Create (typeof (UIKit.UIControlState), "disabled"), UIKit.UIControlState.Disabled.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIControlState), "highlighted"), UIKit.UIControlState.Highlighted.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIControlState), "normal"), UIKit.UIControlState.Normal.ToString ());
			map.Add (Tuple.Create (typeof (UIKit.UIControlState), "selected"), UIKit.UIControlState.Selected.ToString ());
			// Numeric names need entries: without them "16" would reach Enum.Parse unchanged and
			// be read as the underlying value 16, not the Format16 member.
			map.Add (Tuple.Create (typeof (GLKit.GLKViewDrawableDepthFormat), "16"), GLKit.GLKViewDrawableDepthFormat.Format16.ToString ());
			map.Add (Tuple.Create (typeof (GLKit.GLKViewDrawableDepthFormat), "24"), GLKit.GLKViewDrawableDepthFormat.Format24.ToString ());
			map.Add (Tuple.Create (typeof (GLKit.GLKViewDrawableMultisample), "4X"), GLKit.GLKViewDrawableMultisample.Sample4x.ToString ());
			map.Add (Tuple.Create (typeof (GLKit.GLKViewDrawableStencilFormat), "none"), GLKit.GLKViewDrawableStencilFormat.FormatNone.ToString ());
			map.Add (Tuple.Create (typeof (GLKit.GLKViewDrawableStencilFormat), "8"), GLKit.GLKViewDrawableStencilFormat.Format8.ToString ());
			map.Add (Tuple.Create (typeof (AVFoundation.AVLayerVideoGravity), "AVLayerVideoGravityResize"), AVFoundation.AVLayerVideoGravity.Resize.ToString ());
			map.Add (Tuple.Create (typeof (AVFoundation.AVLayerVideoGravity), "AVLayerVideoGravityResizeAspect"), AVFoundation.AVLayerVideoGravity.ResizeAspect.ToString ());
			map.Add (Tuple.Create (typeof (AVFoundation.AVLayerVideoGravity), "AVLayerVideoGravityResizeAspectFill"), AVFoundation.AVLayerVideoGravity.ResizeAspectFill.ToString ());

			return map;
		}

		/// <summary>
		/// Looks the pair up in the table first, then falls back to capitalising the first letter,
		/// e.g. "scaleToFill" parses as ScaleToFill. Enum.Parse is case-sensitive here, so any
		/// other casing mismatch throws; failures are written to the console and rethrown
		/// unchanged.
		/// </summary>
		public static object XmlToEnum (Type enumType, string value)
		{
			try {
				string name;
				if (XmlToEnumMap.TryGetValue (Tuple.Create (enumType, value), out name))
					return Enum.Parse (enumType, name);

				return Enum.Parse (enumType, FromXmlCasing (value));
			} catch (Exception e) {
				Console.WriteLine (e);
				throw;
			}
		}

		/// <summary>
		/// Paragraph-style XML names for line breaking differ from the general table, so they are
		/// matched here first; other values take the usual XmlToEnum path.
		/// </summary>
		public static UIKit.UILineBreakMode LineBreakEnumFromParagraphStyle (string value)
		{
			switch (value) {
			case "wordWrapping":
				return UIKit.UILineBreakMode.WordWrap;
			case "truncatingHead":
				return UIKit.UILineBreakMode.HeadTruncation;
			case "truncatingMiddle":
				return UIKit.UILineBreakMode.MiddleTruncation;
			case "truncatingTail":
				return UIKit.UILineBreakMode.TailTruncation;
			case "clipping":
				return UIKit.UILineBreakMode.Clip;
			case "charWrapping":
				return UIKit.UILineBreakMode.CharacterWrap;
			}

			return XmlToEnum<UIKit.UILineBreakMode> (value);
		}

		/// <summary>
		/// Inverse of LineBreakEnumFromParagraphStyle; values outside the six cases fall back to
		/// EnumToXml.
		/// </summary>
		public static string ParagraphStyleLineBreakEnumToXml (UIKit.UILineBreakMode value)
		{
			switch (value) {
			case UIKit.UILineBreakMode.WordWrap:
				return "wordWrapping";
			case UIKit.UILineBreakMode.HeadTruncation:
				return "truncatingHead";
			case UIKit.UILineBreakMode.MiddleTruncation:
				return "truncatingMiddle";
			case UIKit.UILineBreakMode.TailTruncation:
				return "truncatingTail";
			case UIKit.UILineBreakMode.Clip:
				return "clipping";
			case UIKit.UILineBreakMode.CharacterWrap:
				return "charWrapping";
			}

			return EnumToXml (value);
		}

		public static T XmlToEnum<T> (string value)
		{
			return (T)XmlToEnum (typeof (T), value);
		}

		/// <summary>
		/// Keys on the value's runtime enum type and member name, e.g. UIKeyboardType.Url finds
		/// "URL" in the table, while UIViewContentMode.ScaleToFill is absent and becomes
		/// "scaleToFill".
		/// </summary>
		public static string EnumToXml (Enum value)
		{
			string xml;

			// Try to find a quick match from the map
			if (EnumToXmlMap.TryGetValue (Tuple.Create (value.GetType (), value.ToString ()), out xml))
				return xml;

			// Attempt to create correct casing from a title case
			return ToXmlCasing (value.ToString ());
		}

		/// <summary>
		/// Lowercases only the first character; name must be non-empty, since name[0] throws on an
		/// empty string.
		/// </summary>
		public static string ToXmlCasing (string name)
		{
			return name[0].ToString ().ToLowerInvariant () + name.Substring (1);
		}

		/// <summary>
		/// Uppercases only the first character, e.g. "topLeft" becomes "TopLeft"; like ToXmlCasing
		/// it needs a non-empty name.
		/// </summary>
		public static string FromXmlCasing (string name)
		{
			return name[0].ToString ().ToUpperInvariant () + name.Substring (1);
		}
	}
}
