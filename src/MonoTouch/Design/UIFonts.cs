/*
 * Exposes UIKit's standard font sizes for buttons, labels and system text as static properties
 * that return the UIFont values unchanged.
 */
using UIKit;
using CoreGraphics;

namespace MonoTouch.Design {
	public static class UIFonts {
		public static nfloat ButtonFontSize {
			get {
				return UIFont.ButtonFontSize;
			}
		}

		public static nfloat LabelFontSize {
			get {
				return UIFont.LabelFontSize;
			}
		}

		public static nfloat SmallSystemFontSize {
			get {
				return UIFont.SmallSystemFontSize;
			}
		}

		public static nfloat SystemFontSize {
			get {
				return UIFont.SystemFontSize;
			}
		}
	}
}
