// Stand-in for the iOS platform: the container and special view controllers. A container's view holds
// its bars and the views of the children it shows (see UIViewController.Show).
using System;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	/// <summary>
	/// The containers only add children, and the animated flags are ignored. Each container's view
	/// is rebuilt by Arrange from its children without the transitions UIKit runs.
	/// </summary>
	[Register ("UINavigationController")]
	public class UINavigationController : UIViewController
	{
		public UINavigationController ()
		{
		}

		public UINavigationController (UIViewController rootViewController)
		{
			PushViewController (rootViewController, false);
		}

		protected internal UINavigationController (IntPtr handle) : base (handle)
		{
		}

		public UINavigationBar NavigationBar { get; } = new UINavigationBar ();

		public UIToolbar Toolbar { get; } = new UIToolbar { Hidden = true };

		public bool NavigationBarHidden {
			set { NavigationBar.Hidden = value; }
		}

		public bool ToolbarHidden {
			set { Toolbar.Hidden = value; }
		}

		public void PushViewController (UIViewController viewController, bool animated)
		{
			AddChildViewController (viewController);
		}

		internal override void LoadView ()
		{
			View = new ContainerView (this);
			View.AddSubviews (NavigationBar, Toolbar);
			Arrange ();
		}

		internal override void ChildrenChanged ()
		{
			NavigationBar.SetItems (Children.Select (c => c.NavigationItem).ToArray (), false);
			base.ChildrenChanged ();
		}

		// The top controller's view fills the view; the navigation bar sits below the status bar, the toolbar at the bottom.
		internal override void Arrange ()
		{
			Show (Children.Skip (Children.Count - 1), NavigationBar);
			var bounds = View.Bounds;
			NavigationBar.Frame = new CGRect (0, UIApplication.SharedApplication.StatusBarFrame.Height, bounds.Width, 44);
			Toolbar.Frame = new CGRect (0, bounds.Height - 44, bounds.Width, 44);
		}
	}

	[Register ("UITabBarController")]
	public class UITabBarController : UIViewController
	{
		public UITabBarController ()
		{
		}

		protected internal UITabBarController (IntPtr handle) : base (handle)
		{
		}

		public UITabBar TabBar { get; } = new UITabBar ();

		internal override void LoadView ()
		{
			View = new ContainerView (this);
			View.AddSubview (TabBar);
			Arrange ();
		}

		internal override void ChildrenChanged ()
		{
			TabBar.SetItems (Children.Select (c => c.TabBarItem).ToArray (), false);
			base.ChildrenChanged ();
		}

		// The first child's view fills the view; the tab bar sits at the bottom.
		internal override void Arrange ()
		{
			Show (Children.Take (1), TabBar);
			TabBar.Frame = new CGRect (0, View.Bounds.Height - 49, View.Bounds.Width, 49);
		}
	}

	// On a phone the split view shows its first controller.
	[Register ("UISplitViewController")]
	public class UISplitViewController : UIViewController
	{
		public UISplitViewController ()
		{
		}

		protected internal UISplitViewController (IntPtr handle) : base (handle)
		{
		}

		public UIViewController [] ViewControllers {
			set {
				foreach (var controller in value)
					AddChildViewController (controller);
			}
		}

		public UISplitViewControllerDisplayMode PreferredDisplayMode { get; set; }

		internal override void LoadView ()
		{
			View = new ContainerView (this);
			Arrange ();
		}

		internal override void Arrange ()
		{
			Show (Children.Take (1), null);
		}
	}

	[Register ("UIPageViewController")]
	public class UIPageViewController : UIViewController
	{
		UIViewController [] pages = new UIViewController [0];

		public UIPageViewController (UIPageViewControllerTransitionStyle style, UIPageViewControllerNavigationOrientation navigationOrientation, UIPageViewControllerSpineLocation spineLocation)
		{
			SpineLocation = spineLocation;
		}

		protected internal UIPageViewController (IntPtr handle) : base (handle)
		{
		}

		public UIPageViewControllerSpineLocation SpineLocation { get; }

		public UIPageViewControllerDelegate Delegate { get; set; }

		/// <summary>
		/// The completion handler is never called, whereas UIKit calls it when the transition ends.
		/// </summary>
		public void SetViewControllers (UIViewController [] viewControllers, UIPageViewControllerNavigationDirection direction, bool animated, Action<bool> completionHandler)
		{
			pages = viewControllers;
			foreach (var controller in viewControllers)
				AddChildViewController (controller);
		}

		internal override void LoadView ()
		{
			View = new ContainerView (this);
			Arrange ();
		}

		// The pages shown stand side by side.
		internal override void Arrange ()
		{
			Show (pages, null);
			var bounds = View.Bounds;
			for (int i = 0; i < pages.Length; i++)
				pages [i].View.Frame = new CGRect (i * bounds.Width / pages.Length, 0, bounds.Width / pages.Length, bounds.Height);
		}
	}

	[Register ("UIPageViewControllerDelegate")]
	public class UIPageViewControllerDelegate : NSObject
	{
		public UIPageViewControllerDelegate ()
		{
		}

		protected internal UIPageViewControllerDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual UIPageViewControllerSpineLocation GetSpineLocation (UIPageViewController pageViewController, UIInterfaceOrientation orientation)
		{
			return pageViewController.SpineLocation;
		}
	}

	[Register ("UICollectionViewController")]
	public class UICollectionViewController : UIViewController
	{
		readonly UICollectionViewLayout layout;

		public UICollectionViewController (UICollectionViewLayout layout)
		{
			this.layout = layout;
		}

		protected internal UICollectionViewController (IntPtr handle) : base (handle)
		{
		}

		internal override void LoadView ()
		{
			View = new UICollectionView (UIScreen.MainScreen.Bounds, layout);
		}
	}

	[Register ("UITableViewController")]
	public class UITableViewController : UIViewController
	{
		public UITableViewController ()
		{
		}

		protected internal UITableViewController (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UISearchController")]
	public class UISearchController : UIViewController
	{
		public UISearchController ()
		{
		}

		protected internal UISearchController (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UISearchDisplayController")]
	public class UISearchDisplayController : NSObject
	{
	}
}
