// Stand-in for the iOS platform: CALayer, the drawing side of a view.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		// Set by the view that owns the layer (UIKit.UIView): draws the view's hierarchy into the context.
		internal Action<CGContext> Render;

		public CGColor BorderColor { get; set; }

		public nfloat BorderWidth { get; set; }

		public nfloat CornerRadius { get; set; }

		public void RenderInContext (CGContext ctx) => Render?.Invoke (ctx);
	}
}
