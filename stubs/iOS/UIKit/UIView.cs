// Stand-in for the iOS platform: UIView. A view holds what it is given (frame, subviews, constraints,
// colours); there is no constraint solver. Layout runs LayoutSubviews where a view needs it and reports
// the one conflict it knows: two required constraints pinning one attribute of one view to two constants.
// Drawing fills each visible view's frame with its background colour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	[Register ("UIView")]
	public unsafe class UIView : NSObject
	{
		// The two methods the program swizzles run through the method table.
		static readonly IntPtr intrinsicContentSize = MethodTable.Register (typeof (UIView), "intrinsicContentSize",
			(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, CGSize>) &NoIntrinsicSize);
		static readonly IntPtr willBreakConstraint = MethodTable.Register (typeof (UIView), "engine:willBreakConstraint:dueToMutuallyExclusiveConstraints:",
			(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, void>) &WillBreakConstraint);

		public static readonly nfloat NoIntrinsicMetric = -1;

		readonly List<UIView> subviews = new List<UIView> ();
		readonly List<NSLayoutConstraint> constraints = new List<NSLayoutConstraint> ();
		readonly float [] hugging = { 250, 250 }, compressionResistance = { 750, 750 };
		NSObject [] layoutVariables;
		CALayer layer;
		CGRect frame;
		bool needsLayout = true;

		public UIView ()
		{
		}

		public UIView (CGRect frame)
		{
			Frame = frame;
		}

		protected internal UIView (IntPtr handle) : base (handle)
		{
		}

		public CGRect Frame {
			get { return frame; }
			set {
				needsLayout |= value.Size != frame.Size;
				frame = value;
			}
		}

		public CGRect Bounds => new CGRect (CGPoint.Empty, frame.Size);

		public UIView Superview { get; private set; }

		public virtual UIView [] Subviews => subviews.ToArray ();

		public UIWindow Window => this as UIWindow ?? Superview?.Window;

		public CALayer Layer => layer ??= new CALayer { Render = ctx => DrawHierarchy (ctx, Bounds, 1) };

		public bool Hidden { get; set; }

		public virtual bool Opaque { get; set; } = true;

		public nfloat Alpha { get; set; } = 1;

		public UIColor BackgroundColor { get; set; }

		public UIColor TintColor { get; set; }

		public UIViewAutoresizing AutoresizingMask { get; set; }

		public bool AutosizesSubviews { get; set; } = true;

		public bool ClipsToBounds { get; set; }

		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;

		public virtual CGSize IntrinsicContentSize {
			get { return ((delegate* unmanaged<IntPtr, IntPtr, CGSize>) MethodTable.Lookup (this, intrinsicContentSize)) (Handle, intrinsicContentSize); }
		}

		[UnmanagedCallersOnly]
		static CGSize NoIntrinsicSize (IntPtr id, IntPtr sel) => new CGSize (NoIntrinsicMetric, NoIntrinsicMetric);

		public UIEdgeInsets AlignmentRectInsets => default (UIEdgeInsets);

		public NSLayoutConstraint [] Constraints => constraints.ToArray ();

		public UIView ViewForBaselineLayout => this;

		public UIView ViewForFirstBaselineLayout => this;

		public void AddSubview (UIView view)
		{
			InsertSubviewBelow (view, null);
		}

		public void AddSubviews (params UIView [] views)
		{
			foreach (var view in views)
				AddSubview (view);
		}

		// Without the sibling among the subviews, the view goes on top.
		public void InsertSubviewBelow (UIView view, UIView siblingSubview)
		{
			view.RemoveFromSuperview ();
			var index = subviews.IndexOf (siblingSubview);
			subviews.Insert (index < 0 ? subviews.Count : index, view);
			view.Superview = this;
			needsLayout = true;
		}

		public void RemoveFromSuperview ()
		{
			Superview?.subviews.Remove (this);
			Superview = null;
		}

		public void AddConstraints (NSLayoutConstraint [] constraints)
		{
			foreach (var c in constraints.Except (this.constraints)) {
				c.Broken = false;
				this.constraints.Add (c);
			}
		}

		public void RemoveConstraints (NSLayoutConstraint [] constraints)
		{
			this.constraints.RemoveAll (constraints.Contains);
		}

		public void SetNeedsLayout ()
		{
			needsLayout = true;
		}

		public void InvalidateIntrinsicContentSize ()
		{
			needsLayout = true;
		}

		public void SetContentHuggingPriority (float priority, UILayoutConstraintAxis axis)
		{
			hugging [(int) axis] = priority;
		}

		public void SetContentCompressionResistancePriority (float priority, UILayoutConstraintAxis axis)
		{
			compressionResistance [(int) axis] = priority;
		}

		public virtual void LayoutIfNeeded ()
		{
			ReportConflicts ();
			Layout ();
		}

		void Layout ()
		{
			if (needsLayout) {
				needsLayout = false;
				LayoutSubviews ();
			}
			foreach (var view in subviews.ToArray ())
				view.Layout ();
		}

		public virtual void LayoutSubviews ()
		{
		}

		public virtual void Draw (CGRect rect)
		{
		}

		public CGRect AlignmentRectForFrame (CGRect frame)
		{
			var i = AlignmentRectInsets;
			return new CGRect (frame.X + i.Left, frame.Y + i.Top, frame.Width - i.Left - i.Right, frame.Height - i.Top - i.Bottom);
		}

		public bool DrawViewHierarchy (CGRect rect, bool afterScreenUpdates)
		{
			var ctx = UIGraphics.GetCurrentContext ();
			if (ctx == null)
				return false;
			DrawHierarchy (ctx, rect, 1);
			return true;
		}

		// Fills the view's rectangle (in the context's coordinates) and its subviews' with their background colours.
		void DrawHierarchy (CGContext ctx, CGRect rect, nfloat alpha)
		{
			alpha *= Alpha;
			if (Hidden || alpha <= 0)
				return;
			if (BackgroundColor != null) {
				ctx.SaveState ();
				ctx.SetAlpha (alpha);
				ctx.SetFillColor (BackgroundColor.CGColor);
				ctx.FillRect (rect);
				ctx.RestoreState ();
			}
			foreach (var view in subviews)
				view.DrawHierarchy (ctx, new CGRect (rect.X + view.frame.X, rect.Y + view.frame.Y, view.frame.Width, view.frame.Height), alpha);
		}

		IEnumerable<UIView> SelfAndDescendants => subviews.SelectMany (v => v.SelfAndDescendants).Prepend (this);

		// A required constraint that pins what an earlier installed one pins, to another constant, is broken
		// and reported to engine:willBreakConstraint:dueToMutuallyExclusiveConstraints:, once.
		void ReportConflicts ()
		{
			var installed = SelfAndDescendants.SelectMany (v => v.constraints).Where (c => c.Priority >= 1000).ToList ();
			for (int i = 0; i < installed.Count; i++) {
				var c = installed [i];
				var earlier = c.Broken || c.Relation != NSLayoutRelation.Equal ? null : installed.Take (i).FirstOrDefault (e => !e.Broken
					&& e.Relation == c.Relation && e.Constant != c.Constant && e.Multiplier == c.Multiplier && e.FirstItem == c.FirstItem
					&& e.FirstAttribute == c.FirstAttribute && e.SecondItem == c.SecondItem && e.SecondAttribute == c.SecondAttribute);
				if (earlier == null)
					continue;
				c.Broken = true;
				var conflicting = NSArray.FromNSObjects (earlier, c);
				((delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, void>) MethodTable.Lookup (this, willBreakConstraint))
					(Handle, willBreakConstraint, IntPtr.Zero, c.Handle, conflicting.Handle);
			}
		}

		// UIKit logs the conflict; the system log here is empty.
		[UnmanagedCallersOnly]
		static void WillBreakConstraint (IntPtr id, IntPtr sel, IntPtr engine, IntPtr constraint, IntPtr conflicting)
		{
		}

		// The layout variables (min x, min y, width, height) that no installed constraint, intrinsic
		// size or autoresizing mask determines.
		[Export ("_layoutVariablesWithAmbiguousValue")]
		NSArray LayoutVariablesWithAmbiguousValue {
			get {
				var top = this;
				while (top.Superview != null)
					top = top.Superview;
				var names = top.SelfAndDescendants.SelectMany (v => v.constraints)
					.SelectMany (c => new [] { c.FirstItem == this ? c.FirstAttribute : NSLayoutAttribute.NoAttribute, c.SecondItem == this ? c.SecondAttribute : NSLayoutAttribute.NoAttribute })
					.Where (a => a != NSLayoutAttribute.NoAttribute).Distinct ().Select (a => a.ToString ()).ToList ();
				int horizontal = names.Count (n => new [] { "Left", "Right", "Leading", "Trailing", "CenterX" }.Any (n.Contains));
				int vertical = names.Count (n => new [] { "Top", "Bottom", "CenterY", "Baseline" }.Any (n.Contains));
				var size = IntrinsicContentSize;
				var ambiguous = new [] {
					horizontal == 0,
					vertical == 0,
					horizontal < 2 && !names.Contains ("Width") && size.Width == NoIntrinsicMetric,
					vertical < 2 && !names.Contains ("Height") && size.Height == NoIntrinsicMetric,
				};
				return NSArray.FromNSObjects (Enumerable.Range (0, 4).Where (i => ambiguous [i] && !TranslatesAutoresizingMaskIntoConstraints).Select (LayoutVariable).ToArray ());
			}
		}

		NSObject LayoutVariable (int index) => (layoutVariables ??= new [] { new NSObject (), new NSObject (), new NSObject (), new NSObject () }) [index];

		[Export ("nsli_minXVariable")]
		NSObject MinXVariable => LayoutVariable (0);

		[Export ("nsli_minYVariable")]
		NSObject MinYVariable => LayoutVariable (1);

		[Export ("nsli_boundsWidthVariable")]
		NSObject BoundsWidthVariable => LayoutVariable (2);

		[Export ("nsli_boundsHeightVariable")]
		NSObject BoundsHeightVariable => LayoutVariable (3);
	}
}
