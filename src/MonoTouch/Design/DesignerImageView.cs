/*
 * Stands in for a UIImageView in the designer and shows a drawn placeholder whenever neither a
 * user image nor animation images are set. The image the user set is stored apart from the image
 * actually displayed. Each image setter and each layout pass calls SetPlaceholderImageIfNecessary
 * to bring the displayed image back in line with it.
 */
using System;
using System.Drawing;

using Foundation;
using ObjCRuntime;
using UIKit;
using CoreGraphics;

using MonoTouch.Design.Server;

namespace MonoTouch.Design
{
    public class DesignerImageView : UIImageView, IPlaceholder
    {
        /// <summary>
        /// Holds only the image the user set. base.Image may instead hold the generated
        /// placeholder, so the two must not be confused.
        /// </summary>
        UIImage? userImage;
        
        /// <summary>
        /// Runs once for the type before any instance is used, passing the Objective-C "image"
        /// selector to NativeExtensions.RemoveOverride.
        /// </summary>
        static DesignerImageView ()
        {
            NativeExtensions.RemoveOverride (typeof (DesignerImageView), new Selector ("image"));
        }
        
        public DesignerImageView ()
        {

        }
        
        public Type? ActualType {
            get { return typeof (UIImageView); }
        }
        
        public object? ActualObject {
            get { return this; }
        }

        public override UIImage? Image {
            // Returns the user's image rather than base.Image, so callers see null instead of the
            // placeholder bitmap.
            get { return userImage; }
            set {
                userImage = value;
                SetPlaceholderImageIfNecessary ();
            }
        }
        
        public override UIImage[]? AnimationImages {
            get { return base.AnimationImages; }
            set {
                base.AnimationImages = value;
                SetPlaceholderImageIfNecessary ();
            }
        }
        
        public bool HasImage {
            // Animation images alone count as content. In that case the placeholder is replaced by
            // a null base.Image.
            get { return userImage is not null || AnimationImages is not null; }
        }
        
        public override CGSize IntrinsicContentSize {
            // With no content, neither dimension is reported, so the placeholder never imposes a
            // size on Auto Layout.
            get { return HasImage ? base.IntrinsicContentSize : new CGSize (NoIntrinsicMetric, NoIntrinsicMetric); }
        }
        
        public override void LayoutSubviews ()
        {
            base.LayoutSubviews ();
            // Redraws the placeholder at the current bounds, since its bitmap is sized to them.
            SetPlaceholderImageIfNecessary ();
        }
        
        void SetPlaceholderImageIfNecessary ()
        {
            if (HasImage) {
                base.Image = userImage;
            }
            else {
                var bounds = Bounds;
                
                // With empty bounds no placeholder is drawn, and any previously set base.Image
                // stays as it was.
                if (!bounds.IsEmpty)
                    base.Image = ImageResourceManager.DrawPlaceholder (bounds.Size);
            }
        }
    }
}
