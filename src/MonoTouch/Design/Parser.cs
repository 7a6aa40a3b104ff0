/*
 * Reads storyboard and xib XML into the document model and, through InstantiateNativeObject,
 * into native objects.
 *
 * Which elements become model objects (GetModelType, the one place that decides):
 *  1. "document" -> Storyboard, or Xib when its type attribute does not name a storyboard.
 *  2. The table ModelTypes below: scene -> Scene, constraint -> Constraint, layoutGuides ->
 *     LayoutGuides, viewControllerLayoutGuide -> LayoutGuide, segment -> Segment,
 *     pongPressGestureRecognizer (Interface Builder's name) -> ProxiedLongPressGestureRecognizer,
 *     notificationController -> ProxiedWKUserNotificationInterfaceController,
 *     tableViewCellContentView / collectionViewCellContentView -> ProxiedView; device -> none.
 *  3. Any other element is a model object only if it has an id attribute. Its class is the first
 *     of these that exists in MonoTouch.Design and derives from ModelObject:
 *     in a WatchKit document "ProxiedWKInterface" + Name, then "ProxiedWK" + Name;
 *     then "Proxied" + Name, where Name is the element name in PascalCase
 *     ("tableViewCell" -> ProxiedTableViewCell, "group" -> ProxiedWKInterfaceGroup; a watch
 *     "imageView" goes by "image", ProxiedWKInterfaceImage);
 *     else, by the native type ServerTypeSystem gives the name: a UIViewController ->
 *     ProxiedViewController; a UIView, UIBarItem or UINavigationItem (or anything in a WatchKit
 *     document) -> ProxiedView; anything else -> ProxiedUiKitObject.
 *  Elements without an id (color, rect, fontDescription, state, string ...) are values.
 *
 * How a model object is filled: it is made with its public parameterless ctor; the parser sets
 * Element, Id, Key, Parent and the document, and ProxiedObject (the native object), then calls
 * Load (), where a class reads its own values from Element. The attributes and child elements
 * are then parsed; each child model object the parser reads is registered with its parent (so
 * WalkChildren sees it) and handed to parent.AddChild (child, container): container is the name
 * of the element that groups it (subviews, constraints, items, cells, sections, prototypes,
 * segments, leftBarButtonItems, rightBarButtonItems, toolbarItems, objects, scenes), or null
 * when the child element sits directly in the parent's element (then child.Key is its key).
 * A grouping element is a child element without an id whose own children are model elements.
 * The two hooks, on ModelObject:
 *	protected internal virtual void Load ()
 *	protected internal virtual void AddChild (ModelObject child, string container)
 * (ProxiedView takes subviews and constraints, ProxiedViewController view, navigationItem,
 * tabBarItem, toolbarItems and layoutGuides; other classes override AddChild for their own.)
 *
 * Simulated metrics: SimulatedMetricsContainer reads the simulated*Metrics child elements of an
 * element by key and makes each with a public ctor taking that XElement, picking the class by
 * element name: simulatedStatusBarMetrics -> SimulatedStatusBarMetrics,
 * simulatedNavigationBarMetrics / simulatedToolbarMetrics / simulatedTabBarMetrics -> the class
 * of that name (all : SimulatedBarMetrics, which has IsTranslucentWithDefault (bool) and
 * IsTranslucent), simulatedOrientationMetrics -> SimulatedOrientationMetrics,
 * simulatedScreenMetrics, freeformSimulatedSizeMetrics, splitViewDetailSimulatedSizeMetrics,
 * splitViewMasterSimulatedSizeMetrics, modalPageSheetSimulatedSizeMetrics,
 * modalFormSheetSimulatedSizeMetrics -> the six destination classes (: SimulatedDestinationMetrics).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using UIKit;
using Xamarin.Designer;

namespace MonoTouch.Design
{
	// The plain parser reads the model alone; ServerParser's subclasses add native objects.
	public class Parser
	{
		static readonly Dictionary<string, Type> ModelTypes = new Dictionary<string, Type> {
			{ "scene", typeof (Scene) },
			{ "constraint", typeof (Constraint) },
			{ "layoutGuides", typeof (LayoutGuides) },
			{ "viewControllerLayoutGuide", typeof (LayoutGuide) },
			{ "segment", typeof (Segment) },
			{ "pongPressGestureRecognizer", typeof (ProxiedLongPressGestureRecognizer) },
			{ "notificationController", typeof (ProxiedWKUserNotificationInterfaceController) },
			{ "tableViewCellContentView", typeof (ProxiedView) },
			{ "collectionViewCellContentView", typeof (ProxiedView) },
			// Xcode 8's <device> has an id but names the simulated device.
			{ "device", null },
		};

		// Attributes only the designer reads.
		static readonly HashSet<string> DesignerAttributes = new HashSet<string> {
			"id", "key", "customClass", "customModule", "customModuleProvider", "userLabel", "colorLabel",
			"misplaced", "ambiguous", "sceneMemberID", "fixedFrame", "placeholderIdentifier",
		};

		static readonly Dictionary<Tuple<string, bool>, Type> modelTypeCache = new Dictionary<Tuple<string, bool>, Type> ();
		static readonly Dictionary<Type, MethodInfo[]> parseElementMethods = new Dictionary<Type, MethodInfo[]> ();

		// The types Parser itself has a ParseElement for; these chain to the next general one.
		static readonly HashSet<Type> OwnOverloads = new HashSet<Type> (FindParseElementMethods (typeof (Parser), BindingFlags.DeclaredOnly).Select (m => m.GetParameters () [0].ParameterType));

		public virtual object Parse (ParseContext context)
		{
			return ParseCore (context);
		}

		// A scene or top-level object on its own, model only.
		public ModelObject Parse (XElement element, DeviceFamily targetRuntime)
		{
			var context = new ParseContext (null, element) { TargetRuntime = targetRuntime };
			ParseCore (context);
			return context.ModelObject;
		}

		// Returns the value or native object of context's element or attribute; for a model element
		// it sets context.ModelObject. instance is an existing native object to parse into.
		public object ParseCore (ParseContext context, object instance = null, ProxiedException error = null)
		{
			context.Parser = this;
			var element = context.AsXElement;
			var type = element == null ? null : GetModelType (element, context.IsWatchKitStoryboard);
			if (type != null)
				return ParseModel (context, type, instance, error);

			var result = instance;
			if (result == null) {
				if (element != null && ParseFromXml (context, out result))
					return result;
				if (context.PropertyInfo != null && ParseFromXml (context, context.PropertyInfo.PropertyType, out result))
					return result;
				ProxiedException e;
				if (element != null)
					result = InstantiateNativeObject (context, out e);
				if (result == null) {
					ParseUnknownElement (context);
					return null;
				}
			}
			ParseElementsAndAttributes (context, result);
			return result;
		}

		object ParseModel (ParseContext context, Type type, object instance, ProxiedException error)
		{
			var model = (ModelObject)Activator.CreateInstance (type);
			var document = model as IosDocument;
			var parent = document == null ? context.ModelObject : null;
			if (document != null)
				context.Storyboard = document;
			model.Init (context.AsXElement, parent, context);
			model.Load ();
			if (document != null)
				context.TargetRuntime = document.TargetRuntime;
			context.ModelObject = model;
			parent?.Register (model);

			var native = instance;
			if (native == null) {
				try {
					native = InstantiateNativeObject (context, out error);
				} catch (Exception e) {
					error = new ProxiedException (e);
				}
				// ServerTypeSystem names a model class as the type of some elements (tableViewSection).
				if (native is ModelObject)
					native = null;
				if (native != null)
					native = WrapViewForRendering (native);
			}
			if (model is ProxiedUiKitObject)
				((ProxiedUiKitObject)model).ProxiedObject = native;
			else if (model is Constraint)
				((Constraint)model).ProxiedObject = native;
			if (error != null)
				model.SetError (error);
			if (native != null && model.Id != null)
				context.Cache [model.Id] = native;

			ParseElementsAndAttributes (context, native ?? model);
			return native ?? model;
		}

		internal static Type GetModelType (XElement element, bool isWatchKit)
		{
			var name = element.Name.LocalName;
			if (name == "document")
				return element.AttributeOrDefault ("type", "").Contains (".Storyboard") ? typeof (Storyboard) : typeof (Xib);
			Type type;
			if (ModelTypes.TryGetValue (name, out type))
				return type;
			if (element.Attribute ("id") == null)
				return null;
			var key = Tuple.Create (name, isWatchKit);
			lock (modelTypeCache) {
				if (!modelTypeCache.TryGetValue (key, out type))
					modelTypeCache [key] = type = FindModelType (name, isWatchKit);
			}
			return type;
		}

		static Type FindModelType (string name, bool isWatchKit)
		{
			var pascal = (isWatchKit && name == "imageView" ? "image" : name).ToPascalCase ();
			var names = isWatchKit ? new [] { "ProxiedWKInterface" + pascal, "ProxiedWK" + pascal, "Proxied" + pascal } : new [] { "Proxied" + pascal };
			foreach (var n in names) {
				var type = typeof (Parser).Assembly.GetType ("MonoTouch.Design." + n);
				if (type != null && typeof (ModelObject).IsAssignableFrom (type))
					return type;
			}
			Type native;
			ServerTypeSystem.XmlTypeToClrType (name, out native, isWatchKit);
			if (native != null && typeof (UIViewController).IsAssignableFrom (native))
				return typeof (ProxiedViewController);
			if (isWatchKit || (native != null && (typeof (UIView).IsAssignableFrom (native) || typeof (UIBarItem).IsAssignableFrom (native) || typeof (UINavigationItem).IsAssignableFrom (native))))
				return typeof (ProxiedView);
			return typeof (ProxiedUiKitObject);
		}

		// Attributes first, then child elements. Each goes to the ParseElement overloads for the
		// native object, then for the model object, and else sets the native object's property.
		protected virtual void ParseElementsAndAttributes (ParseContext context, object result)
		{
			var element = context.AsXElement;
			var model = context.ModelObject != null && context.ModelObject.Element == element ? context.ModelObject : null;
			var target = result is ModelObject ? null : result;
			foreach (var xobject in element.Attributes ().Cast<XObject> ().Concat (element.Elements ()).ToArray ()) {
				var child = new ParseContext (context, xobject);
				if (ShouldSkip (result, child))
					continue;
				try {
					if (target != null && DispatchParseElement (target, child))
						continue;
					if (model != null && DispatchParseElement (model, child))
						continue;
					if (target != null)
						ParseProperty (target, child);
				} catch (Exception e) {
					if (model == null)
						throw;
					LoggingService.LogError ("Could not parse {0} of {1}: {2}", child.LocalName, model.Id, e);
					model.SetError (e);
				}
			}
		}

		void ParseProperty (object target, ParseContext context)
		{
			var name = context.AttributeName ?? context.ElementKey;
			if (name == null)
				return;
			var property = XmlPropertyToClrProperty (target, name);
			if (property == null || !property.CanWrite) {
				ParseUnknownProperty (target, context);
				return;
			}
			context.PropertyInfo = property;
			var value = ParseCore (context);
			if (value != null && !property.PropertyType.IsInstanceOfType (value))
				value = ChangeType (value, property.PropertyType);
			property.SetValue (target, value);
		}

		// Overloads a subclass adds for other types come first, most specific first; then the most
		// specific of Parser's own, which chain to the general ones themselves.
		bool DispatchParseElement (object target, ParseContext context)
		{
			MethodInfo[] methods;
			lock (parseElementMethods) {
				if (!parseElementMethods.TryGetValue (GetType (), out methods))
					parseElementMethods [GetType ()] = methods = FindParseElementMethods (GetType (), 0)
						.OrderByDescending (m => Expressions.Depth (m.GetParameters () [0].ParameterType)).ToArray ();
			}
			var args = new [] { target, context };
			MethodInfo own = null;
			foreach (var method in methods) {
				var type = method.GetParameters () [0].ParameterType;
				if (!type.IsInstanceOfType (target))
					continue;
				if (OwnOverloads.Contains (type))
					own = own ?? method;
				else if (Invoke (method, args))
					return true;
			}
			if (own != null)
				return Invoke (own, args);
			return target is ModelObject && ParseModelElement ((ModelObject)target, context);
		}

		static IEnumerable<MethodInfo> FindParseElementMethods (Type type, BindingFlags flags)
		{
			return type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | flags).Where (m => {
				var p = m.GetParameters ();
				return m.Name == "ParseElement" && m.ReturnType == typeof (bool) && p.Length == 2 && p [1].ParameterType == typeof (ParseContext);
			});
		}

		bool Invoke (MethodInfo method, object[] args)
		{
			try {
				return (bool)method.Invoke (this, args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
				throw;
			}
		}

		// What every model object reads from its children: child model objects and the groups of
		// them, connections; frames, variations and simulated metrics the model reads itself.
		bool ParseModelElement (ModelObject model, ParseContext context)
		{
			var element = context.AsXElement;
			// A constraint's native object is made whole from its attributes.
			if (element == null)
				return model is Constraint;
			var name = element.Name.LocalName;
			if (name == "connections") {
				ReadConnections (model, element);
				return true;
			}
			if (name == "variation" || name.StartsWith ("simulated", StringComparison.Ordinal) || name.EndsWith ("SimulatedSizeMetrics", StringComparison.Ordinal) || context.ElementKey == "freeformSize")
				return true;
			if (model is VisualObject && (context.ElementKey == "frame" || context.ElementKey == "frameInset"))
				return true;
			var isWatchKit = context.IsWatchKitStoryboard;
			if (GetModelType (element, isWatchKit) != null) {
				model.AddChild (ParseChild (context.CreateSubcontext ()), null);
				return true;
			}
			if (element.Attribute ("id") != null || !element.HasElements || !element.Elements ().All (e => GetModelType (e, isWatchKit) != null))
				return model is Constraint;
			foreach (var e in element.Elements ())
				model.AddChild (ParseChild (new ParseContext (context, e)), name);
			return true;
		}

		ModelObject ParseChild (ParseContext context)
		{
			ParseCore (context);
			return context.ModelObject;
		}

		static void ReadConnections (ModelObject model, XElement connections)
		{
			foreach (var e in connections.Elements ()) {
				if (e.Name.LocalName == "outlet" && model is ProxiedUiKitObject)
					((ProxiedUiKitObject)model).Outlets.Add (new Outlet { Property = e.AttributeOrDefault ("property"), Destination = e.AttributeOrDefault ("destination") });
				else if (e.Name.LocalName == "segue" && model is ProxiedViewController)
					((ProxiedViewController)model).Segues.Add (new Segue { Destination = e.AttributeOrDefault ("destination"), Kind = e.AttributeOrDefault ("kind"), Relationship = e.AttributeOrDefault ("relationship") });
			}
		}

		// The native object for a model element; the plain parser makes none.
		protected virtual object InstantiateNativeObject (ParseContext context, out ProxiedException error)
		{
			error = null;
			return null;
		}

		protected virtual object WrapViewForRendering (object view)
		{
			return view;
		}

		protected virtual bool ParseFromXml (ParseContext context, out object result)
		{
			Type type;
			result = null;
			return ServerTypeSystem.XmlTypeToClrType (context.LocalName, out type, context.IsWatchKitStoryboard) && ParseFromXml (context, type, out result);
		}

		// Values the XML writes plainly: nil, rect, size, point, numbers and enum names.
		protected virtual bool ParseFromXml (ParseContext context, Type type, out object result)
		{
			result = null;
			if (type == null)
				return true;
			var e = context.AsXElement;
			if (e != null && type == typeof (RectangleF))
				result = new RectangleF (e.AttributeOrDefault ("x", 0f), e.AttributeOrDefault ("y", 0f), e.AttributeOrDefault ("width", 0f), e.AttributeOrDefault ("height", 0f));
			else if (e != null && type == typeof (SizeF))
				result = new SizeF (e.AttributeOrDefault ("width", 0f), e.AttributeOrDefault ("height", 0f));
			else if (e != null && type == typeof (PointF))
				result = new PointF (e.AttributeOrDefault ("x", 0f), e.AttributeOrDefault ("y", 0f));
			else {
				var value = e != null ? e.AttributeOrDefault ("value") : context.AsXAttribute.Value;
				if (value == null || type == typeof (bool) || !(type.IsEnum || type.IsPrimitive || type == typeof (nfloat)))
					return false;
				result = ChangeType (value, type);
			}
			return true;
		}

		protected virtual object ChangeType (object value, Type type)
		{
			if (type.IsEnum)
				return value is string ? XmlToEnum (type, (string)value) : Enum.ToObject (type, value);
			return Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
		}

		protected virtual PropertyInfo XmlPropertyToClrProperty (object value, string localName)
		{
			return value.GetType ().GetProperties ().FirstOrDefault (p => p.Name.Equals (localName, StringComparison.OrdinalIgnoreCase));
		}

		protected virtual object XmlToEnum (Type enumType, string localName)
		{
			return XmlEnumMapper.XmlToEnum (enumType, localName);
		}

		// Designer-only attributes are skipped.
		protected virtual bool ShouldSkip (object model, ParseContext context)
		{
			return context.AsXAttribute != null && DesignerAttributes.Contains (context.AttributeName);
		}

		// A property the native object does not have; the plain parser ignores it.
		protected virtual void ParseUnknownProperty (object result, ParseContext context)
		{
		}

		// An element or attribute nothing could read; the plain parser leaves it.
		protected virtual void ParseUnknownElement (ParseContext context)
		{
		}

		protected virtual bool ParseElement (Storyboard model, ParseContext context)
		{
			return ParseModelElement (model, context);
		}

		protected virtual bool ParseElement (VisualObject model, ParseContext context)
		{
			return ParseModelElement (model, context);
		}

		protected virtual bool ParseElement (ProxiedView model, ParseContext context)
		{
			return ParseElement ((VisualObject)model, context);
		}

		protected virtual bool ParseElement (ProxiedViewController model, ParseContext context)
		{
			return ParseElement ((VisualObject)model, context);
		}

		protected virtual bool ParseElement (ProxiedNavigationController model, ParseContext context)
		{
			return ParseElement ((ProxiedViewController)model, context);
		}

		protected virtual bool ParseElement (ProxiedTabBarController model, ParseContext context)
		{
			return ParseElement ((ProxiedViewController)model, context);
		}

		protected virtual bool ParseElement (ProxiedPageViewController model, ParseContext context)
		{
			return ParseElement ((ProxiedViewController)model, context);
		}

		protected virtual bool ParseElement (ProxiedNavigationItem model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedNavigationBar model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedTabBar model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedToolbar model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedSearchBar model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedTextView model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedTableView model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedTableViewCell model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedCollectionView model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedCollectionViewCell model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedSegmentedControl model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedActivityIndicatorView model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedButton model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedDatePicker model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedBarButtonItem model, ParseContext context)
		{
			return ParseElement ((ProxiedView)model, context);
		}

		protected virtual bool ParseElement (ProxiedTapGestureRecognizer model, ParseContext context)
		{
			return ParseElement ((VisualObject)model, context);
		}

		protected virtual bool ParseElement (ProxiedLongPressGestureRecognizer model, ParseContext context)
		{
			return ParseElement ((VisualObject)model, context);
		}
	}
}
