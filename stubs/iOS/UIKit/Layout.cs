// Stand-in for the iOS platform: layout constraints and the UIKit value types. A constraint holds its
// terms; the views it is added to hold it (see UIView).
using System;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	public enum NSLayoutAttribute
	{
		NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY,
		Baseline, FirstBaseline, LeftMargin, RightMargin, TopMargin, BottomMargin, LeadingMargin,
		TrailingMargin, CenterXWithinMargins, CenterYWithinMargins,
		LastBaseline = Baseline,
	}

	public enum NSLayoutRelation
	{
		LessThanOrEqual = -1,
		Equal = 0,
		GreaterThanOrEqual = 1,
	}

	[Register ("NSLayoutConstraint")]
	public class NSLayoutConstraint : NSObject
	{
		internal NSLayoutAttribute FirstAttribute, SecondAttribute;
		internal NSLayoutRelation Relation;
		internal nfloat Multiplier, Constant;
		// Set when a conflict is reported for it (UIView.LayoutIfNeeded); cleared when it is added again.
		internal bool Broken;

		public static NSLayoutConstraint Create (INativeObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, INativeObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant)
		{
			return new NSLayoutConstraint {
				FirstItem = Runtime.GetNSObject (view1.Handle),
				FirstAttribute = attribute1,
				Relation = relation,
				SecondItem = view2 == null ? null : Runtime.GetNSObject (view2.Handle),
				SecondAttribute = attribute2,
				Multiplier = multiplier,
				Constant = constant,
			};
		}

		public float Priority { get; set; } = 1000;

		public NSObject FirstItem { get; private set; }

		public NSObject SecondItem { get; private set; }
	}

	public interface IUILayoutSupport : INativeObject, IDisposable
	{
		nfloat Length { get; }
	}

	public struct UIEdgeInsets
	{
		public UIEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right)
		{
			Top = top;
			Left = left;
			Bottom = bottom;
			Right = right;
		}

		public nfloat Top { get; set; }

		public nfloat Left { get; set; }

		public nfloat Bottom { get; set; }

		public nfloat Right { get; set; }
	}

	public struct UIOffset
	{
		public UIOffset (nfloat horizontal, nfloat vertical)
		{
			Horizontal = horizontal;
			Vertical = vertical;
		}

		public nfloat Horizontal { get; }

		public nfloat Vertical { get; }
	}
}
