/*
 * Stands in for a UIScrollView in the designer. It draws the shared placeholder background and a
 * centred white "Scroll View" caption. The background is drawn differently when the scroll view
 * holds real content.
 */
using System;
using CoreGraphics;
using UIKit;

namespace MonoTouch.Design
{
    public class DesignerScrollView : UIKit.UIScrollView, IPlaceholder
    {
        /// <summary>
        /// Records the requested opacity without passing it on, so base.Opaque stays false and the
        /// placeholder background can be translucent.
        /// </summary>
        bool opaque = false;
        
        public DesignerScrollView () => base.Opaque = false;
        
        public Type? ActualType {
            get { return typeof (UIScrollView); }
        }
        
        public object? ActualObject {
            get { return this; }
        }
        
        public override bool Opaque {
            get { return opaque; }
            set {
                opaque = value;
            }
        }

        public override void Draw(CoreGraphics.CGRect rect)
        {
            // On iOS 7 or later, the shown scroll indicators are counted as subviews that are not
            // content. For example, with both indicators visible the count is 2, so 3 subviews
            // mean hasContent is true.
            int indicatorCount = ServerParser.AtLeastiOS7 ? (ShowsHorizontalScrollIndicator ? 1 : 0) + (ShowsVerticalScrollIndicator ? 1 : 0) : 0;
            bool hasContent = Subviews.Length > indicatorCount;
            
            var bounds = Bounds.ToRectangleF ();
    
            var ctx = UIGraphics.GetCurrentContext ();
            if (ctx != null) {
                ctx.SaveState ();
                PlaceholderView.DrawPlaceholderBackground (ctx, bounds, hasContent);
                ctx.RestoreState ();
            }
            
            var text = new Foundation.NSString ("Scroll View");
            const float fontSize = 14;
            UIFont font = UIFont.BoldSystemFontOfSize(fontSize);
            CGSize stringSize = text.GetStringSize(font);
    
            UIColor.White.SetColor ();
            // Centres the text by subtracting half its measured size from the bounds centre. For
            // example, a 100×17 string in a 320×480 view starts at (110, 231.5).
            text.DrawStringExtension(new CGPoint(bounds.Center().X - stringSize.Width / 2, bounds.Center().Y - stringSize.Height / 2), font);

        }
    }
}
