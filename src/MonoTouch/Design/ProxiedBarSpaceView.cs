/*
 * Draws designer glyphs for bar spaces. The base view strokes a dark gray dashed line across its
 * vertical middle between inset borders. FixedSpaceView adds a solid block at each end, and
 * FlexibleSpaceView adds an arrowhead pointing outward at each end.
 */
using System;
using CoreGraphics;
using UIKit;

namespace MonoTouch.Design
{
	public class ProxiedBarSpaceView : UIView
	{
		protected readonly int Border = 2;
		protected readonly int DashLength = 5;
		protected readonly int LineWidth = 4;

		protected CGColor LineColor { get { return UIColor.DarkGray.CGColor; } }

		/// <summary>
		/// Borders sit 2 points inside the bounds, e.g. a width of 100 gives LeftBorder 2 and
		/// RightBorder 98.
		/// </summary>
		public int LeftBorder { get { return (int)(Bounds.Left + Border); } }
		public int RightBorder { get { return (int)(Bounds.Right - Border); } }

		/// <summary>
		/// Truncated to an int, e.g. a height of 45 gives 22.
		/// </summary>
		protected int MiddleVertical { get { return (int)((Bounds.Height) / 2); } }

		public ProxiedBarSpaceView ()
		{
			BackgroundColor = UIColor.Clear;
		}

		public override void Draw (CGRect rect)
		{
			base.Draw (rect);

			using (CGContext context = UIGraphics.GetCurrentContext ()) {
				context.SaveState ();
				context.SetStrokeColor (LineColor);
				// Dashes and gaps are both 5 long, starting at phase 0.
				context.SetLineDash (0, new nfloat[] { DashLength, DashLength });
				context.SetLineWidth (LineWidth);
				context.BeginPath ();
				// The line is inset a further LineWidth from each border, so width 100 strokes
				// from 6 to 94.
				context.MoveTo (LeftBorder + LineWidth, MiddleVertical);
				context.AddLineToPoint (RightBorder - LineWidth, MiddleVertical);
				context.StrokePath ();
				context.RestoreState ();
			}
		}
	}

	public class FixedSpaceView : ProxiedBarSpaceView
	{
		/// <summary>
		/// Blocks are 4 wide and 8 high; each rectangle spans 2 × BlockHeight, e.g. middle 22 fills
		/// y 14 to 30.
		/// </summary>
		int BlockHeight { get { return BlockWidth * 2; } }
		int BlockWidth { get { return LineWidth; } }

		public override void Draw (CGRect rect)
		{
			// The dashed line is drawn first, so the end blocks paint over it.
			base.Draw (rect);

			using (CGContext context = UIGraphics.GetCurrentContext ()) {
				context.SaveState ();
				context.SetFillColor (LineColor);
				context.SetLineWidth (LineWidth);
				context.SaveState ();
				context.FillRect (new System.Drawing.RectangleF (LeftBorder, MiddleVertical - BlockHeight, BlockWidth, BlockHeight * 2));
				context.RestoreState ();
				context.SaveState ();
				context.FillRect (new System.Drawing.RectangleF (RightBorder - BlockWidth, MiddleVertical - BlockHeight, BlockWidth, BlockHeight * 2));
				context.RestoreState ();
				context.RestoreState ();
			}
		}
	}

	public class FlexibleSpaceView : ProxiedBarSpaceView
	{
		/// <summary>
		/// Each arrowhead is a triangle whose tip touches the border and whose base lies 8 inward,
		/// spanning 8 above and below the middle.
		/// </summary>
		int ArrowSize { get { return LineWidth * 2; } }

		public override void Draw (CGRect rect)
		{
			base.Draw (rect);

			using (CGContext context = UIGraphics.GetCurrentContext ()) {
				context.SaveState ();
				context.SetFillColor (LineColor);
				context.SetLineWidth (LineWidth);
				context.SaveState ();
				context.BeginPath ();
				context.MoveTo (LeftBorder, MiddleVertical);
				context.AddLineToPoint (LeftBorder + ArrowSize, MiddleVertical - ArrowSize);
				context.AddLineToPoint (LeftBorder + ArrowSize, MiddleVertical + ArrowSize);
				context.AddLineToPoint (LeftBorder, MiddleVertical);
				context.FillPath ();
				context.RestoreState ();
				context.SaveState ();
				context.BeginPath ();
				context.MoveTo (RightBorder, MiddleVertical);
				context.AddLineToPoint (RightBorder - ArrowSize, MiddleVertical - ArrowSize);
				context.AddLineToPoint (RightBorder - ArrowSize, MiddleVertical + ArrowSize);
				context.AddLineToPoint (RightBorder, MiddleVertical);
				context.FillPath ();
				context.RestoreState ();
				context.RestoreState ();
			}
		}
	}
}
