// Stand-in for the iOS platform: table views. A table asks its source for its sections and rows on
// ReloadData and stacks them under its header view: each section's header (28 points when it has a
// title), its rows (the source's height, else the table's 44), its footer; then the table's footer view.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Register ("UITableView")]
	public class UITableView : UIScrollView
	{
		const int TitleHeight = 28;

		class Section
		{
			public UIView Header, Footer;
			public UITableViewCell [] Cells;
			public nfloat [] Heights;
			public CGRect Frame;
			public CGRect [] Rows;
		}

		readonly List<Section> sections = new List<Section> ();
		UIView tableHeaderView, tableFooterView;

		public UITableView ()
		{
		}

		public UITableView (CGRect frame, UITableViewStyle style)
		{
			Frame = frame;
			Style = style;
		}

		protected internal UITableView (IntPtr handle) : base (handle)
		{
		}

		public UIView TableHeaderView {
			set { Replace (ref tableHeaderView, value); }
		}

		public UIView TableFooterView {
			get { return tableFooterView; }
			set { Replace (ref tableFooterView, value); }
		}

		void Replace (ref UIView view, UIView value)
		{
			view?.RemoveFromSuperview ();
			view = value;
			if (value != null)
				AddSubview (value);
		}

		public UITableViewSource Source { get; set; }

		/// <summary>
		/// Fixed at 44 and read-only here, while UIKit lets RowHeight be set.
		/// </summary>
		public nfloat RowHeight { get; } = 44;

		public UITableViewStyle Style { get; }

		/// <summary>
		/// Every row's cell is asked for at once, while UIKit asks the source only for the rows it
		/// shows.
		/// </summary>
		public void ReloadData ()
		{
			foreach (var old in sections)
				foreach (var view in old.Cells.Append (old.Header).Append (old.Footer))
					view?.RemoveFromSuperview ();
			sections.Clear ();
			var count = Source == null ? 0 : (int) Source.NumberOfSections (this);
			for (int s = 0; s < count; s++) {
				var rows = (int) Source.RowsInSection (this, s);
				var section = new Section {
					Header = Source.TitleForHeader (this, s) == null ? null : new UIView (),
					Footer = Source.TitleForFooter (this, s) == null ? null : new UIView (),
					Cells = new UITableViewCell [rows],
					Heights = new nfloat [rows],
					Rows = new CGRect [rows],
				};
				for (int r = 0; r < rows; r++) {
					var path = NSIndexPath.FromRowSection (r, s);
					section.Cells [r] = Source.GetCell (this, path);
					section.Heights [r] = Source.GetHeightForRow (this, path);
				}
				foreach (var view in section.Cells.Append (section.Header).Append (section.Footer))
					if (view != null)
						AddSubview (view);
				sections.Add (section);
			}
			LayoutSubviews ();
		}

		public UIView GetHeaderView (nint section) => sections.ElementAtOrDefault ((int) section)?.Header;

		public UIView GetFooterView (nint section) => sections.ElementAtOrDefault ((int) section)?.Footer;

		public CGRect RectForSection (nint section) => sections [(int) section].Frame;

		public CGRect RectForRowAtIndexPath (NSIndexPath indexPath) => sections [(int) indexPath.Section].Rows [(int) indexPath.Row];

		public override void LayoutSubviews ()
		{
			var width = Bounds.Width;
			var y = Stack (tableHeaderView, 0, width, tableHeaderView?.Frame.Height ?? 0);
			foreach (var section in sections) {
				var top = y;
				y = Stack (section.Header, y, width, TitleHeight);
				for (int r = 0; r < section.Cells.Length; r++) {
					section.Rows [r] = new CGRect (0, y, width, section.Heights [r]);
					y = Stack (section.Cells [r], y, width, section.Heights [r]);
				}
				y = Stack (section.Footer, y, width, TitleHeight);
				section.Frame = new CGRect (0, top, width, y - top);
			}
			ContentSize = new CGSize (width, Stack (tableFooterView, y, width, tableFooterView?.Frame.Height ?? 0));
		}

		// Puts the view (if any) at y, the table's width wide; returns where the next one goes.
		static nfloat Stack (UIView view, nfloat y, nfloat width, nfloat height)
		{
			if (view == null)
				return y;
			view.Frame = new CGRect (0, y, width, height);
			return y + height;
		}
	}

	/// <summary>
	/// Not abstract here: RowsInSection and GetCell have bodies that give no rows and a null cell,
	/// where Xamarin.iOS declares them abstract.
	/// </summary>
	public class UITableViewSource : NSObject
	{
		public UITableViewSource ()
		{
		}

		protected internal UITableViewSource (IntPtr handle) : base (handle)
		{
		}

		public virtual nint NumberOfSections (UITableView tableView)
		{
			return 1;
		}

		public virtual nint RowsInSection (UITableView tableview, nint section)
		{
			return 0;
		}

		public virtual UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			return null;
		}

		public virtual nfloat GetHeightForRow (UITableView tableView, NSIndexPath indexPath)
		{
			return tableView.RowHeight;
		}

		public virtual string TitleForHeader (UITableView tableView, nint section)
		{
			return null;
		}

		public virtual string TitleForFooter (UITableView tableView, nint section)
		{
			return null;
		}
	}

	[Register ("UITableViewCell")]
	public class UITableViewCell : UIView
	{
		UIView contentView;
		UILabel textLabel, detailTextLabel;
		UIImageView imageView;

		public UITableViewCell ()
		{
		}

		/// <summary>
		/// The reuse identifier is dropped here, unlike UIKit, which keeps it on the cell.
		/// </summary>
		public UITableViewCell (UITableViewCellStyle style, string reuseIdentifier)
		{
			Style = style;
		}

		[Export ("initWithFrame:reuseIdentifier:")]
		internal UITableViewCell (CGRect frame, string reuseIdentifier) : base (frame)
		{
		}

		protected internal UITableViewCell (IntPtr handle) : base (handle)
		{
		}

		[Export ("style")]
		internal UITableViewCellStyle Style { get; }

		[Export ("hidesAccessoryWhenEditing")]
		internal bool HidesAccessoryWhenEditing { get; set; } = true;

		public UIView ContentView => Added (ref contentView, this);

		public UILabel TextLabel => Added (ref textLabel, ContentView);

		public UILabel DetailTextLabel => Added (ref detailTextLabel, ContentView);

		public UIImageView ImageView => Added (ref imageView, ContentView);

		// Made on first use, as a subview of the parent.
		static T Added<T> (ref T view, UIView parent) where T : UIView, new ()
		{
			if (view == null)
				parent.AddSubview (view = new T ());
			return view;
		}

		/// <summary>
		/// Only the content view is sized here; the labels and image view stay where they were put.
		/// </summary>
		public override void LayoutSubviews ()
		{
			ContentView.Frame = Bounds;
		}
	}
}
