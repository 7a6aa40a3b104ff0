/*
 * Draws a labelled placeholder box that stands in for a view or view controller in the designer.
 * The PlaceholderStyle flags pick the fill colours, whether an inset legacy border is drawn, and
 * how the main label is vertically centred. The labels are positioned by hand in LayoutSubviews
 * after SetLabel sizes their height. The static DrawPlaceholderBackground helpers are also used by
 * other designer views to paint the same fill and double border.
 */
using System;
using System.Diagnostics;
using System.Drawing;

using Foundation;
using UIKit;
using CoreGraphics;

namespace MonoTouch.Design
{
    public class PlaceholderView : UIView, IPlaceholder
    {
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        PlaceholderStyle style;

        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        bool fadeBackground;
        
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        UILabel? subtextLabel;
        
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        UILabel? textLabel;
        
        Type? actualType;
        object? actualObject;
        
        public PlaceholderView(string text, PlaceholderStyle style, Type? actualType = null, object? actualObject = null)
            : this(text, null, style, actualType, actualObject)
        {
        }

        public PlaceholderView(string text, string? subtext, PlaceholderStyle style, Type? actualType = null, object? actualObject = null)
            : base(UIScreen.MainScreen.Bounds)
        {
            // Rejects nesting: a placeholder cannot stand in for another placeholder, whether
            // given as the object or as the type.
            if (actualObject is PlaceholderView || actualType == typeof(PlaceholderView))
                throw new ArgumentException("Cannot create PlaceholderView for a PlaceholderView");
            
            Style = style;
            
            AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
            // Subviews are not autoresized because LayoutSubviews computes the label frames
            // itself.
            AutosizesSubviews = false;
            ClipsToBounds = true;
            
            TextLabel = new UILabel () { Text = text };
            AddSubview (TextLabel);
            
            // The subtitle label exists only for non-empty subtext. Otherwise SubtextLabel stays
            // null, which LayoutSubviews and ToString both check.
            if (!string.IsNullOrEmpty (subtext)) {
                SubtextLabel = new UILabel () { Text = subtext };
                AddSubview (SubtextLabel);
            }
            
            this.actualType = actualType;
            this.actualObject = actualObject;
        }

        public PlaceholderStyle Style {
            get { return style; }
            set { style = value; }
        }
        
        public Type? ActualType {
            get { return actualType; }
        }
        
        public object? ActualObject {
            get { return actualObject; }
        }
        
        public bool FadeBackground {
            get { return fadeBackground; }
            set { fadeBackground = value; }
        }

        UILabel? SubtextLabel {
            get { return subtextLabel; }
            set { subtextLabel = value; }
        }
        
        UILabel? TextLabel {
            get { return textLabel; }
            set { textLabel = value; }
        }

        public override void Draw(CoreGraphics.CGRect rect)
        {
            var bounds = Bounds;
            
            var ctx = UIGraphics.GetCurrentContext();
            if (ctx == null)
                return;
            
            // Inset style paints the view-controller colours. On legacy UI it also strokes a
            // 10-point black frame around bounds grown by 10 on each side, twice, with shadows
            // offset in opposite directions.
            if (Style.HasFlag (PlaceholderStyle.Inset)) {
                var fillColor = Style.HasFlag (PlaceholderStyle.Error)
                              ? SharedStyles.ViewControllerErrorPlaceholderBackground.ToCGColor ()
                              : SharedStyles.ViewControllerPlaceholderBackground.ToCGColor ();
                
                ctx.SetFillColor (fillColor);
                ctx.FillRect (bounds);
                
                if (NativeExtensions.ApplicationUsesLegacyUI) {
                    var strokeColor = new CGColor (CGColorSpace.CreateGenericRgb (), new nfloat[] { 0, 0, 0, 1 });
                    
                    ctx.SetStrokeColor (strokeColor);
                    ctx.SetLineWidth (10);
                    
                    bounds.Inflate (10, 10);
                    ctx.SetShadow (new SizeF (6, 6), 10, null);
                    ctx.StrokeRect (bounds);
                    ctx.SetShadow (new SizeF (-6, -6), 10, null);
                    ctx.StrokeRect (bounds);
                }
            }
            else {
                if (Style.HasFlag (PlaceholderStyle.Error))
                    DrawPlaceholderBackground (ctx, bounds, SharedStyles.ViewErrorPlaceholderBackground, FadeBackground);
                else
                    DrawPlaceholderBackground (ctx, bounds, FadeBackground);
            }
        }

        public override void LayoutSubviews()
        {
            base.LayoutSubviews ();
                        
            bool inset = Style.HasFlag (PlaceholderStyle.Inset);
            // Inset placeholders get a 28-point title and all others a 14-point title.
            nfloat pointSize = inset ? 28 : 14;
            
            var color = inset ? SharedStyles.ViewControllerPlaceholderText.ToUIColor () : SharedStyles.ViewPlaceholderText.ToUIColor ();
            SetLabel (TextLabel, UIFont.BoldSystemFontOfSize (pointSize), color);
            
            // SetLabel left the frame at zero width with only the text height. The width spans the
            // whole view here, and the centred y is replaced by one of the branches below.
            var f = TextLabel.Frame;
            f = new CGRect (
                0,
                (int)((Frame.Height - f.Height) / 2),
                Frame.Width,
                f.Height
            );
            
            if (Style.HasFlag (PlaceholderStyle.CenterViewController)) {
                // Aligns the label with the middle of the key window. For example, with a window
                // height of 800, a view at Y 100 inside a superview at Y 20, and a label height of
                // 20, y is 400 − 120 = 280 and the label top is 270.
                nfloat yOffset = CalculateYOffset (this);
                nfloat maxY = UIApplication.SharedApplication.KeyWindow.Frame.Height / 2;
                nfloat y = maxY - yOffset;

                f = new CGRect (
                    f.X,
                    (int)(y - f.Height / 2),
                    f.Width,
                    f.Height
                );

            }
            else {
                // With no centring flag, centerY stays 0, so the label's centre sits on the view's
                // top edge.
                nfloat centerY = 0;

                if (Style.HasFlag (PlaceholderStyle.CenterView))
                    centerY = Frame.Height / 2;
                else if (Style.HasFlag (PlaceholderStyle.CenterSuperview))
                    centerY = Superview.Frame.Height / 2 - Frame.Y;
                
                f = new CGRect (
                    f.X,
                    (int)(centerY - f.Height / 2),
                    f.Width,
                    f.Height
                );
            }
            
            TextLabel.Frame = f;

            if (SubtextLabel != null) {
                pointSize = 14;
                color = inset ? SharedStyles.ViewControllerPlaceholderText.ToUIColor () : SharedStyles.ViewPlaceholderText.ToUIColor ();
                SetLabel (SubtextLabel, UIFont.ItalicSystemFontOfSize (pointSize), color);
                
                // Places the italic 14-point subtitle 5 points below the title, at full width.
                SubtextLabel.Frame = new CGRect (
                    0,
                    TextLabel.Frame.Bottom + 5,
                    Frame.Width,
                    SubtextLabel.Frame.Height
                );
            }
        }
        
        /// <summary>
        /// Sums Frame.Y for the view and every ancestor up to the root, using frames only and
        /// ignoring any bounds origin such as a scroll offset.
        /// </summary>
        static nfloat CalculateYOffset (UIView view)
        {
            nfloat y = 0;
            UIView? current = view;
            
            do {
                y += view.Frame.Y;
                current = view.Superview;
                view = current;
            }
            while (current != null);
            
            return y;
        }
        
        static void SetLabel (UILabel label, UIFont font, UIColor color)
        {
            // Only the height is measured, from the text in the given font. Callers must set the
            // width themselves.
            var height = new NSString (label.Text).GetStringSize (font).Height;
            
            label.Frame = new CGRect (0, 0, 0, height);
            label.Font = font;
            label.TextAlignment = UITextAlignment.Center;
            label.AdjustsFontSizeToFitWidth = true;
            label.TextColor = color;
            // Transparent so the placeholder fill drawn in Draw shows behind the text.
            label.Opaque = false;
            label.BackgroundColor = UIColor.Clear;
        }
        
        public override string ToString ()
        {
            return string.Format ("[PlaceholderView: Style={0}, ActualType={1}: \"{2}\", \"{3}\"]", Style, ActualType, TextLabel.Text, SubtextLabel?.Text ?? "");
        }
        
        public static void DrawPlaceholderBackground (CGContext ctx, CGRect bounds, bool fadeBackground = false)
        {
            DrawPlaceholderBackground (ctx, bounds, SharedStyles.ViewPlaceholderBackground, fadeBackground);
        }
        
        public static void DrawPlaceholderBackground (CGContext ctx, CGRect bounds, Tuple<float, float, float, float> background, bool fadeBackground = false)
        {
            // Fading replaces the colour's alpha with 0.25.
            if (fadeBackground)
                background = SharedStyles.WithAlpha (background, 0.25f);
            
            var bg = background.ToCGColor ();
            
            ctx.SetFillColor (bg);
            ctx.FillRect (bounds);
            
            ctx.SetStrokeColor (SharedStyles.ViewPlaceholderOuterBorder.ToCGColor ());
            // The outer border follows bounds, and the inner border follows bounds inset by 1
            // point on each side, both 1 point wide.
            ctx.StrokeRectWithWidth (bounds, 1f);
            
            ctx.SetStrokeColor (SharedStyles.ViewPlaceholderInnerBorder.ToCGColor ());
            ctx.StrokeRectWithWidth (bounds.Inset (1, 1), 1f);
        }
    }
}
