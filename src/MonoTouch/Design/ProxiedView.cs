/*
 * Models a view element of a design document together with its layout constraints. AddChild sorts
 * each child into the subview list (children of <subviews> or of a subclass's SubviewsContainer)
 * or the constraint list, and ignores anything else. Both views and constraints take their
 * Installed flag from IsExcluded, which checks the variation of the element two levels up for the
 * current size class. GetSupportingConstraints walks up the parent views to gather the constraints
 * that name this view. UpdateFrameFromConstraints relies on those constraints to decide whether to
 * write ConstrainedFrame back into the view's frame rect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using UIKit;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedView : ProxiedUiKitObject
	{
		/// <summary>
		/// These hold native UIKit constraints and are marked NonSerialized, so a serialized copy
		/// keeps only the two document-backed lists below.
		/// </summary>
		[NonSerialized] NSLayoutConstraint[] temporaryConstraints;
		[NonSerialized] NSLayoutConstraint[] temporarySuperviewConstraints;
		readonly List<ProxiedView> subviews = new List<ProxiedView> ();
		readonly List<Constraint> constraints = new List<Constraint> ();

		/// <summary>
		/// ToArray returns a copy, so changing the returned array leaves the model unchanged; new
		/// subviews must go through AddChild or AddSubview.
		/// </summary>
		public ProxiedView[] Subviews {
			get { return subviews.ToArray (); }
		}

		public Constraint[] Constraints {
			get { return constraints.ToArray (); }
		}

		// Not installed in the current size class: excluded by a <variation> of the superview.
		public bool Installed {
			get { return !IsExcluded (this, "subviews"); }
		}

		public bool TranslatesAutoresizingMaskIntoConstraints {
			// When the attribute is absent the value is true.
			get { return Element.AttributeOrDefault ("translatesAutoresizingMaskIntoConstraints", true); }
		}

		public NSLayoutConstraint[] TemporaryConstraints {
			get { return temporaryConstraints; }
			set { temporaryConstraints = value; }
		}

		public NSLayoutConstraint[] TemporarySuperviewConstraints {
			get { return temporarySuperviewConstraints; }
			set { temporarySuperviewConstraints = value; }
		}

		// A subview, which the designer may pin to its superview.
		public bool CanConstrain {
			get { return Parent is ProxiedView; }
		}

		public bool HasFrameElement {
			get { return Element.GetFrameOrFrameInset () != null; }
		}

		public bool HasPlaceholderIntrinsicWidth {
			get { return Element.Attribute ("placeholderIntrinsicWidth") != null; }
		}

		public bool HasPlaceholderIntrinsicHeight {
			get { return Element.Attribute ("placeholderIntrinsicHeight") != null; }
		}

		public SizeF PlaceholderIntrinsicSize { get; set; }

		public RectangleF BaselineFrame { get; set; }

		public SizeF IntrinsicSize { get; set; }

		// Alignment insets as (left, top, right, bottom).
		public RectangleF EdgeInsets { get; set; }

		public ConstraintTypeFlags[] MissingConstraintTypes { get; set; }

		public bool AutoresizingMaskConflictWithConstraints { get; set; }

		// The element whose children are subviews too, besides <subviews>: <items>, <cells> ...
		protected virtual string SubviewsContainer => null;

		protected internal override void AddChild (ModelObject child, string container)
		{
			// If SubviewsContainer is null, a view whose container is also null counts as a
			// subview, because the two compare equal.
			if ((container == "subviews" || container == SubviewsContainer) && child is ProxiedView)
				subviews.Add ((ProxiedView)child);
			else if (child is Constraint)
				constraints.Add ((Constraint)child);
		}

		// For classes whose subviews come from other elements (cells, items, segments ...).
		protected void AddSubview (ProxiedView view)
		{
			// There is no duplicate check here, so callers that may repeat a view, such as
			// ProxiedTableViewCell.SetSubviews, test Subviews.Contains first.
			subviews.Add (view);
		}

		internal static bool IsExcluded (ModelObject model, string mask)
		{
			var owner = model.Element.Parent?.Parent;
			var variation = owner?.GetVariation (model.CurrentSizeClass);
			return variation != null && variation.Elements ("mask").Where (m => (string)m.Attribute ("key") == mask)
				.Elements ("exclude").Any (e => (string)e.Attribute ("reference") == model.Id);
		}

		// The installed constraints of this view and its superviews that place this view.
		public IEnumerable<Constraint> GetSupportingConstraints ()
		{
			// The walk stops at the first parent that is not a ProxiedView, such as a controller.
			// A constraint with an empty FirstItem counts only on the view that holds it, because
			// it can only refer to that view.
			for (var view = this; view != null; view = view.Parent as ProxiedView)
				foreach (var c in view.constraints)
					if (c.FirstItem == Id || c.SecondItem == Id || (string.IsNullOrEmpty (c.FirstItem) && view == this))
						yield return c;
		}

		// Writes the frame the constraints gave back into the document; true if it moved.
		public bool UpdateFrameFromConstraints ()
		{
			// Nothing is written when no installed constraint affects the view or when the frame
			// already matches.
			if (!Constraint.HasConstraintsAffecting (this) || ConstrainedFrame == Frame)
				return false;
			var rect = Element.ElementByKey ("frame");
			// A missing frame rect is created as the first child element and then filled in below.
			if (rect == null)
				Element.AddFirst (rect = new XElement ("rect", new XAttribute ("key", "frame")));
			rect.SetAttributeValue ("x", ConstrainedFrame.X.ToDesignerString ());
			rect.SetAttributeValue ("y", ConstrainedFrame.Y.ToDesignerString ());
			rect.SetAttributeValue ("width", ConstrainedFrame.Width.ToDesignerString ());
			rect.SetAttributeValue ("height", ConstrainedFrame.Height.ToDesignerString ());
			SetFrame (ConstrainedFrame);
			return true;
		}

		// UIKit lays out the root view of a controller and the content view of a cell itself.
		public static bool CanSetTranslatesAutoresizingMaskIntoConstraints (ModelObject parentModel, ProxiedView view)
		{
			// The result is false under a controller or either kind of cell, and true under any
			// other parent.
			return !(parentModel is ProxiedViewController) && !(parentModel is ProxiedTableViewCell) && !(parentModel is ProxiedCollectionViewCell);
		}
	}

	// Values as NSLayoutRelation.
	public enum ConstraintRelation
	{
		LessThanOrEqual = -1,
		Equal = 0,
		GreaterThanOrEqual = 1,
	}

	[Serializable]
	public class Constraint : ModelObject
	{
		[NonSerialized] object proxiedObject;

		public object ProxiedObject {
			get { return proxiedObject; }
			set { proxiedObject = value; }
		}

		public bool Installed {
			get { return !ProxiedView.IsExcluded (this, "constraints"); }
		}

		public string FirstItem { get; private set; }

		public string SecondItem { get; private set; }

		public LayoutAttribute FirstAttribute { get; private set; }

		public LayoutAttribute SecondAttribute { get; private set; }

		public ConstraintRelation Relation { get; private set; }

		public float Multiplier { get; private set; }

		public float Constant { get; private set; }

		public float Priority { get; private set; }

		public bool IsConflicting { get; set; }

		// The view that holds the constraint.
		public ProxiedView ParentView {
			get { return Parent as ProxiedView; }
		}

		protected internal override void Load ()
		{
			FirstItem = Element.AttributeOrDefault ("firstItem");
			SecondItem = Element.AttributeOrDefault ("secondItem");
			// Attributes that are absent take these defaults: NotAnAttribute, Equal, a multiplier
			// of 1, a constant of 0 and a priority of 1000.
			FirstAttribute = Element.AttributeOrDefault ("firstAttribute", "NotAnAttribute").ToDesignerEnum<LayoutAttribute> ();
			SecondAttribute = Element.AttributeOrDefault ("secondAttribute", "NotAnAttribute").ToDesignerEnum<LayoutAttribute> ();
			Relation = Element.AttributeOrDefault ("relation", "Equal").ToDesignerEnum<ConstraintRelation> ();
			Multiplier = Element.AttributeOrDefault ("multiplier", "1").ToDesignerFloat ();
			// Constant is the only value here that is read with CurrentSizeClass.
			Constant = Element.AttributeOrDefault ("constant", CurrentSizeClass, "0").ToDesignerFloat ();
			Priority = Element.AttributeOrDefault ("priority", "1000").ToDesignerFloat ();
		}

		public static bool HasConstraintsAffecting (ProxiedView view)
		{
			// Any stops at the first installed constraint, so the lazy walk up the parents may end
			// early.
			return view.GetSupportingConstraints ().Any (c => c.Installed);
		}
	}
}
