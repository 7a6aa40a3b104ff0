/*
 * Wraps a GLKView so the designer shows a PlaceholderView over it, reporting GLKView as the actual
 * type and itself as the actual object.
 */
using System;
using Foundation;
using UIKit;
using CoreGraphics;
using GLKit;

namespace MonoTouch.Design
{
    public class GLKPlaceholderView : GLKView, IPlaceholder
    {
        PlaceholderView placeholder;
        
        public GLKPlaceholderView(string text, PlaceholderStyle style)
        {
            placeholder = new PlaceholderView(text, style, typeof(GLKView), this);
            AddSubview(placeholder);
        }

        public Type? ActualType {
            get { return placeholder.ActualType; }
        }
        
        public object? ActualObject {
            get { return placeholder.ActualObject; }
        }
        
        public override void LayoutSubviews()
        {
            base.LayoutSubviews();
            // Stretches the placeholder to the current bounds on every layout pass.
            placeholder.Frame = Bounds;
        }
    }
}
