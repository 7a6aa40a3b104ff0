/*
 * A designer stack view that shows a full-size "Stack View" placeholder while it has no real
 * children. The placeholder is filtered out of Subviews, so emptiness checks see only real views.
 * Each layout pass resizes it to the frame and hides it once a child exists.
 */
using System;
using CoreGraphics;
using ObjCRuntime;
using UIKit;
using System.Linq;

namespace MonoTouch.Design {
	[Introduced (PlatformName.iOS, 9, 0)]
	public class DesignerStackView : UIStackView, IPlaceholder {
		PlaceholderView placeholder;

		public DesignerStackView ()
		{
			placeholder = new PlaceholderView ("Stack View", PlaceholderStyle.CenterView, ActualType, ActualObject);
			placeholder.Opaque = true;
			this.AddSubview (placeholder);
		}

		public Type ActualType => typeof (UIStackView);

		public object ActualObject => this;

		bool HasSubviews => Subviews.Length > 0;

		/// <summary>
		/// Filtering by Except means a view holding only the placeholder reports zero subviews.
		/// </summary>
		public override UIView [] Subviews => base.Subviews.Except (placeholder).ToArray ();

		public override void LayoutIfNeeded ()
		{
			base.LayoutIfNeeded ();

			placeholder.Frame = new CGRect (0, 0, Frame.Width, Frame.Height);
			placeholder.Hidden = Subviews.Length > 0;
		}

		public override void LayoutSubviews ()
		{
			base.LayoutSubviews ();

			placeholder.Frame = new CGRect (0, 0, Frame.Width, Frame.Height);
			placeholder.Hidden = Subviews.Length > 0;
		}
	}
}
