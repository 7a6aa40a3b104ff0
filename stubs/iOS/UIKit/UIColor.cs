// Stand-in for the iOS platform: UIColor. The system colours answer their Objective-C class
// selectors (through MessagingCompat) and remember their name (_systemColorName).
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	/// <summary>
	/// Wraps a CGColor made from device RGB or gray components, and hands it out again through
	/// GetRGBA or as the current graphics context's fill and stroke colour; SetColor sets both, and
	/// with no current context nothing is set.
	/// </summary>
	public class UIColor : NSObject
	{
		string systemName;

		public UIColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
			: this (new CGColor (CGColorSpace.CreateDeviceRGB (), new [] { red, green, blue, alpha }))
		{
		}

		UIColor (CGColor color)
		{
			CGColor = color;
		}

		static UIColor System (string name, UIColor color)
		{
			color.systemName = name;
			return color;
		}

		[Export ("blackColor")] public static UIColor Black { get; } = System ("blackColor", FromWhiteAlpha (0, 1));
		[Export ("whiteColor")] public static UIColor White { get; } = System ("whiteColor", FromWhiteAlpha (1, 1));
		[Export ("clearColor")] public static UIColor Clear { get; } = System ("clearColor", FromWhiteAlpha (0, 0));
		[Export ("darkGrayColor")] public static UIColor DarkGray { get; } = System ("darkGrayColor", FromWhiteAlpha (1 / 3f, 1));
		[Export ("lightGrayColor")] public static UIColor LightGray { get; } = System ("lightGrayColor", FromWhiteAlpha (2 / 3f, 1));
		[Export ("darkTextColor")] public static UIColor DarkTextColor { get; } = System ("darkTextColor", FromWhiteAlpha (0, 1));
		[Export ("lightTextColor")] public static UIColor LightTextColor { get; } = System ("lightTextColor", FromWhiteAlpha (1, 0.6f));
		[Export ("groupTableViewBackgroundColor")] public static UIColor GroupTableViewBackgroundColor { get; } = System ("groupTableViewBackgroundColor", FromRGB (0.937f, 0.937f, 0.957f));
		// Named by the designer's predefined colours (SessionController); no C# member on iOS.
		[Export ("tableCellGroupedBackgroundColor")] static UIColor TableCellGroupedBackgroundColor { get; } = System ("tableCellGroupedBackgroundColor", FromWhiteAlpha (1, 1));
		[Export ("scrollViewTexturedBackgroundColor")] static UIColor ScrollViewTexturedBackgroundColor { get; } = System ("scrollViewTexturedBackgroundColor", FromRGB (0.43f, 0.44f, 0.47f));
		[Export ("viewFlipsideBackgroundColor")] static UIColor ViewFlipsideBackgroundColor { get; } = System ("viewFlipsideBackgroundColor", FromRGB (0.09f, 0.09f, 0.11f));

		[Export ("_systemColorName")]
		NSString SystemColorName => systemName == null ? null : new NSString (systemName);

		public static UIColor FromRGBA (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new UIColor (red, green, blue, alpha);

		public static UIColor FromRGB (nfloat red, nfloat green, nfloat blue) => new UIColor (red, green, blue, 1);

		public static UIColor FromWhiteAlpha (nfloat white, nfloat alpha) => new UIColor (new CGColor (CGColorSpace.Gray, new [] { white, alpha }));

		public static UIColor FromCGColor (CGColor color) => new UIColor (color);

		public CGColor CGColor { get; }

		public void GetRGBA (out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
		{
			var c = CGColor.Rgba;
			red = c [0];
			green = c [1];
			blue = c [2];
			alpha = c [3];
		}

		public void SetColor ()
		{
			SetFill ();
			SetStroke ();
		}

		public void SetFill () => UIGraphics.GetCurrentContext ()?.SetFillColor (CGColor);

		public void SetStroke () => UIGraphics.GetCurrentContext ()?.SetStrokeColor (CGColor);

	}
}
