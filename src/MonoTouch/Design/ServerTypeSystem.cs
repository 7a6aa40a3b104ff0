/*
 * Translates between storyboard XML vocabulary and UIKit runtime types: element names to CLR
 * types, XML property names to reflected properties and back, XML enum strings to enum values, and
 * text style names to preferred fonts. The static constructor builds every lookup table once,
 * deriving the CLR-to-XML property table by inverting the XML-to-CLR one. Property lookups walk
 * the type's base classes, so a rename registered on UIControl or UIView also applies to
 * subclasses, and they fall back to the name itself when nothing is registered. Results of
 * XML-to-CLR property lookups are memoized per type and name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Foundation;
using ObjCRuntime;
using UIKit;
using TouchUnit.Bindings;

namespace MonoTouch.Design
{
	public static class ServerTypeSystem
	{
		/// <summary>
		/// Holds text style names without the prefix, such as "Body" or "Title1", mapped to
		/// preferred fonts.
		/// </summary>
		static readonly Dictionary<string, UIFont> UIFontStyleMap;
		/// <summary>
		/// Keyed by type and CLR property name, and built only as the inverse of XmlToClrPropMap.
		/// </summary>
		static readonly Dictionary<Tuple<Type, string>, string> ClrToXmlPropMap;
		static readonly Dictionary<Tuple<Type, string>, string> XmlToClrPropMap;
		static readonly Dictionary<string, Type> XmlToClrTypeMap;
		static readonly Dictionary<string, Type> XmlWatchKitToClrTypeMap;

		/// <summary>
		/// Memo for XmlPropertyToClrProperty, keyed by the requested type and XML name. It also
		/// stores null when no property matched, so misses are not searched again.
		/// </summary>
		static Dictionary<Tuple<Type, string>, PropertyInfo> cachedResults = new Dictionary<Tuple<Type, string>, PropertyInfo>();

		static ServerTypeSystem()
		{
			UIFontStyleMap = CreateUIFontStyleMap ();
			ClrToXmlPropMap = new Dictionary<Tuple<Type, string>, string>();
			XmlToClrPropMap = CreateXmlToClrPropMap ();
			// The inverse needs XmlToClrPropMap filled first. (UISlider, "minimumValueImage") →
			// "MinValueImage" becomes (UISlider, "MinValueImage") → "minimumValueImage", and Add
			// throws if two XML names on one type map to the same CLR name.
			foreach (var pair in XmlToClrPropMap)
				ClrToXmlPropMap.Add (Tuple.Create (pair.Key.Item1, pair.Value), pair.Key.Item2);
			XmlToClrTypeMap = CreateXmlToClrTypeMap ();
			XmlWatchKitToClrTypeMap = CreateWatchKitXmlToClrTypeMap ();
		}

		public static string[] UIFontStyles
		{
			// Returns a new sorted array on every call, so callers cannot change the map's keys
			// through it.
			get { return UIFontStyleMap.Keys.OrderBy (s => s).ToArray (); }
		}

		static Dictionary<string, UIFont> CreateUIFontStyleMap ()
		{
			// UIFontTextStyle Enum is iOS7+, so leave the dictionary empty on older iOS versions.
			var dictionary = new Dictionary<string, UIFont> ();
			// With the map empty, FromXmlFontStyle logs an error and returns PreferredBody for
			// every style name.
			if (ServerParser.IsIOS && !ServerParser.AtLeastiOS7)
				return dictionary;
			else {
				dictionary ["Body"] = UIFont.PreferredBody;
				dictionary ["Caption1"] = UIFont.PreferredCaption1;
				dictionary ["Caption2"] = UIFont.PreferredCaption2;
				dictionary ["Footnote"] = UIFont.PreferredFootnote;
				dictionary ["Headline"] = UIFont.PreferredHeadline;
				dictionary ["Subhead"] = UIFont.PreferredSubheadline;

				// Non-iOS platforms always get these four styles; iOS needs version 9 or later.
				if (!ServerParser.IsIOS || ServerParser.AtLeastiOS9) {
					// iOS9+
					dictionary ["Title1"] = UIFont.PreferredTitle1;
					dictionary ["Title2"] = UIFont.PreferredTitle2;
					dictionary ["Title3"] = UIFont.PreferredTitle3;
					dictionary ["Callout"] = UIFont.PreferredCallout;
				}
			}
			return dictionary;
		}

		static void TryAdd (Dictionary<string, NSString> dictionary, IntPtr uikit, string textStyle)
		{
			var result = Dlfcn.GetStringConstant (uikit, textStyle);
			if (result != null)
				dictionary.Add (textStyle.Replace ("UIFontTextStyle", "UICTFontTextStyle"), result);
		}

		static Dictionary<string, Type> CreateWatchKitXmlToClrTypeMap ()
		{
			// Watch kit cannot use metadata hence we need to make this mapping
			var dictionary = new Dictionary<string, Type> ();
			dictionary.Add ("controller", typeof (UIViewController));
			dictionary.Add ("controllerPlaceholder", typeof (UIViewController));
			dictionary.Add ("glanceController", typeof (UIViewController));
			dictionary.Add ("notificationController", typeof (UIViewController));
			return dictionary;
		}

		/// <summary>
		/// Element names with no entry here make XmlTypeToClrType return false. Several names share
		/// one type, such as "view" and "containerView".
		/// </summary>
		static Dictionary<string, Type> CreateXmlToClrTypeMap ()
		{
			Dictionary<string, Type> dictionary = new Dictionary<string, Type> ();
			dictionary.Add ("adBannerView", typeof (iAd.ADBannerView));
			dictionary.Add ("dataDetectorType", typeof (UIDataDetectorType));
			dictionary.Add ("datePicker", typeof (UIDatePicker));
			dictionary.Add ("mapView", typeof (MapKit.MKMapView));
			dictionary.Add ("pickerView", typeof (UIPickerView));
			dictionary.Add ("pinchGestureRecognizer", typeof (UIPinchGestureRecognizer));
			dictionary.Add ("rotationGestureRecognizer", typeof (UIRotationGestureRecognizer));
			dictionary.Add ("screenEdgePanGestureRecognizer", typeof (UIScreenEdgePanGestureRecognizer));
			dictionary.Add ("searchDisplayController", typeof (UISearchDisplayController));
			dictionary.Add ("slider", typeof (UISlider));
			dictionary.Add ("stepper", typeof (UIStepper));
			dictionary.Add ("switch", typeof (UISwitch));
			dictionary.Add ("toolbar", typeof (UIToolbar));
			dictionary.Add ("webView", typeof (UIWebView));
			dictionary.Add ("activityIndicatorView", typeof (UIActivityIndicatorView));
			dictionary.Add ("attributedString", typeof (NSMutableAttributedString));
			dictionary.Add ("avPlayerViewController", typeof (AVKit.AVPlayerViewController));
			dictionary.Add ("autoresizingMask", typeof (UIViewAutoresizing));
			dictionary.Add ("barButtonItem", typeof (UIBarButtonItem));
			dictionary.Add ("blurEffect", typeof (UIBlurEffect));
			dictionary.Add ("button", typeof (UIButton));
			dictionary.Add ("color", typeof (UIColor));
			dictionary.Add ("collectionReusableView", typeof (UICollectionReusableView));
			dictionary.Add ("collectionView", typeof (UICollectionView));
			dictionary.Add ("collectionViewCell", typeof (UICollectionViewCell));
			dictionary.Add ("collectionViewController", typeof (UICollectionViewController));
			dictionary.Add ("collectionViewLayout", typeof (UICollectionViewLayout));
			dictionary.Add ("collectionViewFlowLayout", typeof (UICollectionViewFlowLayout));
			dictionary.Add ("constraint", typeof (NSLayoutConstraint));
			dictionary.Add ("containerView", typeof (UIView));
			dictionary.Add ("control", typeof (UIControl));
			dictionary.Add ("customObject", typeof (NSObject));
			dictionary.Add ("date", typeof (NSDate));
			dictionary.Add ("dependencies", typeof (Dependencies));
			dictionary.Add ("deployment", typeof (Deployment));
			dictionary.Add ("development", typeof (Development));
			dictionary.Add ("extendedEdge", typeof (UIRectEdge));
			dictionary.Add ("rectEdge", typeof (UIRectEdge));
			dictionary.Add ("font", typeof (UIFont));
			dictionary.Add ("fontDescription", typeof (UIFont));
			dictionary.Add ("glkView", typeof (GLKit.GLKView));
			dictionary.Add ("glkViewController", typeof (GLKit.GLKViewController));
			dictionary.Add ("imageView", typeof (UIImageView));
			dictionary.Add ("inset", typeof (UIEdgeInsets));
			dictionary.Add ("edgeInsets", typeof (UIEdgeInsets));
			dictionary.Add ("integer", typeof (int));
			dictionary.Add ("label", typeof (UILabel));
			dictionary.Add ("locale", typeof (NSLocale));
			dictionary.Add ("MTKView", typeof (MetalKit.MTKView));
			dictionary.Add ("mutableData", typeof (NSData));
			dictionary.Add ("mutableString", typeof (string));
			dictionary.Add ("navigationBar", typeof (UINavigationBar));
			dictionary.Add ("navigationController", typeof (UINavigationController));
			dictionary.Add ("navigationItem", typeof (UINavigationItem));
			dictionary.Add ("offsetWrapper", typeof (UIOffset));
			dictionary.Add ("pageControl", typeof (UIPageControl));
			dictionary.Add ("panGestureRecognizer", typeof (UIPanGestureRecognizer));
			dictionary.Add ("paragraphStyle", typeof (NSMutableParagraphStyle));
			dictionary.Add ("plugIn", typeof (Plugin));
			dictionary.Add ("pageViewController", typeof (UIPageViewController));
			dictionary.Add ("progressView", typeof (UIProgressView));
			dictionary.Add ("point", typeof (PointF));
			dictionary.Add ("pongPressGestureRecognizer", typeof (UILongPressGestureRecognizer));
			dictionary.Add ("real", typeof (float));
			dictionary.Add ("rect", typeof (RectangleF));
			dictionary.Add ("sceneKitView", typeof (SceneKit.SCNView));
			dictionary.Add ("scrollView", typeof (UIScrollView));
			dictionary.Add ("searchBar", typeof (UISearchBar));
			dictionary.Add ("segmentedControl", typeof (UISegmentedControl));
			dictionary.Add ("size", typeof (SizeF));
			dictionary.Add ("splitViewController", typeof (UISplitViewController));
			dictionary.Add ("splitViewDetailSimulatedSizeMetrics", typeof (SimulatedSplitViewDetailSizeMetrics));
			dictionary.Add ("splitViewMasterSimulatedSizeMetrics", typeof (SimulatedSplitViewMasterSizeMetrics));
			dictionary.Add ("stackView", typeof (UIStackView));
			dictionary.Add ("state", typeof (State));
			dictionary.Add ("string", typeof (string));
			dictionary.Add ("swipeGestureRecognizer", typeof (UISwipeGestureRecognizer));
			dictionary.Add ("tabBar", typeof (UITabBar));
			dictionary.Add ("tabBarController", typeof (UITabBarController));
			dictionary.Add ("tabBarItem", typeof (UITabBarItem));
			dictionary.Add ("tableView", typeof (UITableView));
			dictionary.Add ("tableViewCell", typeof (UITableViewCell));
			dictionary.Add ("tableViewController", typeof (UITableViewController));
			dictionary.Add ("tableViewSection", typeof (ProxiedTableViewSection));
			dictionary.Add ("tapGestureRecognizer", typeof (UITapGestureRecognizer));
			dictionary.Add ("textAttributes", typeof (UIStringAttributes));
			dictionary.Add ("textField", typeof (UITextField));
			dictionary.Add ("textTab", typeof (NSTextTab));
			dictionary.Add ("toolbarItems", typeof (ToolbarItems));
			dictionary.Add ("textView", typeof (UITextView));
			dictionary.Add ("timeZone", typeof (NSTimeZone));
			dictionary.Add ("view", typeof (UIView));
			dictionary.Add ("viewController", typeof (UIViewController));
			dictionary.Add ("viewControllerLayoutGuide", typeof (IUILayoutSupport));
			dictionary.Add ("viewControllerPlaceholder", typeof (UIViewController));
			dictionary.Add ("visualEffectView", typeof (UIVisualEffectView));
			dictionary.Add ("window", typeof (UIWindow));
			return dictionary;
		}

		/// <summary>
		/// Entries are needed only where the XML name is not just the CLR name in other casing.
		/// Those names are matched case-insensitively by XmlPropertyToClrProperty.
		/// </summary>
		static Dictionary<Tuple<Type, string>, string> CreateXmlToClrPropMap ()
		{
			var dictionary = new Dictionary<Tuple<Type, string>, string> ();
			dictionary.Add (Tuple.Create (typeof (UISlider), "minimumValueImage"), "MinValueImage");
			dictionary.Add (Tuple.Create (typeof (UISlider), "maximumValueImage"), "MaxValueImage");
			dictionary.Add (Tuple.Create (typeof (UIDatePicker), "datePickerMode"), "Mode");
			dictionary.Add (Tuple.Create (typeof (UIActivityIndicatorView), "style"), "ActivityIndicatorViewStyle");
			dictionary.Add (Tuple.Create (typeof (UIButton), "fontDescription"), "Font");
			// Registered on UIControl, so lookups for UIButton, UISlider and other subclasses
			// reach these entries by walking base types.
			dictionary.Add (Tuple.Create (typeof (UIControl), "contentHorizontalAlignment"), "HorizontalAlignment");
			dictionary.Add (Tuple.Create (typeof (UIControl), "contentVerticalAlignment"), "VerticalAlignment");
			dictionary.Add (Tuple.Create (typeof (UILabel), "adjustsFontSizeToFit"), "AdjustsFontSizeToFitWidth");
			dictionary.Add (Tuple.Create (typeof (UILabel), "numberOfLines"), "Lines");
			dictionary.Add (Tuple.Create (typeof (UILabel), "fontDescription"), "Font");
			dictionary.Add (Tuple.Create (typeof (UILabel), "highlightedColor"), "HighlightedTextColor");
			dictionary.Add (Tuple.Create (typeof (UIPageControl), "numberOfPages"), "Pages");
			dictionary.Add (Tuple.Create (typeof (UIProgressView), "progressViewStyle"), "Style");
			dictionary.Add (Tuple.Create (typeof (UISegmentedControl), "segmentControlStyle"), "ControlStyle");
			dictionary.Add (Tuple.Create (typeof (UISegmentedControl), "selectedSegmentIndex"), "SelectedSegment");
			dictionary.Add (Tuple.Create (typeof (UITableViewCell), "accessoryType"), "Accessory");
			dictionary.Add (Tuple.Create (typeof (UITableViewCell), "editingAccessoryType"), "EditingAccessory");
			dictionary.Add (Tuple.Create (typeof (UITextField), "adjustsFontSizeToFit"), "AdjustsFontSizeToFitWidth");
			dictionary.Add (Tuple.Create (typeof (UITextField), "fontDescription"), "Font");
			dictionary.Add (Tuple.Create (typeof (UIView), "autoresizesSubviews"), "AutosizesSubviews");
			dictionary.Add (Tuple.Create (typeof (UIView), "clipsSubviews"), "ClipsToBounds");
			return dictionary;
		}

		/// <summary>
		/// Lookup starts from the declaring type, so a property inherited from UIView is looked up
		/// from UIView upward, not from the subclass it was reflected on.
		/// </summary>
		public static string ClrPropertyToXmlProperty (PropertyInfo property)
		{
			return ClrPropertyToXmlProperty (property.DeclaringType, property.Name);
		}

		public static string ClrPropertyToXmlProperty (Type type, string clrPropertyName)
		{
			// The nearest registration wins. For (UISlider, "MinValueImage") the first iteration
			// finds "minimumValueImage". For UIButton "HorizontalAlignment" it misses on UIButton
			// and hits on UIControl.
			for (; type != null; type = type.BaseType) {
				string xmlProperty;
				if (ClrToXmlPropMap.TryGetValue (Tuple.Create (type, clrPropertyName), out xmlProperty))
					return xmlProperty;
			}
			return XmlEnumMapper.ToXmlCasing (clrPropertyName);
		}

		public static PropertyInfo XmlPropertyToClrProperty (Type type, string xmlProperty)
		{
			string clrPropertyName = null;
			PropertyInfo cachedResult;

			// The cache key is the requested type, not the type where a rename was found, so
			// UIButton and UIControl lookups of the same name are cached separately.
			if (cachedResults.TryGetValue (Tuple.Create (type, xmlProperty), out cachedResult))
				return cachedResult;

			// Walks base types for a rename. UITextField with "adjustsFontSizeToFit" finds
			// "AdjustsFontSizeToFitWidth" on the first step, while UISwitch with
			// "contentVerticalAlignment" reaches UIControl and gets "VerticalAlignment".
			for (var t = type; t != null; t = t.BaseType) {
				if (XmlToClrPropMap.TryGetValue (Tuple.Create (t, xmlProperty), out clrPropertyName)) {
					break;
				}
				clrPropertyName = null;
			}
			// Without a rename the XML name itself is searched, relying on the case-insensitive
			// match; for example, "hidden" on a UILabel finds UIView's Hidden.
			if (clrPropertyName == null)
				clrPropertyName = xmlProperty;

			// Searches the requested type's public properties, including inherited ones. If
			// several names differ only in case, the first one reflection returns is taken, and
			// null is returned when none match.
			var result = (from p in type.GetProperties ()
				where p.Name.Equals (clrPropertyName, StringComparison.OrdinalIgnoreCase)
				select p).FirstOrDefault ();

			cachedResults.Add (Tuple.Create (type, xmlProperty), result);

			return result;
		}

		/// <summary>
		/// "nil" is a valid answer meaning no object, so it returns true with a null type, while
		/// unknown names return false. WatchKit documents consult only the four controller names.
		/// </summary>
		public static bool XmlTypeToClrType (string xmlType, out Type type, bool isWatchKit)
		{
			if (xmlType == "nil") {
				type = null;
				return true;
			}

			if (isWatchKit)
				return XmlWatchKitToClrTypeMap.TryGetValue (xmlType, out type);
			return XmlToClrTypeMap.TryGetValue (xmlType, out type);
		}

		public static object XmlToEnum (Type enumType, string value)
		{
			var e = XmlEnumMapper.XmlToEnum (enumType, value);
			// Under legacy UI the two black status bar styles are exchanged in both directions.
			// Every other value and every other enum type is returned unchanged.
			if (NativeExtensions.ApplicationUsesLegacyUI && e is UIKit.UIStatusBarStyle) {
				if ((UIKit.UIStatusBarStyle)e == UIKit.UIStatusBarStyle.BlackTranslucent)
					e = UIKit.UIStatusBarStyle.BlackOpaque;
				else if ((UIKit.UIStatusBarStyle)e == UIKit.UIStatusBarStyle.BlackOpaque)
					e = UIKit.UIStatusBarStyle.BlackTranslucent;
			}

			return e;
		}

		/// <summary>
		/// Casts the non-generic result, so T must be the enum type the mapper produces for
		/// typeof(T).
		/// </summary>
		public static T XmlToEnum<T> (string value)
		{
			return (T)XmlToEnum (typeof (T), value);
		}

		public static string EnumToXml (Enum value)
		{
			return XmlEnumMapper.EnumToXml (value);
		}

		public static UIFont FromXmlFontStyle (string xmlFontStyle)
		{
			// Strips the prefix wherever it appears: "UICTFontTextStyleHeadline" becomes
			// "Headline", and a bare "Headline" passes unchanged. A null argument throws from
			// Replace.
			string iosTextStyle = xmlFontStyle.Replace ("UICTFontTextStyle", "");
			UIFont textStyle = null;
			// Unknown names, and every name when the map is empty, are logged and answered with
			// the body font rather than throwing.
			if (!UIFontStyleMap.TryGetValue (iosTextStyle, out textStyle)) {
				LoggingService.LogError ("Font property 'style' has unsupported value of '{0}'. Ignoring this.", xmlFontStyle);
				textStyle = UIFont.PreferredBody;
			}
			return textStyle;
		}
	}
}
