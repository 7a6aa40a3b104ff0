/*
 * Collects user classes for the designer toolbox. Add filters a type through GetCustomClassInfo,
 * which checks its visibility and registration, builds a catalog item from the nearest base class
 * known to the built-in catalogs, and gathers editable properties through GetCustomProperties and
 * TrySetupForType. Add then runs the class's static constructor to record any failure, and stores
 * the result in Classes under its exported Objective-C name. TryGetCustomClassInfo and ToType
 * later resolve that name back to the stored info or its CLR type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Foundation;
using ObjCRuntime;
using UIKit;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MonoTouch.Design.Catalog.Snippets;

namespace MonoTouch.Design.Server
{
	/// <summary>
	/// Classes is the only state, so every lookup only sees types that earlier went through Add.
	/// </summary>
	public class CustomClassManager
	{
		/// <summary>
		/// Maps a property's CLR type to the editor format and an optional hint, with "float"
		/// marking the fractional number kinds. A property whose type, or enum underlying type, is
		/// missing here is not offered at all.
		/// </summary>
		static readonly Dictionary<Type, Tuple<string, string>> typeToFormatAndHint = new Dictionary<Type, Tuple<string, string>> () {
			{ typeof(bool), Tuple.Create ("boolean", (string) null) },
			{ typeof(int), Tuple.Create ("number", (string) null) },
			{ typeof(short), Tuple.Create ("number", (string) null) },
			{ typeof(long), Tuple.Create ("number", (string) null) },
			{ typeof(float), Tuple.Create ("number", "float") },
			{ typeof(double), Tuple.Create ("number", "float") },
			{ typeof(string), Tuple.Create ("string", (string) null) },
			{ typeof(SizeF), Tuple.Create ("size", (string) null) },
			{ typeof(UIKit.UIColor), Tuple.Create ("color", (string) null) },
			{ typeof(UIKit.UIImage), Tuple.Create ("image", (string) null) },
			{ typeof (nint), Tuple.Create ("number", (string) null) },
			{ typeof (nfloat), Tuple.Create ("number", "float") }
		};

		public CustomClassManager ()
		{
			Classes = new SerializableDictionary<CustomClassInfo> ();
		}

		public SerializableDictionary<CustomClassInfo> Classes { get; set; }

		/// <summary>
		/// Returns null and stores nothing for an ineligible type. A second type exported under the
		/// same Objective-C name replaces the first entry.
		/// </summary>
		public CustomClassInfo Add (Type type)
		{
			var info = GetCustomClassInfo (type);

			if (info != null) {
				// Assess whether the class's static constructor will throw an exception, so
				// that user interface layers can warn the developer early on.
				try {
					RuntimeHelpers.RunClassConstructor (info.Type.TypeHandle);
				} catch (Exception ex) {
					// The runtime wraps static constructor failures in
					// TypeInitializationException, so the inner exception is kept to expose the
					// error actually thrown.
					info.StaticCtorException = ex is TypeInitializationException ? ex.InnerException : ex;
				}

				Classes [info.ObjCTypeName] = info;
			}

			return info;
		}

		public CustomClassInfo TryGetCustomClassInfo (string objcName)
		{
			CustomClassInfo info;
			// Null, empty or whitespace names return null without a dictionary lookup.
			return !string.IsNullOrWhiteSpace (objcName) && Classes.TryGetValue (objcName, out info) ? info : null;
		}

		public Type ToType (string objcName)
		{
			var info = TryGetCustomClassInfo (objcName);
			return info == null ? null : info.Type;
		}

		static CustomClassInfo GetCustomClassInfo (Type type)
		{
			// A type must be a concrete, non-generic class with an IntPtr constructor, and
			// IsDeclaredInMonoTouch must be false.
			if (!type.IsClass || type.IsAbstract || type.IsGenericType || type.GetConstructor (new[] { typeof (IntPtr) }) == null ||
					type.IsDeclaredInMonoTouch ())
				return null;

			var desTimeVis = (DesignTimeVisibleAttribute) Attribute.GetCustomAttribute (type, typeof (DesignTimeVisibleAttribute), false);
			// Since && binds tighter than ||, an explicit DesignTimeVisible attribute decides
			// alone, and without one the type must implement IComponent. A non-component marked
			// DesignTimeVisible(true) passes, while a component marked DesignTimeVisible(false) is
			// rejected.
			if (desTimeVis == null && !typeof (IComponent).IsAssignableFrom (type) || desTimeVis != null && !desTimeVis.Visible)
				return null;

			// Only a Register attribute declared on the type itself counts, because inherit is
			// false.
			var registerAttr = (RegisterAttribute) Attribute.GetCustomAttribute (type, typeof (RegisterAttribute), false);
			if (registerAttr == null)
				return null;
			if (registerAttr.SkipRegistration)
				return null;
			// With no name in Register, a class MyApp.FancyView is exported as "MyApp.FancyView".
			var exportName = registerAttr.Name ?? type.FullName;
			var catItem = GetCatalogItem (type, exportName);
			if (catItem == null)
				return null;

			var catAttr = (CategoryAttribute) Attribute.GetCustomAttribute (type, typeof (CategoryAttribute), false);

			return new CustomClassInfo {
				Type = type,
				ObjCTypeName = exportName,
				CustomProperties = GetCustomProperties (type),
				CatalogItem = catItem,
				ToolboxCategory = catAttr == null ? null : catAttr.Category
			};
		}

		static CatalogItem GetCatalogItem (Type type, string objCTypeName)
		{
			var catalogItem = new CatalogItem ();
			var displayNameAttr = (DisplayNameAttribute) Attribute.GetCustomAttribute (type, typeof (DisplayNameAttribute), false);

			// Types outside the view, controller and layout hierarchies are accepted only as
			// NSObject, and appear as a generic object item with an icon drag image. Any other
			// type yields null.
			if (!typeof (UIView).IsAssignableFrom (type) && !typeof (UIViewController).IsAssignableFrom (type) && !typeof (UICollectionViewLayout).IsAssignableFrom (type)) {
				if (typeof (NSObject).IsAssignableFrom (type)) {
					catalogItem.Class = "NSObject";
					catalogItem.IconDragImage = true;
				} else {
					return null;
				}
			}

			catalogItem.Name = displayNameAttr == null ? type.Name.ToHumanString () : displayNameAttr.DisplayName;


			CatalogItem baseCatItem = null;
			Type testType = type;

			// Walks up by simple class name until a catalog knows one. A MyButton deriving from
			// UIButton misses on MyButton, then takes the UIButton item, trying the main catalog
			// before the utility one.
			do {
				baseCatItem = Catalog.MainCatalog.GetItemForClass (testType.Name) ??
					Catalog.UtilityCatalog.GetItemForClass (testType.Name);
				testType = testType.BaseType;
			} while (baseCatItem == null && testType != null);

			if (baseCatItem == null)
				return null;

			var snippet = baseCatItem.Snippet;
			if (snippet == null)
				return null;

			var fragments = snippet.CreateFragmentElements ();

			if (fragments == null || fragments.Length < 1)
				return null;

			// Tagging the first fragment's root with customClass makes the dropped element
			// instantiate the user's class instead of the base catalog class.
			var root = GetRootClassElement (fragments [0]);

			root.SetAttributeValue ("customClass", objCTypeName);
			catalogItem.Snippet = new Snippet (fragments);

			return catalogItem;
		}

		/// <summary>
		/// A property is kept only if it is readable and writable, carries an explicit
		/// Browsable(true) and has an Export attribute. Entries are keyed by selector or property
		/// name, so a later property with the same key overwrites an earlier one.
		/// </summary>
		static CustomPropertyInfo[] GetCustomProperties (Type type)
		{
			var list = new Dictionary<string, CustomPropertyInfo> ();

			foreach (var prop in type.GetProperties ()) {
				if (!prop.CanRead || !prop.CanWrite)
					continue;

				var browse = prop.GetCustomAttribute<BrowsableAttribute> (true);
				if (browse == null || !browse.Browsable)
					continue;

				var export = prop.GetCustomAttribute<ExportAttribute> (true);
				if (export == null)
					continue;

				var info = new CustomPropertyInfo {
					Name = export.Selector ?? prop.Name,
					DisplayName = prop.GetCustomAttributes<DisplayNameAttribute> ().Select (dn => dn.DisplayName).FirstOrDefault () ?? prop.Name.ToHumanString ()
				};

				// Properties of a type with no editor format are skipped.
				if (!TrySetupForType (info, prop.PropertyType))
					continue;

				list [info.Name] = info;
			}

			return list.Values.ToArray ();
		}

		/// <summary>
		/// Fragments other than scenes are already the class element and are returned unchanged.
		/// For a scene, the descendant marked sceneMemberID="viewController" is used.
		/// </summary>
		static XElement GetRootClassElement (XElement element)
		{
			if (element.Name.LocalName == "scene") {
				element = element.Descendants ().FirstWithAttributeValue ("sceneMemberID", "viewController");
				// this little hack fixes a problem with IB crashing when constraints are involved to the storyboard's view
				// removing the view, ensures there are no references left, and that IB will add one itself when needed
				var view = element.Elements ().FirstWithAttributeValue ("key", "view");
				if (view != null)
					view.Remove ();
			}

			return element;
		}

		/// <summary>
		/// For an enum, Values gets a leading "Default Value" entry with an empty value, then each
		/// name with its numeric value, and the format is looked up on the underlying type. An enum
		/// Mode : int { A = 0, B = 5 } yields "", "0" and "5" with the format "number". A
		/// byte-backed enum finds no table entry and returns false.
		/// </summary>
		static bool TrySetupForType (CustomPropertyInfo info, Type propertyType)
		{
			if (propertyType.IsEnum) {
				var names = Enum.GetNames (propertyType);
				var values = Enum.GetValues (propertyType);
				propertyType = Enum.GetUnderlyingType (propertyType);

				info.Values = new PropertyNameValue[names.Length + 1];
				info.Values [0] = new PropertyNameValue { Name = "Default Value", Value = "" };
				for (int i = 0; i < names.Length; i += 1) {
					info.Values [i + 1] = new PropertyNameValue { Name = names [i], Value = Convert.ChangeType (values.GetValue (i), propertyType).ToString () };
				}
			}

			Tuple<string, string> formatAndHint;

			if (!typeToFormatAndHint.TryGetValue (propertyType, out formatAndHint))
				return false;

			info.Format = formatAndHint.Item1;
			info.FormatHint = formatAndHint.Item2;

			return true;
		}
	}
}
