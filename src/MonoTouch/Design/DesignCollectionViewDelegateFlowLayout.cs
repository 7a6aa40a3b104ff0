/*
 * Supplies per-item sizes to a collection view from the design document: a cell element with a
 * customSize child is parsed through a child ParseContext into a size, and any other cell gets the
 * flow layout's shared ItemSize.
 */
using CoreGraphics;

namespace MonoTouch.Design {
	public class DesignCollectionViewDelegateFlowLayout : UIKit.UICollectionViewDelegateFlowLayout {
		private ParseContext context;

		public DesignCollectionViewDelegateFlowLayout (ParseContext context)
		{
			this.context = context;
		}

		public override CGSize GetSizeForItem (UIKit.UICollectionView collectionView, UIKit.UICollectionViewLayout layout, Foundation.NSIndexPath indexPath)
		{
			var cell = context.CellElement (indexPath);
			var customSize = cell.ElementByKey ("customSize");
			if (customSize != null) {
				var result = context.Parser.ParseCore (new ParseContext (context, customSize));
				var size = (System.Drawing.SizeF)result;
				return new CoreGraphics.CGSize (size.Width, size.Height);
			} else
				return ((UIKit.UICollectionViewFlowLayout)layout).ItemSize;
		}
	}
}
