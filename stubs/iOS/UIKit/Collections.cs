// Stand-in for the iOS platform: collection views. A collection view places its items as a vertical
// flow layout does: per section the header, the section inset, the items row by row within the width
// (each the delegate's size, else the layout's item size), the footer. It asks its data source for
// the view of each place once, when it is first laid out there.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	/// <summary>
	/// Unlike UIKit, which reuses dequeued cells and makes views only for places in the visible
	/// area, this stub makes a new view for every place on its first layout, keeps it while the
	/// place remains, and never reuses it. Any layout other than a flow layout is treated as a
	/// default flow layout, and ScrollDirection is ignored, so content always flows vertically.
	/// Laying out also sets ContentSize to the width and the total height.
	/// </summary>
	[Register ("UICollectionView")]
	public class UICollectionView : UIScrollView
	{
		readonly UICollectionViewLayout layout;
		readonly Dictionary<string, Type> classes = new Dictionary<string, Type> ();
		readonly Dictionary<string, UIView> shown = new Dictionary<string, UIView> ();
		UIView backgroundView;

		public UICollectionView (CGRect frame, UICollectionViewLayout layout)
		{
			Frame = frame;
			this.layout = layout;
		}

		protected internal UICollectionView (IntPtr handle) : base (handle)
		{
		}

		public UICollectionViewDataSource DataSource { get; set; }

		public NSObject WeakDelegate { get; set; }

		public UIView BackgroundView {
			set {
				backgroundView?.RemoveFromSuperview ();
				backgroundView = value;
				if (value != null)
					InsertSubviewBelow (value, Subviews.FirstOrDefault ());
			}
		}

		public void RegisterClassForCell (Type cellType, NSString reuseIdentifier)
		{
			classes ["cell/" + reuseIdentifier] = cellType;
		}

		public void RegisterClassForSupplementaryView (Type viewType, UICollectionElementKindSection kind, NSString reuseIdentifier)
		{
			classes [kind + "/" + reuseIdentifier] = viewType;
		}

		public UICollectionReusableView DequeueReusableCell (NSString reuseIdentifier, NSIndexPath indexPath)
		{
			// Each dequeue makes a new instance of the registered class rather than handing back a
			// reused one, as UIKit would.
			return Make (classes ["cell/" + reuseIdentifier]);
		}

		public UICollectionReusableView DequeueReusableSupplementaryView (UICollectionElementKindSection kind, NSString reuseIdentifier, NSIndexPath indexPath)
		{
			return Make (classes [kind + "/" + reuseIdentifier]);
		}

		// A new view of the registered class (one without a parameterless constructor is made as "alloc" makes it).
		static UICollectionReusableView Make (Type type)
		{
			return (UICollectionReusableView) (type.GetConstructor (Type.EmptyTypes) != null ? Activator.CreateInstance (type) : Runtime.GetNSObject (Runtime.Alloc (type)));
		}

		public UICollectionViewLayoutAttributes GetLayoutAttributesForItem (NSIndexPath indexPath)
		{
			return Attributes (null, indexPath);
		}

		public UICollectionViewLayoutAttributes GetLayoutAttributesForSupplementaryElement (NSString kind, NSIndexPath indexPath)
		{
			return Attributes (kind, indexPath);
		}

		UICollectionViewLayoutAttributes Attributes (NSString kind, NSIndexPath path)
		{
			var place = Places ().First (p => p.kind == kind && p.path.Section == path.Section && p.path.Item == path.Item);
			return new UICollectionViewLayoutAttributes { Frame = place.frame };
		}

		// Every place: its kind (null for an item), index path and frame.
		List<(NSString kind, NSIndexPath path, CGRect frame)> Places ()
		{
			var flow = layout as UICollectionViewFlowLayout ?? new UICollectionViewFlowLayout ();
			var sizes = WeakDelegate as UICollectionViewDelegateFlowLayout;
			var inset = flow.SectionInset;
			var width = Bounds.Width;
			var places = new List<(NSString, NSIndexPath, CGRect)> ();
			nfloat y = 0;
			for (int s = 0; s < (DataSource == null ? 0 : (int) DataSource.NumberOfSections (this)); s++) {
				places.Add ((UICollectionElementKindSectionKey.Header, NSIndexPath.FromItemSection (0, s), new CGRect (0, y, width, flow.HeaderReferenceSize.Height)));
				y += flow.HeaderReferenceSize.Height + inset.Top;
				nfloat x = inset.Left, line = 0;
				for (int i = 0; i < (int) DataSource.GetItemsCount (this, s); i++) {
					var path = NSIndexPath.FromItemSection (i, s);
					var size = sizes?.GetSizeForItem (this, flow, path) ?? flow.ItemSize;
					// A row breaks when the next item would cross the right inset. Unlike UIKit's
					// flow layout, items in a row are not spread out to fill the width, so the
					// leftover width stays at the right end.
					if (x > inset.Left && x + size.Width > width - inset.Right) {
						x = inset.Left;
						y += line + flow.MinimumLineSpacing;
						line = 0;
					}
					places.Add ((null, path, new CGRect (new CGPoint (x, y), size)));
					x += size.Width + flow.MinimumInteritemSpacing;
					line = (nfloat) Math.Max (line, size.Height);
				}
				y += line + inset.Bottom;
				places.Add ((UICollectionElementKindSectionKey.Footer, NSIndexPath.FromItemSection (0, s), new CGRect (0, y, width, flow.FooterReferenceSize.Height)));
				y += flow.FooterReferenceSize.Height;
			}
			ContentSize = new CGSize (width, y);
			return places;
		}

		// Items get a cell, headers and footers of some height a view, from the data source.
		public override void LayoutSubviews ()
		{
			if (backgroundView != null)
				backgroundView.Frame = Bounds;
			var keys = new HashSet<string> ();
			foreach (var (kind, path, frame) in Places ()) {
				if (kind != null && frame.Height <= 0)
					continue;
				var key = kind + "/" + path.Section + "/" + path.Item;
				keys.Add (key);
				if (!shown.TryGetValue (key, out var view)) {
					shown [key] = view = kind == null ? DataSource.GetCell (this, path) : DataSource.GetViewForSupplementaryElement (this, kind, path);
					AddSubview (view);
				}
				view.Frame = frame;
			}
			foreach (var key in shown.Keys.Except (keys).ToList ()) {
				shown [key].RemoveFromSuperview ();
				shown.Remove (key);
			}
		}
	}

	[Register ("UICollectionViewLayoutAttributes")]
	public class UICollectionViewLayoutAttributes : NSObject
	{
		public CGRect Frame { get; internal set; }
	}

	[Register ("UICollectionViewLayout")]
	public class UICollectionViewLayout : NSObject
	{
		public UICollectionViewLayout ()
		{
		}

		protected internal UICollectionViewLayout (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UICollectionViewFlowLayout")]
	public class UICollectionViewFlowLayout : UICollectionViewLayout
	{
		public UICollectionViewFlowLayout ()
		{
		}

		protected internal UICollectionViewFlowLayout (IntPtr handle) : base (handle)
		{
		}

		public CGSize ItemSize { get; set; } = new CGSize (50, 50);

		public CGSize HeaderReferenceSize { get; set; }

		public CGSize FooterReferenceSize { get; set; }

		public UIEdgeInsets SectionInset { get; set; }

		public nfloat MinimumInteritemSpacing { get; set; } = 10;

		public nfloat MinimumLineSpacing { get; set; } = 10;

		public UICollectionViewScrollDirection ScrollDirection { get; set; }
	}

	public abstract class UICollectionViewDataSource : NSObject
	{
		protected UICollectionViewDataSource ()
		{
		}

		protected internal UICollectionViewDataSource (IntPtr handle) : base (handle)
		{
		}

		public abstract UICollectionViewCell GetCell (UICollectionView collectionView, NSIndexPath indexPath);

		public abstract nint GetItemsCount (UICollectionView collectionView, nint section);

		public virtual nint NumberOfSections (UICollectionView collectionView)
		{
			return 1;
		}

		public virtual UICollectionReusableView GetViewForSupplementaryElement (UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath)
		{
			return null;
		}
	}

	public class UICollectionViewDelegateFlowLayout : NSObject
	{
		public UICollectionViewDelegateFlowLayout ()
		{
		}

		protected internal UICollectionViewDelegateFlowLayout (IntPtr handle) : base (handle)
		{
		}

		public virtual CGSize GetSizeForItem (UICollectionView collectionView, UICollectionViewLayout layout, NSIndexPath indexPath)
		{
			return ((UICollectionViewFlowLayout) layout).ItemSize;
		}
	}

	[Register ("UICollectionReusableView")]
	public class UICollectionReusableView : UIView
	{
		public UICollectionReusableView ()
		{
		}

		protected internal UICollectionReusableView (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UICollectionViewCell")]
	public class UICollectionViewCell : UICollectionReusableView
	{
		UIView contentView;

		public UICollectionViewCell ()
		{
		}

		protected internal UICollectionViewCell (IntPtr handle) : base (handle)
		{
		}

		public UIView ContentView {
			get {
				if (contentView == null)
					AddSubview (contentView = new UIView ());
				return contentView;
			}
		}

		public override void LayoutSubviews ()
		{
			ContentView.Frame = Bounds;
		}
	}

	public static class UICollectionElementKindSectionKey
	{
		public static NSString Header { get; } = new NSString ("UICollectionElementKindSectionHeader");

		public static NSString Footer { get; } = new NSString ("UICollectionElementKindSectionFooter");
	}
}
