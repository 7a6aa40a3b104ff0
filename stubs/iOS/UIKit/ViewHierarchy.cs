// Stand-in for the iOS platform: what SockPuppetGizmo's SPGenerateViewHierarchyFromPlist builds from a
// watch interface plist: a controller whose view is a scroll view (a 38 mm watch screen), a status bar,
// and one view per item plist (its "items", nested), keyed by an NSValue holding the item plist.
// Items stack from the top, each as wide as its parent and 30 points high.
using System;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	static class ViewHierarchy
	{
		public static NSDictionary FromPlist (NSDictionary plist, NSObject root)
		{
			var controller = (NSDictionary) ((NSDictionary) plist ["controllers"]) [(NSString) root];
			var view = new UIScrollView { Frame = new CGRect (0, 0, 136, 170) };
			var result = new NSMutableDictionary ();
			result ["ROOT_CONTROLLER"] = new UIViewController { View = view };
			result ["ROOT_VIEW"] = view;
			result ["STATUS_BAR"] = new UIView { Frame = new CGRect (0, 0, 136, 19) };
			AddItems (controller, view, result);
			return result;
		}

		static void AddItems (NSDictionary parent, UIView superview, NSDictionary result)
		{
			if (!(parent ["items"] is NSArray items))
				return;
			nfloat y = 0;
			foreach (var item in items.Items) {
				var view = new UIView { Frame = new CGRect (0, y, superview.Frame.Width, 30) };
				y += 30;
				superview.AddSubview (view);
				result.Items [new NSValue (item)] = view;
				AddItems ((NSDictionary) item, view, result);
			}
		}
	}
}
