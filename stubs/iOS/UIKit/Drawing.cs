// Stand-in for the iOS platform: UIKit drawing and text helpers (paths, string drawing, text attributes).
// Only filled rectangles reach the pixels; strings are measured with a plain per-character estimate.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UIBezierPath : NSObject
	{
		CGRect rect;

		public static UIBezierPath FromRect (CGRect rect) => new UIBezierPath { rect = rect };

		public nfloat LineWidth { get; set; }

		public void SetLineDash (nfloat [] values, nfloat phase)
		{
		}

		public void Fill () => UIGraphics.GetCurrentContext ()?.FillRect (rect);

		public void Stroke ()
		{
		}
	}

	public static class UIStringDrawing
	{
		// One line is 1.2 x the point size high; a character is about half the point size wide.
		public static CGSize StringSize (this NSString text, UIFont font)
		{
			return new CGSize (text.ToString ().Length * font.PointSize / 2, font.PointSize * 1.2f);
		}

		// Wraps into as many lines as the width allows, within the height.
		public static CGSize StringSize (this NSString text, UIFont font, CGSize constrainedToSize)
		{
			var size = StringSize (text, font);
			if (size.Width <= constrainedToSize.Width || constrainedToSize.Width <= 0)
				return size;
			var lines = Math.Ceiling ((double) (size.Width / constrainedToSize.Width));
			return new CGSize (constrainedToSize.Width, (nfloat) Math.Min (lines * (double) size.Height, (double) constrainedToSize.Height));
		}

		public static CGSize DrawString (this NSString text, CGPoint point, UIFont font) => StringSize (text, font);

		public static CGSize DrawString (this NSString text, CGPoint point, UIStringAttributes attributes)
		{
			return StringSize (text, attributes.Font ?? UIFont.SystemFontOfSize (UIFont.SystemFontSize));
		}
	}

	public class UIStringAttributes
	{
		public UIFont Font { get; set; }
		public UIColor ForegroundColor { get; set; }
		public NSShadow Shadow { get; set; }
	}

	public class NSShadow : NSObject
	{
		public UIColor ShadowColor { get; set; }
		public CGSize ShadowOffset { get; set; }
	}

	public class NSTextTab : NSObject
	{
		public NSTextTab (UITextAlignment alignment, nfloat location, NSDictionary options)
		{
			Alignment = alignment;
			Location = location;
		}

		public UITextAlignment Alignment { get; }
		public nfloat Location { get; }
	}

	public class NSMutableParagraphStyle : NSObject
	{
		public NSTextTab [] TabStops { get; set; }
		public UILineBreakMode LineBreakMode { get; set; }
	}
}
