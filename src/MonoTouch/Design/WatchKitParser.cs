/*
 * Turns a parsed WatchKit storyboard model into live native objects for rendering. Parse runs the
 * base parse, then builds a property-list dictionary tree from the model, where each PopulatePlist
 * overload that matches a node's runtime type adds its part. SPViewHierarchy turns that plist into
 * native objects, and MatchNativeObjects wires each result back to its model through the handle
 * map in WKParseContext. Only after that are variations applied and the result rendered. The
 * reflection lookup of populaters is cached per model type in a locked static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace MonoTouch.Design
{
	public class WatchKitParser : ServerParser
	{
		public WatchKitParser ()
		{
		}

		/// <summary>
		/// Order matters here: native objects must be created and matched before ApplyVariations
		/// and Render run on the model. The return value is whatever the base parse produced.
		/// </summary>
		public override object Parse (ParseContext context)
		{
			var sw = Stopwatch.StartNew ();

			var ret = base.Parse (context);
			InstantiateAndMatchNativeObjects (context);

			UIKitParser.ApplyVariations (context.ModelObject);
			UIKitParser.Render (context);

			sw.Stop ();
			LoggingService.LogInfo ("Server parse took {0}ms", sw.ElapsedMilliseconds);

			return ret;
		}

		/// <summary>
		/// Dispatches on the runtime type of the parsed root: storyboard, scene, controller, then
		/// bare view. Any other model type leaves the model without native objects.
		/// </summary>
		void InstantiateAndMatchNativeObjects (ParseContext context)
		{
			var sb = context.ModelObject as Storyboard;
			if (sb != null) {
				InstantiateAndMatchNativeObjects (sb, context);
				return;
			}

			var scene = context.ModelObject as Scene;
			if (scene != null) {
				InstantiateAndMatchNativeObjects (scene, context);
				return;
			}

			var interfaceController = context.ModelObject as ProxiedWKInterfaceController;
			if (interfaceController != null) {
				InstantiateAndMatchNativeObjects (interfaceController, context);
				return;
			}
			var view = context.ModelObject as ProxiedWKInterfaceView;
			if (view != null) {
				InstantiateAndMatchNativeObjects (view, context);
				return;
			}
		}

		void InstantiateAndMatchNativeObjects (Storyboard storyboard, ParseContext context)
		{
			foreach (var scene in storyboard.Scenes)
				InstantiateAndMatchNativeObjects (scene, context);
		}

		/// <summary>
		/// ViewController is cast directly, so a scene whose controller is not a
		/// ProxiedWKInterfaceController throws InvalidCastException.
		/// </summary>
		void InstantiateAndMatchNativeObjects (Scene scene, ParseContext context)
		{
			if (scene.ViewController != null)
				InstantiateAndMatchNativeObjects ((ProxiedWKInterfaceController)scene.ViewController, context);
		}

		void InstantiateAndMatchNativeObjects (ProxiedWKInterfaceView model, ParseContext context)
		{
			//This part is a bit tricky. WatchKit can't be instantiated from Xib.
			//We don't have a notion of loading nibs as actual controls, but we can build a plist and 
			//perform the same operation at runtime (basically just replace all SP component with watch WK components
			//by using ObjC reflection).
			var wkContext = WKParseContext.Create (context, model);
			// A bare view has no controller, so GenerateRootPlist wraps it in a synthetic
			// controller and the hierarchy is built with WKControllerType.View.
			var plist = GenerateRootPlist (wkContext, model);

			var nativeObjects = SPViewHierarchy.FromPlist (plist, WKControllerType.View);

			//Now we've got the constructed native object, we can do some interesting things: auto-layout them
			// (adding padding around etc)
			//And instantiate SP shims. 
			MatchNativeObjects (wkContext, nativeObjects);

			// The view's own ProxiedObject is set by MatchNativeObjects; the root controller only
			// serves to host it, so it is laid out here and not stored.
			var vc = nativeObjects ["ROOT_CONTROLLER"] as UIViewController;
			if (vc != null)
				vc.View.LayoutIfNeeded ();
		}

		void InstantiateAndMatchNativeObjects (ProxiedWKInterfaceController model, ParseContext context)
		{
			var wkContext = WKParseContext.Create (context, model);
			var plist = GenerateRootPlist (wkContext, model);

			// Unlike the bare-view path, the controller's own ControllerType picks the kind of
			// native controller to build.
			var nativeObjects = SPViewHierarchy.FromPlist (plist, model.ControllerType);

			MatchNativeObjects (wkContext, nativeObjects);

			// When the ProxiedWKInterfaceController.ProxiedObject is plugged in here, we'll do our special parsing 
			model.ProxiedObject = nativeObjects ["ROOT_CONTROLLER"];

			// The scroll view is stored on the model, and the status bar is moved into its inset
			// area. For a bar at Y 0 with height 20, the top inset grows by 20 and the bar moves
			// to Y -20, so it sits above the content and scrolls with it.
			var rootView = nativeObjects ["ROOT_VIEW"] as UIScrollView;
			if (rootView != null) {

				rootView.Opaque = true;
				rootView.BackgroundColor = UIColor.Black;
				model.NativeScrollView = rootView;

				var statusBar = nativeObjects ["STATUS_BAR"] as UIView;
				if (statusBar != null) {
					var frame = statusBar.Frame;
					var insets = rootView.ContentInset;
					insets.Top += frame.Height;
					rootView.ContentInset = insets;

					frame.Y -= frame.Height;
					statusBar.Frame = frame;

					rootView.AddSubview (statusBar);
				}
			}
		}

		/// <summary>
		/// Populates context.ItemPlist for the whole subtree first, then wraps it as {controllers:
		/// {controller: item}, root: "controller"}.
		/// </summary>
		public static NSDictionary GenerateRootPlist (WKParseContext context, ProxiedUiKitObject model)
		{
			RecursivePopulatePlist (model, context);

			NSDictionary rootController;
			if (model is ProxiedWKInterfaceController) {
				rootController = context.ItemPlist;
			} else {
				// if we don't have a controller, simulate the parenting of items inside of a WKInterfaceController
				rootController = NSDictionary.FromObjectsAndKeys (
					new NSObject [] { NSArray.FromNSObjects (context.ItemPlist), NSNumber.FromBoolean (false) },
					new NSObject [] { new NSString ("items"), new NSString ("showBackButton") }
				);
			}

			//watchOS 2 requires a name for the inner controller: "controller" 
			NSString controllerKey = new NSString ("controller");
			// The mutable copy lets the notification-only keys below be added to the outer
			// dictionary, beside "controllers" and "root".
			var retDict = new NSMutableDictionary (NSDictionary.FromObjectsAndKeys (
				new NSObject [] { NSDictionary.FromObjectAndKey (rootController, controllerKey), controllerKey },
				new NSObject [] { new NSString ("controllers"), new NSString ("root") }
			));

			//watchOS 2
			if (model is ProxiedWKUserNotificationInterfaceController) {
				// Additionally apply type="wkUserNotificationInterfaceControllerTypeSimple"
				var notificationCategory = model.Element.SafeElementByKey ("notificationCategory");

				// Sash color, title color and the sash blur flag are optional; only those present
				// in the notificationCategory element are written.
				var color = notificationCategory.SafeElementByKey ("sashColor");
				if (color != null)
					retDict ["color"] = TypeParser.ParseColor (color);

				var titleColor = notificationCategory.SafeElementByKey ("titleColor");
				if (titleColor != null)
					retDict ["titleColor"] = TypeParser.ParseColor (titleColor);

				if (notificationCategory.SafeAttributeOrDefault ("wantsSashBlur") == "YES")
					retDict ["SPNotificationWantsSashBlur"] = NSNumber.FromBoolean (true);

				// Magic string is magic.
				retDict ["appName"] = (NSString)"Watch App";
			}
		
			return retDict;
		}

		/// <summary>
		/// Each child gets its own context and ItemPlist. Handles that child populaters add to
		/// NativeViewMap are later looked up through the root context in MatchNativeObjects, so
		/// matching depends on Create carrying that map into the child.
		/// </summary>
		public static NSDictionary GenerateChildPlist (WKParseContext parentContext, ProxiedUiKitObject child)
		{
			var context = WKParseContext.Create (parentContext, child);

			RecursivePopulatePlist (child, context);
			return context.ItemPlist;
		}

		/// <summary>
		/// Maps a model's runtime type to the PopulatePlist overloads that apply to it, so the
		/// reflection search runs once per type.
		/// </summary>
		static Dictionary<Type, List<MethodInfo>> CachedPlistPopulaters = new Dictionary<Type, List<MethodInfo>> ();

		/// <summary>
		/// The expression only names the PopulatePlist method group. With AllMatching, GetMethods
		/// returns the overloads matching the runtime types of both arguments, so a label can
		/// receive the general overload as well as its own. The cache is keyed by the model type
		/// alone, which assumes the context type does not vary.
		/// </summary>
		static void RecursivePopulatePlist (ProxiedUiKitObject child, WKParseContext context)
		{
			var args = new object [] { child, context };
			List<MethodInfo> populaters;
			lock (CachedPlistPopulaters) {
				if (!CachedPlistPopulaters.TryGetValue (child.GetType (), out populaters)) {
					Expression<Action> populate = () => PopulatePlist (child, context);
					populaters = Expressions.GetMethods (
						args.Select (arg => arg.GetType()).ToArray (),
						populate,
						InvokeMode.AllMatching
					);
					// The lookup and the write stay inside one lock, so concurrent parses cannot
					// corrupt the dictionary; at worst the search runs again for a type.
					CachedPlistPopulaters [child.GetType()] = populaters;
				}
			}
			// This is slowish due to args array and Method.Invoke,
			// but no other alternative.
			foreach (var populater in populaters)
				populater.Invoke (null, args);
		}

		/// <summary>
		/// Keys of the result dictionary that are NSValue pointers identify the plist item each
		/// native object came from. Other keys, such as the ROOT_* entries, are skipped.
		/// </summary>
		static void MatchNativeObjects (WKParseContext context, NSDictionary resultDictionary)
		{
			foreach (var pair in resultDictionary) {
				var pointerKey = pair.Key as NSValue;

				if (pointerKey == null)
					continue;

				var nativeKey = pointerKey.NonretainedObjectValue;

				// The root document controller doesn't need a model match
				if (nativeKey == null)
					continue;
				
				ProxiedUiKitObject model;

				// Only items whose populater put their ItemPlist handle into NativeViewMap get
				// matched; all other results are ignored.
				if (context.NativeViewMap.TryGetValue (nativeKey.Handle, out model)) {
					model.ProxiedObject = pair.Value;

					// A row registers its group as the model, so when the group is matched, the
					// row's proxied object becomes the PUICTableViewCell found above the group's
					// view.
					if (model.Parent is ProxiedWKInterfaceTableRow)
						((ProxiedWKInterfaceTableRow)model.Parent).ProxiedObject = ((UIView)model.ProxiedObject).FindSuperview ("PUICTableViewCell");
				}
			}
		}
		#region Model Population

		/// <summary>
		/// Applies to every model. Raw XML attributes are copied first, so the specific keys below
		/// overwrite any copied attribute with the same name.
		/// </summary>
		static void PopulatePlist (ProxiedUiKitObject model, WKParseContext context)
		{
			CopyAttributesToNSDictionary (context.ItemPlist, model.Element);

			model.IfHasProperty ("backgroundColor", elem => {
				var color = TypeParser.ParseColor (elem);
				context.ItemPlist ["color"] = color;
			});

			// Both backgroundColor and textColor write "color"; when both are present, textColor
			// wins because it runs second.
			model.IfHasProperty ("textColor", elem => {
				var color = TypeParser.ParseColor (elem);
				context.ItemPlist ["color"] = color;
			});

			model.IfHasProperty ("title", attr => context.ItemPlist ["title"] = (NSString)attr.Value);

			model.IfHasProperty ("titleColor", elem => {
				var color = TypeParser.ParseColor (elem);
				context.ItemPlist ["titleColor"] = color;
			});

			model.IfHasProperty ("margins", elem => {
				var margins = new NSMutableDictionary ();
				CopyAttributesToNSDictionary (margins, elem);
				context.ItemPlist ["margins"] = margins;
			});

			model.IfHasProperty ("backgroundImage", attr => {
				var image = context.GetImage (attr.Value);
				if (image != null)
					context.ItemPlist ["image"] = image;
			});

			// A text style maps to a name: "UICTFontTextStyleSubhead" becomes "subheadline", and
			// "UICTFontTextStyleBody" becomes "body" once the prefix is cut and the rest
			// lowercased. With no style, size and weight are used instead, with a point size of 16
			// if none is given.
			model.IfHasProperty ("font", font => {
				var style = font.AttributeOrDefault ("style");
				if (style == "UICTFontTextStyleSubhead") {
					context.ItemPlist ["fontSize"] = new NSString ("subheadline");
				} else if (style != null) {
					context.ItemPlist ["fontSize"] = ((NSString)style.Substring ("UICTFontTextStyle".Length).ToLowerInvariant ());
				} else {
					// fontWeight: ranges from -100 to 100, where negative values will result in lighter fonts.
					var pointSize = font.AttributeOrDefault ("pointSize", 16f);
					context.ItemPlist ["fontSize"] = NSNumber.FromFloat (pointSize);
					var weight = font.AttributeOrDefault ("weight");
					var weightNumber = 0;
					if (weight != null) {
						switch (weight) {
						case "black":
							weightNumber = 50;
							break;
						case "heavy":
							weightNumber = 40;
							break;
						case "semibold":
							weightNumber = 20;
							break;
						case "medium":
							weightNumber = 10;
							break;
						case "light":
							weightNumber = -10;
							break;
						case "thin":
							weightNumber = -20;
							break;
						case "ultraLight":
							weightNumber = -30;
							break;
						}
					}
					// Regular or unknown weights stay 0, and then no fontWeight key is written at
					// all.
					if (weightNumber != 0)
						context.ItemPlist ["fontWeight"] = NSNumber.FromInt32 (weightNumber);
					var type = font.AttributeOrDefault ("type");
					if (type != null) {
						switch (type) {
						case "system":
							break;
						case "italicSystem":
							context.ItemPlist ["font"] = (NSString)".systemItalic";
							break;
						// boldSystem overwrites any fontWeight set from the weight attribute, e.g.
						// weight "light" with type boldSystem gives 30, not -10.
						case "boldSystem":
							context.ItemPlist ["fontWeight"] = NSNumber.FromInt32 (30);
							break;
						}
					}
				}
			});
		}

		static void PopulatePlist (ProxiedWKInterfaceController model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// The array goes into the dictionary before it is filled; the dictionary holds the
			// same instance, so the children added below still appear in it.
			var items = new NSMutableArray ();
			dict ["showBackButton"] = NSNumber.FromBoolean (false);
			dict ["items"] = items;

			model.IfHasProperty ("contentMode", attr => {
				UIViewContentMode mode = XmlEnumMapper.XmlToEnum<UIViewContentMode> (attr.Value);
				dict ["contentMode"] = NSNumber.FromInt32 ((int)mode);
			});

			foreach (var subview in model.InstalledSubviews) {
				var childDict = GenerateChildPlist (context, subview);

				items.Add (childDict);
			}
		}

		/// <summary>
		/// A button's content group becomes a nested child plist under "content".
		/// </summary>
		static void PopulatePlist (ProxiedWKInterfaceButton model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			if (model.Group != null) {
				var subDict = GenerateChildPlist (context, model.Group);
				dict ["content"] = subDict;
			}
		}

		static void PopulatePlist (ProxiedWKInterfaceDate model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// An explicit format takes precedence; dateStyle and timeStyle are only read without
			// one, and a style of None is left out.
			var formatterAttr = model.Element.Attribute ("format");
			if (formatterAttr != null) {
				dict ["format"] = (NSString)formatterAttr.Value;
			} else {
				var dateStyle = model.Element.ElementByKey ("dateStyle");
				if (dateStyle != null) {
					var dateFormatterStyle = ToNSDateFormatterStyle (dateStyle);
					if (dateFormatterStyle != NSDateFormatterStyle.None)
						dict ["date"] = (NSNumber)(int)dateFormatterStyle;
				}

				var timeStyle = model.Element.ElementByKey ("timeStyle");
				if (timeStyle != null) {
					var dateFormatterStyle = ToNSDateFormatterStyle (timeStyle);
					if (dateFormatterStyle != NSDateFormatterStyle.None)
						dict ["time"] = (NSNumber)(int)dateFormatterStyle;
				}
			}

			dict ["type"] = (NSString)"date";
			dict ["fontScale"] = (NSNumber)1;
		}

		static void PopulatePlist (ProxiedWKInterfaceTimer model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// previewedSeconds defaults to one hour minus a second: 36,000,000,000 / 10,000,000 -
			// 1 = 3599. A value that is not an integer makes int.Parse throw.
			dict ["forcedTimeInterval"] = (NSNumber)int.Parse (model.Element.AttributeOrDefault ("previewedSeconds", ((TimeSpan.TicksPerHour / TimeSpan.TicksPerSecond) - 1).ToString ()));

			model.IfHasProperty ("format", attr => {
				NSNumber number = null;
				switch (attr.Value) {
				case "abbreviated":
					number = (NSNumber)1;
					break;
				case "short":
					number = (NSNumber)2;
					break;
				case "full":
					number = (NSNumber)3;
					break;
				case "spellOut":
					number = (NSNumber)4;
					break;
				}
				// An unrecognized format value is logged and skipped, so the timer still renders
				// without it.
				if (number != null)
					context.ItemPlist [attr.Name.LocalName] = number;
				else
					LoggingService.LogError ("Could not parse 'format' on WKInterfaceTimer. Unexpected value '" + attr.Value + "'");
			});

			// Each "YES" sets its calendar bit; for example, hour and minute give 32 | 64 = 96.
			var units = model.Element.ElementByKey ("units");
			if (units != null) {
				var intUnits = 0;
				if (units.AttributeOrDefault ("year") == "YES") //NSCalendarUnitYear
					intUnits |= 1 << 2;
				if (units.AttributeOrDefault ("month") == "YES") // NSCalendarUnitMonth
					intUnits |= 1 << 3;
				if (units.AttributeOrDefault ("day") == "YES") // NSCalendarUnitDay
					intUnits |= 1 << 4;
				if (units.AttributeOrDefault ("hour") == "YES") // NSCalendarUnitHour
					intUnits |= 1 << 5;
				if (units.AttributeOrDefault ("minute") == "YES") // NSCalendarUnitMinute
					intUnits |= 1 << 6;
				if (units.AttributeOrDefault ("second") == "YES") // NSCalendarUnitSecond
					intUnits |= 1 << 7;
				if (units.AttributeOrDefault ("weekOfMonth") == "YES") // NSCalendarUnitWeekOfMonth
					intUnits |= 1 << 12;
				dict ["units"] = (NSNumber)intUnits;
			}
		}

		/// <summary>
		/// Checks run from longest to shortest style, so an element that sets both full and short
		/// yields Full.
		/// </summary>
		static NSDateFormatterStyle ToNSDateFormatterStyle (XElement element)
		{
			if (element == null)
				return NSDateFormatterStyle.None;

			if (element.AttributeOrDefault<bool> ("full", false))
				return NSDateFormatterStyle.Full;
			else if (element.AttributeOrDefault<bool> ("long", false))
				return NSDateFormatterStyle.Long;
			else if (element.AttributeOrDefault<bool> ("medium", false))
				return NSDateFormatterStyle.Medium;
			else if (element.AttributeOrDefault<bool> ("short", false))
				return NSDateFormatterStyle.Short;
			else
				return NSDateFormatterStyle.None;
		}

		static void PopulatePlist (ProxiedWKInterfaceLabel model, WKParseContext context)
		{
			model.IfHasProperty ("text", attr => context.ItemPlist ["text"] = (NSString)attr.Value);
		}

		/// <summary>
		/// Both template keys are passed to NativeExtensions.Replace with the same "group" value.
		/// </summary>
		static void PopulatePlist (ProxiedWKGlanceController model, WKParseContext context)
		{
			var glance = context.ItemPlist;
			var group = (NSString)"group";

			NativeExtensions.Replace (glance, "topTemplateType", "upperTemplate", group);
			NativeExtensions.Replace (glance, "bottomTemplateType", "lowerTemplate", group);
		}

		/// <summary>
		/// The item dictionary's own handle is registered, so MatchNativeObjects can later link the
		/// native object built from it back to this model.
		/// </summary>
		static void PopulatePlist (ProxiedWKInterfacePicker model, WKParseContext context)
		{
			context.ItemPlist ["type"] = (NSString)"image";

			//hack! Map Hash -> NativeObject for lookup post-object instantiation
			context.NativeViewMap [context.ItemPlist.Handle] = model;
		}

		static void PopulatePlist (ProxiedWKInterfaceActivityRing model, WKParseContext context)
		{
			context.ItemPlist ["type"] = (NSString)"activity";

			//hack! Map Hash -> NativeObject for lookup post-object instantiation
			context.NativeViewMap [context.ItemPlist.Handle] = model;
		}

		static void PopulatePlist (ProxiedWKInterfaceImage model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			dict ["type"] = (NSString)"image";

			// The content mode's XML name goes through the UIViewContentMode enum, so the plist
			// holds its integer value.
			model.IfHasProperty ("contentMode", attr => {
				UIViewContentMode mode = XmlEnumMapper.XmlToEnum<UIViewContentMode> (attr.Value);
				dict ["contentMode"] = NSNumber.FromInt32 ((int)mode);
			});

			model.IfHasProperty ("tintColor", elem => dict ["tintColor"] = TypeParser.ParseColor (elem));

			// The raw image name is stored first; TryConvertImage then passes it to
			// context.GetImage under the same key.
			model.IfHasProperty ("image", attr => {
				dict ["image"] = (NSString)attr.Value;

				dict.TryConvertImage ("image", context.GetImage);
			});

			dict.TrySetValue ("duration", (NSNumber)0);

			// When no UIImage ended up in "image", whether it was absent or failed to convert,
			// fallback width 80 and height 40 are supplied through TrySetValue.
			var image = dict ["image"] as UIImage;
			if (image == null) {
				dict.TrySetValue ("width", (NSNumber)80);
				dict.TrySetValue ("height", (NSNumber)40);
			}
		}

		static void PopulatePlist (ProxiedWKInterfaceSeparator model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			model.IfHasProperty ("color", elem => dict ["color"] = TypeParser.ParseColor (elem));
		}

		static void PopulatePlist (ProxiedWKInterfaceSlider model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// Each iteration captures its own loop variable, so each lambda writes to its own key.
			foreach (var image in new [] { "maximumImage", "minimumImage" }) {
				model.IfHasProperty (image, attr => {
					dict [image] = (NSString)attr.Value;
					dict.TryConvertImage (image, context.GetImage);
				});
			}

			model.IfHasProperty ("color", elem => dict ["color"] = TypeParser.ParseColor (elem));
		}

		static void PopulatePlist (ProxiedWKInterfaceSwitch model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// The switch's tint color goes under the plain "color" key.
			model.IfHasProperty ("tintColor", elem => dict ["color"] = TypeParser.ParseColor (elem));
		}

		static void PopulatePlist (ProxiedWKInterfaceView model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			// The element's XML name is passed through as the item type.
			dict ["type"] = (NSString)model.Element.Name.LocalName;
		}

		static void PopulatePlist (ProxiedWKInterfaceTable model, WKParseContext context)
		{
			var allRowsDictionary = new NSMutableDictionary ();

			// Keys "a", "aa", "aaa" and so on differ in length, so each row gets a distinct key
			// without a counter.
			var key = "a";
			foreach (var subview in model.InstalledSubviews) {
				allRowsDictionary [key] = GenerateChildPlist (context, subview);

				key += "a"; // super easy pseudo-unique dictionary keys
			}

			// With no installed rows, no "rows" key is written.
			if (allRowsDictionary.Count > 0)
				context.ItemPlist ["rows"] = allRowsDictionary;
		}

		static void PopulatePlist (ProxiedWKInterfaceTableRow model, WKParseContext context)
		{
			// The group is populated into the row's own context, so group and row share one
			// dictionary; the forced "group" type is written afterwards and overrides anything the
			// group set.
			RecursivePopulatePlist (model.Group, context);

			context.ItemPlist ["type"] = (NSString)"group";

			//hack! Map Hash -> NativeObject for lookup post-object instantiation
			context.NativeViewMap [context.ItemPlist.Handle] = model.Group;
		}

		static void PopulatePlist (ProxiedWKInterfaceGroup model, WKParseContext context)
		{
			var dict = context.ItemPlist;

			var items = new NSMutableArray ();

			foreach (var subview in model.InstalledSubviews) {
				var childDict = GenerateChildPlist (context, subview);
				items.Add (childDict);
			}

			//if this is populated, this is generated by a parent group or a parent controller. Otherwise,
			//we need to provide a hardcoded width and height
			if (items.Count > 0) {
				dict ["items"] = items;
			} else {
				dict.TrySetValue ("width", (NSNumber)1);
				dict.TrySetValue ("height", (NSNumber)40);
			}
		}

		/// <summary>
		/// Converts each attribute value to the narrowest type, trying bool, then int, then double,
		/// then string. With NumberStyles.Any, "1,000" gives int 1000 and "2.0" gives int 2, while
		/// "1.5" fails the int parse and becomes a double.
		/// </summary>
		static void CopyAttributesToNSDictionary (NSMutableDictionary dict, XElement elem)
		{
			foreach (var attr in elem.Attributes ()) {
				var lName = attr.Name.LocalName;
				// The id and key attributes are skipped so they never reach the native plist.
				if (lName == "id" || lName == "key")
					continue;
				NSObject value = null;

				int intValue;
				double doubleValue;

				if ("YES".Equals (attr.Value))
					value = NSNumber.FromBoolean (true);
				else if ("NO".Equals (attr.Value))
					value = NSNumber.FromBoolean (false);
				else if (int.TryParse (attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out intValue))
					value = NSNumber.FromInt32 (intValue);
				else if (attr.Value.ToDesignerDoubleIfPossible (out doubleValue))
					value = NSNumber.FromDouble (doubleValue);
				else
					value = new NSString (attr.Value);

				// A later attribute with the same local name overwrites an earlier one.
				dict [lName] = value;
			}
		}

		#endregion
	}
}
