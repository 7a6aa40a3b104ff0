// Stand-in for the iOS platform: UIFont. Fonts are names with a family and a size; the known names
// are the system fonts below and the fonts registered through CTFontManager.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIFont : NSObject
	{
		// PostScript name -> family name.
		static readonly Dictionary<string, string> families = new Dictionary<string, string> ();

		static UIFont ()
		{
			foreach (var family in new [] {
				".SF UI Text:.SFUIText,.SFUIText-UltraLight,.SFUIText-Thin,.SFUIText-Light,.SFUIText-Medium,.SFUIText-Semibold,.SFUIText-Bold,.SFUIText-Heavy,.SFUIText-Black,.SFUIText-Italic",
				"Helvetica:Helvetica,Helvetica-Bold,Helvetica-Oblique,Helvetica-BoldOblique",
				"Helvetica Neue:HelveticaNeue,HelveticaNeue-Light,HelveticaNeue-Medium,HelveticaNeue-Bold,HelveticaNeue-Italic",
				"Arial:ArialMT,Arial-BoldMT,Arial-ItalicMT,Arial-BoldItalicMT",
				"Courier:Courier,Courier-Bold,Courier-Oblique",
				"Times New Roman:TimesNewRomanPSMT,TimesNewRomanPS-BoldMT,TimesNewRomanPS-ItalicMT" }) {
				var parts = family.Split (':');
				foreach (var name in parts [1].Split (','))
					families [name] = parts [0];
			}
		}

		UIFont (string name, nfloat size)
		{
			Name = name;
			lock (families)
				FamilyName = families [name];
			PointSize = size;
		}

		// False when a font of that name is known already.
		internal static bool Register (string family, string name)
		{
			lock (families)
				return families.TryAdd (name, family);
		}

		public string Name { get; }

		public string FamilyName { get; }

		public nfloat PointSize { get; }

		public static nfloat ButtonFontSize => 18;
		public static nfloat LabelFontSize => 17;
		public static nfloat SmallSystemFontSize => 12;
		public static nfloat SystemFontSize => 14;

		/// <summary>
		/// Every size gets the text face here, while iOS 12 switches to the display face at 20
		/// points and above.
		/// </summary>
		public static UIFont SystemFontOfSize (nfloat size) => new UIFont (".SFUIText", size);

		public static UIFont SystemFontOfSize (nfloat size, UIFontWeight weight)
		{
			return weight == UIFontWeight.Regular ? SystemFontOfSize (size) : new UIFont (".SFUIText-" + weight, size);
		}

		public static UIFont BoldSystemFontOfSize (nfloat size) => new UIFont (".SFUIText-Bold", size);

		public static UIFont ItalicSystemFontOfSize (nfloat size) => new UIFont (".SFUIText-Italic", size);

		public static UIFont FromName (string name, nfloat size)
		{
			lock (families)
				return families.ContainsKey (name) ? new UIFont (name, size) : null;
		}

		public static string [] FontNamesForFamilyName (string familyName)
		{
			lock (families)
				return families.Where (f => f.Value == familyName).Select (f => f.Key).ToArray ();
		}

		// Dynamic type at the default content size.
		public static UIFont PreferredBody => SystemFontOfSize (17);
		public static UIFont PreferredCallout => SystemFontOfSize (16);
		public static UIFont PreferredCaption1 => SystemFontOfSize (12);
		public static UIFont PreferredCaption2 => SystemFontOfSize (11);
		public static UIFont PreferredFootnote => SystemFontOfSize (13);
		public static UIFont PreferredHeadline => SystemFontOfSize (17, UIFontWeight.Semibold);
		public static UIFont PreferredSubheadline => SystemFontOfSize (15);
		public static UIFont PreferredTitle1 => SystemFontOfSize (28);
		public static UIFont PreferredTitle2 => SystemFontOfSize (22);
		public static UIFont PreferredTitle3 => SystemFontOfSize (20);
	}
}
