/*
 * A view controller whose view is a PlaceholderView built from the given text, optional subtext
 * and style. ActualType and ActualObject are read back from that view, so both properties throw
 * InvalidCastException if View is replaced with anything other than a PlaceholderView.
 */
using System;
using UIKit;

namespace MonoTouch.Design
{
	public class PlaceholderViewController : UIViewController, IPlaceholder
	{
		public Type ActualType {
			get {
				return ((PlaceholderView)View).ActualType;
			}
		}
		public object ActualObject {
			get {
				return ((PlaceholderView)View).ActualObject;
			}
		}

		public PlaceholderViewController (string text, PlaceholderStyle style, Type actualType = null, object actualObject = null)
		{
			View = new PlaceholderView (text, style, actualType, actualObject);
		}

		public PlaceholderViewController (string text, string subtext, PlaceholderStyle style, Type actualType = null, object actualObject = null)
		{
			View = new PlaceholderView (text, subtext, style, actualType, actualObject);
		}

		public override string ToString ()
		{
			return string.Format ("[PlaceholderViewController: ActualType={0}: {1}]", ActualType, View);
		}
	}
}
