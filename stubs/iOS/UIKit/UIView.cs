// Stand-in for the iOS platform: UIView. A view holds what it is given (frame, subviews, constraints,
// colours). Layout reports the one conflict it knows (two required constraints pinning one attribute of one
// view to two constants), places constrained views with a plain solver and runs LayoutSubviews where needed.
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
	public unsafe class UIView : NSObject, System.ComponentModel.IComponent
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

		// A view is a component, so the designer can site it.
		public System.ComponentModel.ISite Site { get; set; }

		event EventHandler System.ComponentModel.IComponent.Disposed { add { } remove { } }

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
			PlaceConstrainedViews ();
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

		// The plain solver: each view that does not translate its autoresizing mask takes, on each
		// axis, its position and length from what the required equalities installed below this view
		// pin of its minimum, maximum, centre and size (two of them, or one and its current length).
		// Passes repeat while frames move, so a view placed after another follows it.
		void PlaceConstrainedViews ()
		{
			var installed = SelfAndDescendants.SelectMany (v => v.constraints).Where (c => !c.Broken && c.Priority >= 1000 && c.Relation == NSLayoutRelation.Equal).ToList ();
			for (int pass = 0, moved = 1; moved > 0 && pass <= installed.Count; pass++) {
				var pins = new Dictionary<(UIView, int), nfloat []> ();
				foreach (var c in installed) {
					var first = c.FirstItem as UIView;
					var second = c.SecondItem as UIView;
					var free = second != null && second.IsDescendantOf (first) ? second : first;
					int a1 = Term (c.FirstAttribute), a2 = Term (c.SecondAttribute);
					if (free == null || free.Superview == null || free.TranslatesAutoresizingMaskIntoConstraints || a1 < 0 || (c.SecondItem != null && (second == null || a2 < 0)))
						continue;
					var value = free == first ? c.Multiplier * (second == null ? 0 : second.Term (a2, free.Superview)) + c.Constant : (first.Term (a1, free.Superview) - c.Constant) / c.Multiplier;
					var term = free == first ? a1 : a2;
					if (!pins.TryGetValue ((free, term / 4), out var pin))
						pins [(free, term / 4)] = pin = new [] { nfloat.NaN, nfloat.NaN, nfloat.NaN, nfloat.NaN };
					pin [term % 4] = value;
				}
				moved = 0;
				foreach (var ((view, axis), p) in pins) {
					var f = view.frame;
					nfloat min = axis == 0 ? f.X : f.Y, size = axis == 0 ? f.Width : f.Height;
					bool Has (int k) => !nfloat.IsNaN (p [k]);
					if (Has (3))
						size = p [3];
					else if (Has (0) && Has (1))
						size = p [1] - p [0];
					else if (Has (2) && (Has (0) || Has (1)))
						size = 2 * nfloat.Abs (p [2] - (Has (0) ? p [0] : p [1]));
					min = Has (0) ? p [0] : Has (1) ? p [1] - size : Has (2) ? p [2] - size / 2 : min;
					var placed = axis == 0 ? new CGRect (min, f.Y, size, f.Height) : new CGRect (f.X, min, f.Width, size);
					if (placed != f) {
						view.Frame = placed;
						moved++;
					}
				}
			}
		}

		// Attribute -> axis * 4 + (minimum, maximum, centre, size); -1 for those the solver leaves.
		static int Term (NSLayoutAttribute attribute)
		{
			return Array.IndexOf (new [] { NSLayoutAttribute.Left, NSLayoutAttribute.Right, NSLayoutAttribute.CenterX, NSLayoutAttribute.Width,
				NSLayoutAttribute.Top, NSLayoutAttribute.Bottom, NSLayoutAttribute.CenterY, NSLayoutAttribute.Height },
				attribute == NSLayoutAttribute.Leading ? NSLayoutAttribute.Left : attribute == NSLayoutAttribute.Trailing ? NSLayoutAttribute.Right : attribute);
		}

		// The value of a term in the coordinates of reference (the view's own bounds when it is the reference).
		nfloat Term (int term, UIView reference)
		{
			nfloat x = 0, y = 0;
			for (var v = this; v != null && v != reference; v = v.Superview) {
				x += v.frame.X;
				y += v.frame.Y;
			}
			nfloat min = term < 4 ? x : y, size = term < 4 ? frame.Width : frame.Height;
			return new [] { min, min + size, min + size / 2, size } [term % 4];
		}

		bool IsDescendantOf (UIView view)
		{
			for (var s = Superview; s != null; s = s.Superview)
				if (s == view)
					return true;
			return false;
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
