/*
 * Feeds a UICollectionView from the designer XML held by a ParseContext. There is one section, and
 * each child of the "cells" element is one item. Each cell, header or footer is dequeued by its
 * reuseIdentifier attribute, and its XML subtree is then reparsed onto the native view. A missing
 * identifier is reported as an error on the matching model object, and the view gets a 1-point
 * white border. A header or footer with no XML element gets a plain placeholder view, registered
 * on demand.
 */
using System;
using Foundation;
using UIKit;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Designer;
using System.Collections.Generic;

namespace MonoTouch.Design
{
	public class DesignCollectionViewSource : UICollectionViewDataSource
	{
		/// <summary>
		/// Default ids stand in when the XML gives no reuse identifier; placeholder ids are used
		/// when no header or footer element exists at all.
		/// </summary>
		public const string DefaultCellId = "__defaultCell";
		public const string DefaultHeaderId = "__defaultHeader";
		public const string DefaultFooterId = "__defaultFooter";
		public const string PlaceholderHeaderId = "__placeholderHeader";
		public const string PlaceholderFooterId = "__placeholderFooter";

		/// <summary>
		/// Parent context whose ModelObject is cast to ProxiedCollectionView and whose Cache and
		/// Parser are reused by Reparse.
		/// </summary>
		ParseContext context;
		
		public DesignCollectionViewSource (ParseContext context)
		{
			this.context = context;
		}
		
		#region implemented abstract members of UICollectionViewDataSource
		
		/// <summary>
		/// Item N maps to both the Nth child of "cells" and model subview N; for example, item 2
		/// reads the third cell element and sets the error on Subviews[2].
		/// </summary>
		public override UICollectionViewCell GetCell (UICollectionView collectionView, NSIndexPath indexPath)
		{
			ProxiedException pe = null;
			
			XElement element = context.CellElement (indexPath);
			
			string reuseIdentifier = element.AttributeOrDefault ("reuseIdentifier", (string)null);
			
			// A missing identifier does not stop rendering: the default id is dequeued instead,
			// and the error goes to both the parse and the model subview.
			if (string.IsNullOrWhiteSpace (reuseIdentifier)) {
				pe = new ProxiedException ("Collection view cells must have reuse identifiers.");
				reuseIdentifier = DefaultCellId;
			}
			
			var cell = (UICollectionViewCell)collectionView.DequeueReusableCell (new NSString (reuseIdentifier), indexPath);
			
			Reparse (element, cell, pe);
			
			var view = (ProxiedCollectionView)context.ModelObject;
			var subview = view.Subviews[(int)indexPath.Item];
			// pe is still null here when the identifier was present.
			subview.SetError (pe);
			
			AddWhiteBorder (cell);
			
			return cell;
		}

		public override UICollectionReusableView GetViewForSupplementaryElement (UICollectionView collectionView, NSString elementKind, NSIndexPath indexPath)
		{
			XElement element;

			string reuseIdentifier = null;
			string defaultId = null;
			ProxiedException pe = null;

			UICollectionElementKindSection kindSection;

			if (elementKind == UICollectionElementKindSectionKey.Header) {
				kindSection = UICollectionElementKindSection.Header;
				
				element = context.AsXElement.ElementByKey ("sectionHeaderView");
				if (element == null) {
					reuseIdentifier = PlaceholderHeaderId;
					collectionView.RegisterClassForSupplementaryView (typeof (UICollectionReusableView), UICollectionElementKindSection.Header, (NSString)reuseIdentifier);
				} else {
					defaultId = DefaultHeaderId;
				}
			} else if (elementKind == UICollectionElementKindSectionKey.Footer) {
				kindSection = UICollectionElementKindSection.Footer;
				
				element = context.AsXElement.ElementByKey ("sectionFooterView");
				if (element == null) {
					reuseIdentifier = PlaceholderFooterId;
					collectionView.RegisterClassForSupplementaryView (typeof (UICollectionReusableView), UICollectionElementKindSection.Footer, (NSString)reuseIdentifier);
				} else {
					defaultId = DefaultFooterId;
				}
			} else {
				// Only the header and footer kinds are handled; any other kind throws.
				throw new NotImplementedException (elementKind.ToString ());
			}

			// reuseIdentifier is still null only when an XML element was found, so element is
			// non-null in this branch.
			if (string.IsNullOrWhiteSpace (reuseIdentifier)) {
				reuseIdentifier = element.AttributeOrDefault ("reuseIdentifier", (string)null);
				if (string.IsNullOrWhiteSpace (reuseIdentifier)) {
					pe = new ProxiedException ("Collection view header or footer views must have reuse identifiers.");
					reuseIdentifier = defaultId;
				}
			}
			
			var view = (UICollectionReusableView)collectionView.DequeueReusableSupplementaryView (kindSection, new NSString (reuseIdentifier), indexPath);
			
			// Placeholder views skip reparsing, error reporting and the border.
			if (element != null) {
				Reparse (element, view, pe);
				
				ProxiedCollectionReusableView modelView = null;
				switch (kindSection) {
					case UICollectionElementKindSection.Header:
						modelView = ((ProxiedCollectionView)context.ModelObject).HeaderView;
						break;
					case UICollectionElementKindSection.Footer:
					modelView = ((ProxiedCollectionView)context.ModelObject).FooterView;
						break;
				}
				modelView.SetError (pe);
				
				AddWhiteBorder (view);
			}

			return view;
		}
		
		/// <summary>
		/// Always one section, because all cells come from the single "cells" list.
		/// </summary>
		public override nint NumberOfSections (UICollectionView collectionView)
		{
			return 1;
		}
		
		public override nint GetItemsCount (UICollectionView collectionView, nint section)
		{
			// The section argument is ignored, since there is only one section.
			return context.CellCount ();
		}
		#endregion

		/// <summary>
		/// Drops the cached parse entries for every id in the subtree, so the subtree is parsed
		/// afresh onto the dequeued view through a child context rooted at the cell element.
		/// </summary>
		void Reparse (XElement cell, UIView native, ProxiedException error)
		{
			// Removes old parsing data
			foreach (var element in cell.DescendantsAndSelf ()) {
				var id = element.GetId ();
				if (id != null)
						context.Cache.Remove (id);
			}
			
			// Removes any frame that has been applied to the cell itself
			cell.RemoveByKey ("frame");
			
			var cellContext = new ParseContext (context, cell, /* propertyInfo */ null, null);
			
			context.Parser.ParseCore (cellContext, native, error);
		}
		
		static void AddWhiteBorder (UIView view)
		{
			view.Layer.BorderColor = UIColor.White.CGColor;
			view.Layer.BorderWidth = 1;
		}
	}

	static class ParseContextCollectionViewEx
	{
		public static XElement CellsElement (this ParseContext context)
		{
			return context.AsXElement.Element ("cells");
		}
		
		/// <summary>
		/// Returns zero when there is no "cells" element, so an empty design shows no items.
		/// </summary>
		public static int CellCount (this ParseContext context)
		{
			var element = CellsElement (context);
			if (element == null)
				return 0;
			return element.Elements ().Count ();
		}

		public static XElement CellElement (this ParseContext context, NSIndexPath indexPath)
		{
			// ElementAt throws ArgumentOutOfRangeException when the item index is past the last
			// cell element.
			return CellsElement (context).Elements ().ElementAt ((int)indexPath.Item);
		}
	}
}
