// Stand-in for the iOS platform: what SockPuppetGizmo's SPGenerateViewHierarchyFromPlist builds from a
// watch interface plist: a controller whose view is a scroll view (a 38 mm watch screen), a status bar,
// and one view per item plist (its "items", a button's "content", a table's "rows" each in a
// PUICTableViewCell, nested), keyed by an NSValue holding the item plist. Items stack from the top: an
// item is as wide as its "width" (up to 1 a share of its parent's) and as high as its "height" (over 1),
// else its children, else 30 points (a separator 1).
using System;
using System.Linq;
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

		class PUICTableViewCell : UITableViewCell
		{
		}

		// Returns the height of the items.
		static nfloat AddItems (NSDictionary parent, UIView superview, NSDictionary result)
		{
			nfloat y = 0;
			var items = ((parent ["items"] as NSArray)?.Items ?? Enumerable.Empty<NSObject> ()).Append (parent ["content"]);
			foreach (NSDictionary item in items.Where (i => i != null))
				y += AddItem (item, superview, y, result).Height;
			if (parent ["rows"] is NSDictionary rows) {
				foreach (NSDictionary row in rows.Items.Values) {
					var cell = new PUICTableViewCell { Frame = new CGRect (0, y, superview.Frame.Width, 0) };
					superview.AddSubview (cell);
					cell.Frame = new CGRect (0, y, superview.Frame.Width, AddItem (row, cell, 0, result).Height);
					y += cell.Frame.Height;
				}
			}
			return y;
		}

		static CGRect AddItem (NSDictionary item, UIView superview, nfloat y, NSDictionary result)
		{
			var view = MakeView (item);
			var width = Number (item, "width", 1);
			view.Frame = new CGRect (0, y, width <= 1 ? superview.Frame.Width * width : width, 0);
			superview.AddSubview (view);
			result.Items [new NSValue (item)] = view;
			var height = Number (item, "height", 0);
			var children = AddItems (item, view, result);
			view.Frame = new CGRect (0, y, view.Frame.Width, height > 1 ? height : children > 0 ? children : item ["type"]?.ToString () == "separator" ? 1 : 30);
			return view.Frame;
		}

		static nfloat Number (NSDictionary item, string key, double value)
		{
			return (nfloat) (item [key] is NSNumber n ? Convert.ToDouble (n.Value) : value);
		}

		// A group is an image view: it may have a background image, or a placeholder in the designer.
		static UIView MakeView (NSDictionary item)
		{
			var color = item ["color"] as UIColor;
			switch (item ["type"]?.ToString ()) {
			case "label":
				return new UILabel { Text = item ["text"]?.ToString (), TextColor = color };
			case "image":
				return new UIImageView { Image = item ["image"] as UIImage, TintColor = item ["tintColor"] as UIColor };
			case "group":
				return new UIImageView { Image = item ["image"] as UIImage, BackgroundColor = color };
			case "button":
				var button = new UIButton { BackgroundColor = color };
				button.SetTitle (item ["title"]?.ToString (), UIControlState.Normal);
				button.SetTitleColor (item ["titleColor"] as UIColor, UIControlState.Normal);
				return button;
			case "separator":
				return new UIView { BackgroundColor = color };
			default:
				return new UIView ();
			}
		}
	}
}
