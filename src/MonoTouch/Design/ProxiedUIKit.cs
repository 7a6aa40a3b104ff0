using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace MonoTouch.Design
{
	// The model classes of the UIKit elements the parsers treat specially. The parser picks the
	// class by element name ("tableViewCell" -> ProxiedTableViewCell, see Parser.cs) and hands each
	// one its child model objects through AddChild.

	[Serializable]
	public partial class ProxiedBar : ProxiedView
	{
		// A navigation bar, toolbar or tab bar of a navigation or tab bar controller, which places it.
		public bool IsOwnedByController {
			get { return Parent is ProxiedViewController; }
		}

		protected override string SubviewsContainer => "items";
	}

	[Serializable]
	public partial class ProxiedNavigationBar : ProxiedBar
	{
	}

	[Serializable]
	public partial class ProxiedToolbar : ProxiedBar
	{
	}

	[Serializable]
	public partial class ProxiedTabBar : ProxiedBar
	{
	}

	// Its bar button items and title view are also its subviews, so they get frames.
	[Serializable]
	public partial class ProxiedNavigationItem : ProxiedView
	{
		readonly List<ProxiedView> leftBarButtonItems = new List<ProxiedView> ();
		readonly List<ProxiedView> rightBarButtonItems = new List<ProxiedView> ();

		public List<ProxiedView> LeftBarButtonItems {
			get { return leftBarButtonItems; }
		}

		public List<ProxiedView> RightBarButtonItems {
			get { return rightBarButtonItems; }
		}

		public ProxiedView TitleView { get; private set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			var view = child as ProxiedView;
			switch (view == null ? null : container ?? child.Key) {
			case "leftBarButtonItem":
			case "leftBarButtonItems":
				leftBarButtonItems.Add (view);
				break;
			case "rightBarButtonItem":
			case "rightBarButtonItems":
				rightBarButtonItems.Add (view);
				break;
			case "titleView":
				TitleView = view;
				break;
			default:
				base.AddChild (child, container);
				return;
			}
			AddSubview (view);
		}
	}

	[Serializable]
	public partial class ProxiedBarItem : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedBarButtonItem : ProxiedBarItem
	{
		// The width of a fixed space or custom item; it is also the width of the frame.
		public float? Width { get; private set; }

		protected internal override void Load ()
		{
			base.Load ();
			if (Element.Attribute ("width") != null) {
				Width = Element.AttributeOrDefault ("width", 0f);
				SetFrame (new RectangleF (Frame.Location, new SizeF (Width.Value, Frame.Height)));
			}
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (child.Key == "customView" && child is ProxiedView)
				AddSubview ((ProxiedView)child);
			else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedSearchBar : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedTextView : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedActivityIndicatorView : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedButton : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedStackView : ProxiedView
	{
	}

	[Serializable]
	public partial class ProxiedDatePicker : ProxiedView
	{
		// useCurrentDate="NO": the picker shows the date of the document.
		public bool DontUseCurrentDate { get; set; }
	}

	// The subviews are the sections of a static table, or the prototype cells.
	[Serializable]
	public partial class ProxiedTableView : ProxiedView
	{
		public bool IsPrototype { get; private set; }

		public ProxiedView TableHeaderView { get; private set; }

		public ProxiedView TableFooterView { get; private set; }

		protected internal override void Load ()
		{
			base.Load ();
			IsPrototype = Element.AttributeOrDefault ("dataMode") == "prototypes";
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			var view = child as ProxiedView;
			if (view != null && (container == "sections" || container == "prototypes"))
				AddSubview (view);
			else if (view != null && child.Key == "tableHeaderView")
				TableHeaderView = view;
			else if (view != null && child.Key == "tableFooterView")
				TableFooterView = view;
			else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedTableViewSection : ProxiedView
	{
		[NonSerialized] object proxiedHeaderView;
		[NonSerialized] object proxiedFooterView;

		public string HeaderTitle { get; private set; }

		public string FooterTitle { get; private set; }

		// The views the table made for the section's header and footer.
		public object ProxiedHeaderView {
			get { return proxiedHeaderView; }
			set { proxiedHeaderView = value; }
		}

		public object ProxiedFooterView {
			get { return proxiedFooterView; }
			set { proxiedFooterView = value; }
		}

		protected internal override void Load ()
		{
			base.Load ();
			HeaderTitle = Element.AttributeOrDefault ("headerTitle");
			FooterTitle = Element.AttributeOrDefault ("footerTitle");
		}

		protected override string SubviewsContainer => "cells";
	}

	// Its only subview is its content view.
	[Serializable]
	public partial class ProxiedTableViewCell : ProxiedView
	{
		// -1: the table's row height.
		public float RowHeight { get; private set; }

		protected internal override void Load ()
		{
			base.Load ();
			RowHeight = Element.AttributeOrDefault ("rowHeight", -1f);
		}

		public void SetSubviews (ProxiedView contentViewModel)
		{
			if (contentViewModel != null && contentViewModel != this && !Subviews.Contains (contentViewModel))
				AddSubview (contentViewModel);
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (child.Key == "contentView" && child is ProxiedView)
				SetSubviews ((ProxiedView)child);
			else
				base.AddChild (child, container);
		}
	}

	// The subviews are the cells, in item order.
	[Serializable]
	public partial class ProxiedCollectionView : ProxiedView
	{
		readonly List<ProxiedCollectionViewCell> cells = new List<ProxiedCollectionViewCell> ();

		public ProxiedCollectionViewCell[] Cells {
			get { return cells.ToArray (); }
		}

		public ProxiedCollectionReusableView HeaderView { get; private set; }

		public ProxiedCollectionReusableView FooterView { get; private set; }

		public ProxiedView BackgroundView { get; private set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (container == "cells" && child is ProxiedCollectionViewCell) {
				cells.Add ((ProxiedCollectionViewCell)child);
				AddSubview ((ProxiedView)child);
			} else if (child.Key == "sectionHeaderView" && child is ProxiedCollectionReusableView)
				HeaderView = (ProxiedCollectionReusableView)child;
			else if (child.Key == "sectionFooterView" && child is ProxiedCollectionReusableView)
				FooterView = (ProxiedCollectionReusableView)child;
			else if (child.Key == "backgroundView" && child is ProxiedView)
				BackgroundView = (ProxiedView)child;
			else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedCollectionReusableView : ProxiedView
	{
	}

	// The subviews and constraints of its content view are its own: the parser puts the subviews
	// into the native cell's content view.
	[Serializable]
	public partial class ProxiedCollectionViewCell : ProxiedCollectionReusableView
	{
		protected internal override void AddChild (ModelObject child, string container)
		{
			var contentView = child as ProxiedView;
			if (child.Key != "contentView" || contentView == null) {
				base.AddChild (child, container);
				return;
			}
			foreach (var view in contentView.Subviews)
				AddSubview (view);
			foreach (var constraint in contentView.Constraints)
				base.AddChild (constraint, "constraints");
		}
	}

	[Serializable]
	public partial class ProxiedSegmentedControl : ProxiedView
	{
		protected override string SubviewsContainer => "segments";
	}

	// A <segment> of a segmented control: a title or an image.
	[Serializable]
	public partial class Segment : ProxiedView
	{
		public string Title { get; private set; }

		public string Image { get; private set; }

		protected internal override void Load ()
		{
			base.Load ();
			Title = Element.AttributeOrDefault ("title");
			Image = Element.AttributeOrDefault ("image");
		}
	}

	[Serializable]
	public partial class ProxiedNavigationController : ProxiedViewController
	{
		public ProxiedNavigationBar NavigationBar { get; set; }

		public ProxiedToolbar Toolbar { get; set; }

		public bool NavigationBarHidden { get; set; }

		public bool ToolbarHidden { get; private set; }

		protected internal override void Load ()
		{
			base.Load ();
			ToolbarHidden = Element.AttributeOrDefault ("toolbarHidden", true);
		}
	}

	[Serializable]
	public partial class ProxiedTabBarController : ProxiedViewController
	{
		public ProxiedView TabBar { get; set; }
	}

	[Serializable]
	public partial class ProxiedPageViewController : ProxiedViewController
	{
	}

	[Serializable]
	public partial class ProxiedTapGestureRecognizer : ProxiedUiKitObject
	{
	}

	[Serializable]
	public partial class ProxiedLongPressGestureRecognizer : ProxiedUiKitObject
	{
	}
}
