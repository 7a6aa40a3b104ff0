// Stand-in for the iOS platform: UIViewController. A controller loads its view on first use through
// loadView in the method table (the program swizzles it), and holds its items, children and layout guides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	[Register ("UIViewController")]
	public unsafe class UIViewController : NSObject
	{
		static readonly IntPtr loadView = MethodTable.Register (typeof (UIViewController), "loadView",
			(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, void>) &LoadViewImp);

		internal readonly List<UIViewController> Children = new List<UIViewController> ();
		UIViewController parent;
		UIView view;
		UINavigationItem navigationItem;
		UITabBarItem tabBarItem;
		IUILayoutSupport topLayoutGuide, bottomLayoutGuide;

		public UIViewController ()
		{
		}

		protected internal UIViewController (IntPtr handle) : base (handle)
		{
		}

		public UIView View {
			get {
				if (view == null) {
					((delegate* unmanaged<IntPtr, IntPtr, void>) MethodTable.Lookup (this, loadView)) (Handle, loadView);
					MethodTable.Rethrow ();
				}
				return view;
			}
			set { view = value; }
		}

		[UnmanagedCallersOnly]
		static void LoadViewImp (IntPtr id, IntPtr sel)
		{
			MethodTable.Catch (() => ((UIViewController) Runtime.GetNSObject (id)).LoadView ());
		}

		// The stand-in's loadView: a plain view the size of the screen (containers add their bars).
		internal virtual void LoadView ()
		{
			View = new UIView (UIScreen.MainScreen.Bounds);
		}

		public bool IsViewLoaded => view != null;

		// Down to the bottom of the navigation bar, else of the status bar.
		public IUILayoutSupport TopLayoutGuide => topLayoutGuide ??= new LayoutGuide (() => {
			var bar = NavigationController?.NavigationBar;
			return bar == null || bar.Hidden ? UIApplication.SharedApplication.StatusBarFrame.Height : bar.Frame.Bottom;
		});

		// Up to the top of the tab bar and toolbar shown.
		public IUILayoutSupport BottomLayoutGuide => bottomLayoutGuide ??= new LayoutGuide (() => {
			var tabBar = TabBarController?.TabBar;
			var toolbar = NavigationController?.Toolbar;
			return (tabBar == null || tabBar.Hidden ? 0 : tabBar.Frame.Height) + (toolbar == null || toolbar.Hidden ? 0 : toolbar.Frame.Height);
		});

		public UIRectEdge EdgesForExtendedLayout => UIRectEdge.All;

		public UITabBarItem TabBarItem {
			get { return tabBarItem ??= new UITabBarItem (); }
			set {
				tabBarItem = value;
				parent?.ChildrenChanged ();
			}
		}

		public UINavigationItem NavigationItem => navigationItem ??= new UINavigationItem ();

		public UINavigationController NavigationController => parent as UINavigationController ?? parent?.NavigationController;

		public UITabBarController TabBarController => parent as UITabBarController ?? parent?.TabBarController;

		public CGSize ContentSizeForViewInPopover { get; set; }

		public void AddChildViewController (UIViewController childController)
		{
			childController.parent?.Children.Remove (childController);
			Children.Add (childController);
			childController.parent = this;
			ChildrenChanged ();
		}

		// Containers fill their bars from their children here, and show the children's views.
		internal virtual void ChildrenChanged ()
		{
			if (IsViewLoaded)
				Arrange ();
		}

		// Containers lay out their bars and the views of the children they show.
		internal virtual void Arrange ()
		{
		}

		// The views of the children shown fill the view, below the bar; other children's views leave it.
		internal void Show (IEnumerable<UIViewController> shown, UIView bar)
		{
			foreach (var child in Children.Except (shown))
				if (child.view?.Superview == view)
					child.view.RemoveFromSuperview ();
			foreach (var child in shown) {
				if (child.View.Superview != view)
					view.InsertSubviewBelow (child.View, bar);
				child.View.Frame = view.Bounds;
			}
		}
	}

	// The view of a container controller, which arranges it when it is laid out.
	[Register ("UILayoutContainerView")]
	class ContainerView : UIView
	{
		readonly UIViewController controller;

		public ContainerView (UIViewController controller) : base (UIScreen.MainScreen.Bounds)
		{
			this.controller = controller;
		}

		public override void LayoutSubviews ()
		{
			controller.Arrange ();
		}
	}

	[Register ("_UILayoutGuide")]
	class LayoutGuide : NSObject, IUILayoutSupport
	{
		readonly Func<nfloat> length;

		public LayoutGuide (Func<nfloat> length)
		{
			this.length = length;
		}

		public nfloat Length => length ();
	}
}
