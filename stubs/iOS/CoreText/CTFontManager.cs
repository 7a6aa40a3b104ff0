// Stand-in for the iOS platform: CTFontManager. A registered font becomes known to UIFont by its
// PostScript name, under its family name.
using System;
using CoreGraphics;
using Foundation;
using UIKit;

namespace CoreText
{
	public static class CTFontManager
	{
		public static bool RegisterGraphicsFont (CGFont font, out NSError error)
		{
			var registered = UIFont.Register (font.FamilyName ?? font.PostScriptName, font.PostScriptName);
			error = registered ? null : new NSError ("Could not register the CGFont '" + font.PostScriptName + "': a font with that name is already registered");
			return registered;
		}
	}
}
