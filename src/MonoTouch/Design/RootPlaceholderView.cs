/*
 * Supplies an empty view subclass and a view controller whose view is an instance of it.
 */
using UIKit;
using CoreGraphics;

namespace MonoTouch.Design
{
	class RootPlaceholderView : UIView
	{
		public RootPlaceholderView ()
		{
		}
	}

	class RootPlaceholderViewController : UIViewController
	{
		public RootPlaceholderViewController() {
			View = new RootPlaceholderView ();
		}
	}
}
