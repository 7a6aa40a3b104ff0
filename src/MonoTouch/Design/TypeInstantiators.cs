/*
 * Factory methods turn parsed storyboard XML elements, reached through a ParseContext, into UIKit
 * and Foundation objects for the designer. Each one reads attributes from context.AsXElement and
 * uses a fixed default when an attribute is absent. Some call back into context.Parser.ParseCore
 * to build nested elements such as frames and layouts. Container controllers get placeholder views
 * carrying instruction text instead of real children. Constraints look up their items in
 * context.Cache, so those items must already be parsed when a constraint is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Drawing;
using System.Globalization;
using Foundation;
using UIKit;
using CoreGraphics;
using ObjCRuntime;


namespace MonoTouch.Design
{
	static class TypeInstantiators
	{
		/// <summary>
		/// Every delegate made by CreatePageViewController is appended here and nothing in this
		/// class removes it, so the managed delegates stay reachable for the life of the process.
		/// </summary>
		static List<PageViewControllerDelegate> Delegates = new List<PageViewControllerDelegate> ();

		public static UIVisualEffectView CreateVisualEffectView (ParseContext context)
		{
			var blurElement = context.AsXElement.Element ("blurEffect");
			if (blurElement != null) {
				// A missing blurEffect element or an empty style falls through to a plain effect
				// view with no effect.
				var blurStyle = blurElement.AttributeOrDefault ("style", null);
				if (!String.IsNullOrEmpty (blurStyle)) {
					var blurEffect = UIBlurEffect.FromStyle (XmlEnumMapper.XmlToEnum<UIBlurEffectStyle> (blurStyle));
					return new UIVisualEffectView (blurEffect);
				}
			}
			return new UIVisualEffectView ();
		}

		public static UINavigationController CreateNavigationController (ParseContext context)
		{
			// The navigation controller is built around a root controller whose view is a
			// placeholder with instruction text.
			var firstController = new UIViewController
			{
				View = new PlaceholderView ("Navigation Controller", "Ctrl+drag from here to set root view controller.", PlaceholderStyle.ViewController)
			};
			return new UINavigationController (firstController);
		}

		public static UIPageViewController CreatePageViewController (ParseContext context)
		{
			// The defaults are page curl, horizontal and a Min spine, and each is replaced only
			// when its attribute is present.
			var style = UIPageViewControllerTransitionStyle.PageCurl;
			if (context.AsXElement.Attribute ("transitionStyle") != null)
				style = ServerTypeSystem.XmlToEnum<UIPageViewControllerTransitionStyle> (context.AsXElement.AttributeOrDefault ("transitionStyle", null));
			var orientation = UIPageViewControllerNavigationOrientation.Horizontal;
			if (context.AsXElement.Attribute ("navigationOrientation") != null)
				orientation = ServerTypeSystem.XmlToEnum<UIPageViewControllerNavigationOrientation> (context.AsXElement.AttributeOrDefault ("navigationOrientation", null));
			var spineLocation = UIPageViewControllerSpineLocation.Min;
			if (context.AsXElement.Attribute ("spineLocation") != null)
				spineLocation = ServerTypeSystem.XmlToEnum<UIPageViewControllerSpineLocation> (context.AsXElement.AttributeOrDefault ("spineLocation", null));
			var pageViewController = new UIPageViewController (style, orientation, spineLocation);
			// A Mid spine shows two pages side by side, and UIKit then requires two controllers in
			// SetViewControllers; every other spine location needs one. The value is read back
			// from the controller, not from the local variable.
			int count = (pageViewController.SpineLocation == UIPageViewControllerSpineLocation.Mid ? 2 : 1);
			var controllers = new UIViewController [count];
			for (int i = 0; i < controllers.Length; i++) {
				controllers [i] = new UIViewController
				{
					View = new PlaceholderView ("Page View Controller", PlaceholderStyle.ViewController)
				};
			}
			// The pages are set without animation and with no completion handler.
			pageViewController.SetViewControllers (controllers, UIPageViewControllerNavigationDirection.Forward, false, null);
			var del = new PageViewControllerDelegate ();
			pageViewController.Delegate = del;
			Delegates.Add (del);

			// This is a bit hacky, since the view property should be private. But we need it...
			GC.KeepAlive (pageViewController.View);
			return pageViewController;
		}

		public class PageViewControllerDelegate : UIPageViewControllerDelegate
		{
			public PageViewControllerDelegate ()
			{
			}

			/// <summary>
			/// Returns the spine location the controller already has, so an orientation change
			/// never moves the spine.
			/// </summary>
			public override UIPageViewControllerSpineLocation GetSpineLocation (UIPageViewController pageViewController, UIInterfaceOrientation orientation)
			{
				return pageViewController.SpineLocation;
			}
		}

		public static UISplitViewController CreateSplitViewController (ParseContext context)
		{
			// Both the master and the detail slot are filled with identical placeholder
			// controllers.
			var controller = new UISplitViewController
			{
				ViewControllers = new UIViewController[]
				{
					new PlaceholderViewController("Split View Controller", "Ctrl+drag from here to set master/detail.", PlaceholderStyle.ViewController),
					new PlaceholderViewController("Split View Controller", "Ctrl+drag from here to set master/detail.", PlaceholderStyle.ViewController),
				}
			};
			// On iOS 8 and later the primary pane starts hidden; earlier systems keep their
			// default display.
			if (ServerParser.AtLeastiOS8)
				controller.PreferredDisplayMode = UISplitViewControllerDisplayMode.PrimaryHidden;
			return controller;
		}


		public static UITabBarController CreateTabBarController (ParseContext context)
		{
			var placeholder = new PlaceholderView ("Tab Bar Controller", "Ctrl+drag from here to add a tab.", PlaceholderStyle.ViewController);
			var controller = new UITabBarController
			{
			};
			// The controller has no child controllers, so the placeholder goes straight into its
			// view beneath the tab bar, which stays on top. Reading View here also loads that
			// view.
			controller.View.InsertSubviewBelow (placeholder, controller.TabBar);
			return controller;
		}

		public static UICollectionViewController CreateCollectionViewController (ParseContext context)
		{
			var view = context.AsXElement.ElementByKey ("view");
			// If there is no view element, the null passes through, and a default flow layout is
			// used.
			var layoutElement = view?.ElementByKey ("collectionViewLayout");
			// A layout element is parsed recursively through the parser with a child context.
			var layout = layoutElement != null ? (UICollectionViewLayout) context.Parser.ParseCore (new ParseContext (context, layoutElement, null)) : new UICollectionViewFlowLayout ();
			return new UICollectionViewController (layout);
		}

		public static UICollectionView CreateCollectionView (ParseContext context)
		{
			var frameElement = context.AsXElement.ElementByKey ("frame");
			var layoutElement = context.AsXElement.ElementByKey ("collectionViewLayout");
			// A missing frame gives an empty rectangle, and a missing layout gives a default flow
			// layout.
			var frame = frameElement != null ? (RectangleF) context.Parser.ParseCore (new ParseContext (context, frameElement, null)) : RectangleF.Empty;
			var layout = layoutElement != null ? (UICollectionViewLayout) context.Parser.ParseCore (new ParseContext (context, layoutElement, null)) : new UICollectionViewFlowLayout ();
			var result = new UICollectionView (frame, layout) {
				DataSource = new DesignCollectionViewSource (context)
			};
			// The flow-layout delegate is attached only when the layout is a flow layout or a
			// subclass of it; other layouts get no delegate.
			if (layout is UICollectionViewFlowLayout)
				result.WeakDelegate = new DesignCollectionViewDelegateFlowLayout (context);
			return result;
		}

		public static UICollectionViewFlowLayout CreateCollectionViewFlowLayout (ParseContext context)
		{
			var layout = new UICollectionViewFlowLayout ();
			// Any missing size becomes a zero size through GetValueOrDefault.
			layout.HeaderReferenceSize = context.AsXElement.GetSize ("headerReferenceSize").GetValueOrDefault ();
			layout.FooterReferenceSize = context.AsXElement.GetSize ("footerReferenceSize").GetValueOrDefault ();
			layout.ItemSize = context.AsXElement.GetSize ("itemSize").GetValueOrDefault ();

			// A missing sectionInset is replaced by an empty element, so every edge reads 0.
			var insetElement = context.AsXElement.ElementByKey ("sectionInset") ?? new XElement ("inset");
			// UIEdgeInsets takes top, left, bottom and right, mapped from minY, minX, maxY and
			// maxX. For example, minY=10 and maxX=5 give (10, 0, 0, 5).
			layout.SectionInset = new UIEdgeInsets (
				insetElement.AttributeOrDefault ("minY", 0f),
				insetElement.AttributeOrDefault ("minX", 0f),
				insetElement.AttributeOrDefault ("maxY", 0f),
				insetElement.AttributeOrDefault ("maxX", 0f)
				);
			layout.MinimumInteritemSpacing = context.AsXElement.AttributeOrDefault ("minimumInteritemSpacing", 0f);
			layout.MinimumLineSpacing = context.AsXElement.AttributeOrDefault ("minimumLineSpacing", 0f);
			// With no attribute, the scroll direction falls back to vertical.
			layout.ScrollDirection = ServerTypeSystem.XmlToEnum<UICollectionViewScrollDirection> (context.AsXElement.AttributeOrDefault ("scrollDirection", "vertical"));
			return layout;
		}

		public static UIBarButtonItem CreateBarButtonItem (ParseContext context)
		{
			var systemItem = context.AsXElement.Attribute ("systemItem");
			// An item with no systemItem attribute is a plain bar button item.
			if (systemItem == null)
				return new UIBarButtonItem ();
			UIView customView = null;
			UIBarButtonSystemItem systemItemValue = ServerTypeSystem.XmlToEnum<UIBarButtonSystemItem> (systemItem.Value);
			// The two space items are given custom views of the FlexibleSpaceView and
			// FixedSpaceView types. Every other system item keeps a null CustomView.
			if (systemItemValue == UIBarButtonSystemItem.FlexibleSpace)
				customView = new FlexibleSpaceView ();
			if (systemItemValue == UIBarButtonSystemItem.FixedSpace)
				customView = new FixedSpaceView ();
			return new UIBarButtonItem (systemItemValue)
			{
				CustomView = customView
			};
		}

		public static UITableViewCell CreateTableViewCell (ParseContext context)
		{
			UITableViewCell cell;
			XElement e = context.AsXElement;
			// The style is nullable so that a missing attribute can take the separate native
			// constructor path below.
			UITableViewCellStyle? style = e.Attribute ("style") != null ? (UITableViewCellStyle?) ServerTypeSystem.XmlToEnum<UITableViewCellStyle> (e.Attribute ("style").Value) : null;
			if (style.HasValue)
				cell = new UITableViewCell (style.Value, e.AttributeOrDefault ("reuseIdentifier", null));
			else
				cell = NativeExtensions.UITableViewCellWithFrameReuseIdentifier (RectangleF.Empty, e.AttributeOrDefault ("reuseIdentifier", null));
			return cell;
		}

		public static UITableView CreateTableView (ParseContext context)
		{
			XElement e = context.AsXElement;
			UITableView tableView;
			XAttribute styleAttribute = e.Attribute ("style");
			if (styleAttribute == null)
				tableView = new UITableView ();
			else
				tableView = new UITableView (RectangleF.Empty, ServerTypeSystem.XmlToEnum<UITableViewStyle> (styleAttribute.Value));
			XAttribute modeAttribute = e.Attribute ("dataMode");
			// dataMode is compared exactly and is case-sensitive. "prototypes" and "static" add a
			// subtitle to the footer placeholder; any other value, or no attribute, gives a
			// placeholder with a title only.
			if (modeAttribute != null && modeAttribute.Value == "prototypes")
				tableView.TableFooterView = new PlaceholderView ("Table View", "Prototype Content", PlaceholderStyle.TableView);
			else if (modeAttribute != null && modeAttribute.Value == "static")
				tableView.TableFooterView = new PlaceholderView ("Table View", "Static Content", PlaceholderStyle.TableView);
			else
				tableView.TableFooterView = new PlaceholderView ("Table View", PlaceholderStyle.TableView);
			return tableView;
		}

		public static UIActivityIndicatorView CreateActivityView (ParseContext context)
		{
			var activityView = new UIActivityIndicatorView ();
			// A new indicator is not animating, so HidesWhenStopped is turned off to keep it
			// visible.
			activityView.HidesWhenStopped = false;
			activityView.Hidden = false;
			return activityView;
		}

		public static UITextField CreateTextField (ParseContext context)
		{
			var field = new UITextField ();
			field.AutocapitalizationType = UITextAutocapitalizationType.None;
			field.AdjustsFontSizeToFitWidth = true;
			return field;
		}
		
		public static UILabel CreateLabel (ParseContext context)
		{
			var label = new UILabel ();
			// Labels start with a clear background instead of the UIKit default.
			label.BackgroundColor = UIColor.Clear;
			return label;
		}

		public static UIImageView CreateImageView (ParseContext context)
		{
			return new DesignerImageView ();
		}

		public static UIScrollView CreateScrollView (ParseContext context)
		{
			return new DesignerScrollView ();
		}

		public static UISlider CreateSlider (ParseContext context)
		{
			XElement element = context.AsXElement;
			var slider = new UISlider ();
			string value = element.AttributeOrDefault ("value", null);
			string minValue = element.AttributeOrDefault ("minValue", null);
			string maxValue = element.AttributeOrDefault ("maxValue", null);
			// UISlider clamps its value to its current range. The maximum and minimum are
			// therefore set first, and the value last, so that a value of 50 in a range of 10 to
			// 100 is not clamped to the default range of 0 to 1.
			if (maxValue != null)
				slider.MaxValue = maxValue.ToDesignerFloat ();
			if (minValue != null)
				slider.MinValue = minValue.ToDesignerFloat ();
			if (value != null)
				slider.Value = value.ToDesignerFloat ();
			return slider;
		}

		public static UIButton CreateButton (ParseContext context)
		{
			XElement e = context.AsXElement;
			XAttribute type = e.Attribute ("buttonType");
			if (type != null) {
				// A buttonType attribute selects the system button type; without it, a plain
				// UIButton is returned.
				return UIButton.FromType (ServerTypeSystem.XmlToEnum<UIButtonType> (type.Value));
			}
			return new UIButton ();
		}

		public static UITabBarItem CreateTabBarItem (ParseContext context)
		{
			XElement e = context.AsXElement;
			XAttribute type = e.Attribute ("systemItem");
			if (type != null) {
				// A system tab bar item is created with tag 0.
				return new UITabBarItem (ServerTypeSystem.XmlToEnum<UITabBarSystemItem> (type.Value), 0);
			}
			return new UITabBarItem ();
		}

		public static NSTextTab CreateTextTab (ParseContext context)
		{
			var alignment = XmlEnumMapper.XmlToEnum<UITextAlignment> (
				context.AsXElement.AttributeOrDefault ("alignment", null));
			// The location defaults to 0, and the tab is made with an empty options dictionary.
			float location = context.AsXElement.AttributeOrDefault ("location", 0f);
			return new NSTextTab (alignment, location, new NSDictionary ());
		}

		public static UIPickerView CreatePickerView (ParseContext context)
		{
			var model = new DefaultPickerViewModel ();
			var picker = new UIPickerView ();
			picker.Model = model;
			picker.ShowSelectionIndicator = context.AsXElement.Attribute ("showsSelectionIndicator") == null;
			// Row 2 of component 0 is selected without animation; that is the middle of the five
			// sample rows.
			picker.Select (2, 0, false);
			return picker;
		}

		public static UIPageControl CreatePageControl (ParseContext context)
		{
			var e = context.AsXElement;
			var pageControl = new UIPageControl ();
			// Without attributes, the control shows page 0 of 3 pages.
			pageControl.CurrentPage = e.AttributeOrDefault ("currentPage", 0);
			pageControl.Pages = e.AttributeOrDefault ("numberOfPages", 3);
			return pageControl;
		}

		public static UIView CreateView (ParseContext context)
		{
			// Container views are drawn as a centered placeholder; every other view element gets a
			// plain UIView.
			if (context.LocalName == "containerView")
				return new PlaceholderView ("Container View", PlaceholderStyle.CenterView);
			else
				return new UIView ();
		}

		public static UIEdgeInsets CreateEdgeInset (ParseContext context)
		{
			// This uses the same minY/minX/maxY/maxX to top/left/bottom/right mapping as the flow
			// layout's section inset.
			return new UIEdgeInsets (
				context.AsXElement.AttributeOrDefault ("minY", 0f),
				context.AsXElement.AttributeOrDefault ("minX", 0f),
				context.AsXElement.AttributeOrDefault ("maxY", 0f),
				context.AsXElement.AttributeOrDefault ("maxX", 0f)
				); 
		}

		public static NSData CreateMutableData (ParseContext context)
		{
			return CreateMutableData (context.AsXElement);
		}

		static NSData CreateMutableData (XElement element)
		{
			// The element's text must be Base64, because Convert.FromBase64String throws a
			// FormatException on any other text.
			return NSData.FromArray(Convert.FromBase64String(element.Value));
		}

		public static NSDate CreateDate (ParseContext context)
		{
			XElement element = context.AsXElement;
			var timeIntervalAttribute = element.Attribute ("timeIntervalSinceReferenceDate");
			// The attribute is required, since a missing one fails on .Value. It is parsed with
			// the invariant culture, so the decimal separator is always '.'. The number is the
			// count of seconds relative to Cocoa's reference date.
			var value = double.Parse (timeIntervalAttribute.Value, CultureInfo.InvariantCulture);
			return NSDate.FromTimeIntervalSinceReferenceDate (value);
		}

		public static NSLocale CreateLocale (ParseContext context)
		{
			XElement element = context.AsXElement;
			var locIdAttribute = element.Attribute ("localeIdentifier");
			// The localeIdentifier attribute is required and is passed unchanged to NSLocale.
			return new NSLocale (locIdAttribute.Value);
		}

		public static NSTimeZone CreateTimeZone (ParseContext context)
		{
			XElement element = context.AsXElement;
			// The first child element holds the Base64 time zone data. First() throws an
			// InvalidOperationException if the element has no children.
			var dataElement = element.Elements ().First ();
			var nameAttribute = element.Attribute ("name");
			return new NSTimeZone (nameAttribute.Value, CreateMutableData (dataElement));
		}

		public static IUILayoutSupport CreateLayoutGuide (ParseContext context)
		{
			UIViewController viewController;
			// The owning view controller is found either from a Scene parent or from a
			// LayoutGuides parent whose own parent is a proxied view controller. Any other parent
			// throws a NotSupportedException.
			if (context.ParentModel is Scene) {
				var scene = (Scene)context.ParentModel;
				viewController = (UIViewController)scene.ViewController.ProxiedObject;
			}
			else if (context.ParentModel is LayoutGuides && context.ParentModel.Parent is ProxiedViewController) {
				viewController = (UIViewController)((ProxiedViewController)context.ParentModel.Parent).ProxiedObject;
			}
			else {
				throw new NotSupportedException ();
			}
			// The type attribute, or null, is passed to the view controller's CreateLayoutGuide
			// extension.
			return viewController.CreateLayoutGuide (context.AsXElement.AttributeOrDefault ("type", null));
		}

		public static NSLayoutConstraint CreateConstraint (ParseContext context)
		{
			XElement element = context.AsXElement;
			SizeClass? sizeClass = context.Storyboard?.CurrentSizeClass;
			string firstItem = element.AttributeOrDefault ("firstItem", null);
			string secondItem = element.AttributeOrDefault ("secondItem", "");
			// The constant is read for the storyboard's current size class when a storyboard is
			// present; otherwise the size class is null.
			var constant = element.AttributeOrDefault("constant", sizeClass, "0").ToDesignerFloat();
			var multiplier = element.AttributeOrDefault("multiplier", "1").ToDesignerFloat();
			var firstAttribute = element.AttributeOrDefault("firstAttribute", "NoAttribute").ToDesignerEnum<NSLayoutAttribute>();
			var secondAttribute = element.AttributeOrDefault("secondAttribute", "NoAttribute").ToDesignerEnum<NSLayoutAttribute>();
			var relation = element.AttributeOrDefault("relation", "Equal").ToDesignerEnum<NSLayoutRelation>();
			var priority = element.AttributeOrDefault("priority", "1000").ToDesignerFloat();

			// When firstItem is absent, the constraint refers to its grandparent element, the
			// element that contains the constraint's parent.
			if (firstItem == null && element.Parent != null && element.Parent.Parent != null) {
				firstItem = (string)element.Parent.Parent.Attribute ("id");
			}
			object first, second;
			context.Cache.TryGetValue (firstItem, out first);
			// When a lookup finds nothing, the value stays null. For the second item, this gives a
			// constraint with no second item, as for a fixed width.
			context.Cache.TryGetValue (secondItem, out second);
			// Null is returned when the first item is not cached or when either side is a layout
			// guide, so callers must handle a null constraint.
			if (first == null || first is IUILayoutSupport || second is IUILayoutSupport)
				return null;
			var constraint = NSLayoutConstraint.Create ((INativeObject) first, firstAttribute, relation, (INativeObject) second, secondAttribute, multiplier, constant);
			// Priority defaults to 1000, the required priority.
			constraint.Priority = priority;
			return constraint;
		}

		class DefaultPickerViewModel : UIPickerViewModel
		{
			/// <summary>
			/// These sample rows appear in every picker built by CreatePickerView, all in one
			/// component.
			/// </summary>
			static readonly string [] defaultValues = new string [] {
				"Cambridge",
				"Boston",
				"Dublin",
				"San Francisco",
				"Belfort",
			};
			public DefaultPickerViewModel ()
			{
			}
			public override nint GetComponentCount (UIPickerView picker)
			{
				return 1;
			}
			public override nint GetRowsInComponent (UIPickerView picker, nint component)
			{
				return defaultValues.Length;
			}
			public override string GetTitle (UIPickerView picker, nint row, nint component)
			{
				// The row indexes the array directly; UIKit asks only for rows below the count
				// that GetRowsInComponent returns.
				return defaultValues [row];
			}
		}
	}
}
