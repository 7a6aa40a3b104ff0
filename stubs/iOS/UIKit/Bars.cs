// Stand-in for the iOS platform: bars and their items. A bar shows its items' views side by side; an
// item's view is its custom view, else a view made for it and kept.
using System;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Register ("UIBarItem")]
	public class UIBarItem : NSObject
	{
		public UIBarItem ()
		{
		}

		protected internal UIBarItem (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UIBarButtonItem")]
	public class UIBarButtonItem : UIBarItem
	{
		UIView view;

		public UIBarButtonItem ()
		{
		}

		public UIBarButtonItem (UIBarButtonSystemItem systemItem)
		{
		}

		protected internal UIBarButtonItem (IntPtr handle) : base (handle)
		{
		}

		public UIView CustomView { get; set; }

		public nfloat Width { get; set; }

		[Export ("view")]
		internal UIView View => CustomView ?? (view ??= new UIView ());
	}

	[Register ("UITabBarItem")]
	public class UITabBarItem : UIBarItem
	{
		UIView view;

		public UITabBarItem ()
		{
		}

		public UITabBarItem (UITabBarSystemItem systemItem, nint tag)
		{
		}

		protected internal UITabBarItem (IntPtr handle) : base (handle)
		{
		}

		[Export ("view")]
		internal UIView View => view ??= new UIView ();
	}

	[Register ("UINavigationItem")]
	public class UINavigationItem : NSObject
	{
		UIView titleView;

		public UINavigationItem ()
		{
		}

		protected internal UINavigationItem (IntPtr handle) : base (handle)
		{
		}

		internal UIBarButtonItem [] Left { get; private set; } = new UIBarButtonItem [0];

		internal UIBarButtonItem [] Right { get; private set; } = new UIBarButtonItem [0];

		public UIView TitleView { get; set; }

		// The title view shown: the one set, else one made for the item.
		[Export ("_titleView")]
		internal UIView ShownTitleView => TitleView ?? (titleView ??= new UIView ());

		public void SetLeftBarButtonItems (UIBarButtonItem [] items, bool animated)
		{
			Left = items;
		}

		public void SetRightBarButtonItems (UIBarButtonItem [] items, bool animated)
		{
			Right = items;
		}
	}

	static class BarLayout
	{
		// Removes the views no longer shown from the bar and adds the new ones on top.
		public static UIView [] Show (UIView bar, UIView [] shown, UIView [] views)
		{
			foreach (var view in shown.Except (views))
				if (view.Superview == bar)
					view.RemoveFromSuperview ();
			foreach (var view in views)
				if (view.Superview != bar)
					bar.AddSubview (view);
			return views;
		}

		// Places the items' views 8 points apart from x, rightwards or leftwards, centred in the bar's
		// height: an item is its width wide, else its custom view's, else 44; a custom view keeps its height.
		public static void Place (UIView bar, UIBarButtonItem [] items, nfloat x, bool leftwards)
		{
			var height = bar.Bounds.Height;
			foreach (var item in items) {
				var view = item.View;
				var size = new CGSize (item.Width > 0 ? item.Width : item.CustomView != null ? view.Frame.Width : 44,
					item.CustomView != null ? view.Frame.Height : height);
				if (leftwards)
					x -= size.Width;
				view.Frame = new CGRect (new CGPoint (x, (height - size.Height) / 2), size);
				x = leftwards ? x - 8 : x + size.Width + 8;
			}
		}
	}

	[Register ("UIToolbar")]
	public class UIToolbar : UIView
	{
		UIView [] shown = new UIView [0];

		public UIToolbar ()
		{
		}

		protected internal UIToolbar (IntPtr handle) : base (handle)
		{
		}

		public UIBarButtonItem [] Items { get; private set; } = new UIBarButtonItem [0];

		public void SetItems (UIBarButtonItem [] items, bool animated)
		{
			Items = items;
			LayoutSubviews ();
		}

		public override void LayoutSubviews ()
		{
			shown = BarLayout.Show (this, shown, Items.Select (i => i.View).ToArray ());
			BarLayout.Place (this, Items, 8, false);
		}
	}

	[Register ("UINavigationBar")]
	public class UINavigationBar : UIView
	{
		UINavigationItem [] items = new UINavigationItem [0];
		UIView [] shown = new UIView [0];

		public UINavigationBar ()
		{
		}

		protected internal UINavigationBar (IntPtr handle) : base (handle)
		{
		}

		public UIStringAttributes TitleTextAttributes { get; set; }

		public void SetItems (UINavigationItem [] items, bool animated)
		{
			this.items = items;
			LayoutSubviews ();
		}

		// The top item's bar button items stand at the sides, its title view in the middle (its own
		// size if it has one set, else half the bar).
		public override void LayoutSubviews ()
		{
			var top = items.LastOrDefault ();
			if (top == null) {
				shown = BarLayout.Show (this, shown, new UIView [0]);
				return;
			}
			var title = top.ShownTitleView;
			shown = BarLayout.Show (this, shown, top.Left.Concat (top.Right).Select (i => i.View).Append (title).ToArray ());
			BarLayout.Place (this, top.Left, 8, false);
			BarLayout.Place (this, top.Right, Bounds.Width - 8, true);
			var size = top.TitleView != null ? title.Frame.Size : new CGSize (Bounds.Width / 2, Bounds.Height);
			title.Frame = new CGRect (new CGPoint ((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2), size);
		}
	}

	[Register ("UITabBar")]
	public class UITabBar : UIView
	{
		UITabBarItem [] items = new UITabBarItem [0];
		UIView [] shown = new UIView [0];

		public UITabBar ()
		{
		}

		protected internal UITabBar (IntPtr handle) : base (handle)
		{
		}

		public void SetItems (UITabBarItem [] items, bool animated)
		{
			this.items = items;
			LayoutSubviews ();
		}

		// The items share the bar's width equally.
		public override void LayoutSubviews ()
		{
			shown = BarLayout.Show (this, shown, items.Select (i => i.View).ToArray ());
			for (int i = 0; i < shown.Length; i++)
				shown [i].Frame = new CGRect (i * Bounds.Width / shown.Length, 0, Bounds.Width / shown.Length, Bounds.Height);
		}
	}

	[Register ("UISearchBar")]
	public class UISearchBar : UIView
	{
		public UISearchBar ()
		{
		}

		protected internal UISearchBar (IntPtr handle) : base (handle)
		{
		}

		public string [] ScopeButtonTitles { get; set; }
	}
}
