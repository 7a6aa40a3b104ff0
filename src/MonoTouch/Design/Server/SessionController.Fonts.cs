/*
 * The other half of SessionController: the session's font library, made on first use from the
 * system font and its bold and italic forms. User fonts are added as they are posted.
 */
using UIKit;

using TouchUnit.Bindings;

namespace MonoTouch.Design.Server {
	public partial class SessionController {
		public FontLibrary FontLibrary {
			get {
				if (cachedFonts == null) {
					var devices = new [] { PlatformInfo.Host.Name.ToDeviceFamily () };
					var size = UIFont.SystemFontSize;
					cachedFonts = new FontLibrary {
						SystemFonts = new [] {
							CreateFontInfo ("System", UIFont.SystemFontOfSize (size), devices),
							CreateFontInfo ("System Bold", UIFont.BoldSystemFontOfSize (size), devices),
							CreateFontInfo ("System Italic", UIFont.ItalicSystemFontOfSize (size), devices)
						}
					};
				}
				return cachedFonts;
			}
		}
	}
}
