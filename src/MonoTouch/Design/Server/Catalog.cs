/*
 * The built-in catalogs the custom-class manager walks to find the nearest known base class of a
 * user class. They hold one item per UIKit class the parser maps, read off ServerTypeSystem's own
 * element map, each with the XML that creates it: views and view controllers in the main catalog,
 * gesture recognizers, collection view layouts and plain objects in the utility catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;
using UIKit;
using MonoTouch.Design.Catalog.Snippets;

namespace MonoTouch.Design.Server
{
	public class Catalog
	{
		readonly Dictionary<string, CatalogItem> items = new Dictionary<string, CatalogItem> ();

		public static Catalog MainCatalog { get; private set; }

		public static Catalog UtilityCatalog { get; private set; }

		/// <summary>
		/// The parser reads the same elements for every Xcode version and platform, so one pair of
		/// catalogs serves them all.
		/// </summary>
		public static void SelectXcodeVersion (Version xcodeVersion, DeviceFamily platform)
		{
			MainCatalog = new Catalog ();
			UtilityCatalog = new Catalog ();

			var map = (Dictionary<string, Type>) typeof (ServerTypeSystem).GetField ("XmlToClrTypeMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue (null);
			// Where several elements map to one class, the one named like the class comes first:
			// "view" rather than "containerView" for UIView.
			foreach (var pair in map.OrderBy (p => p.Value.Name.EndsWith (p.Key, StringComparison.OrdinalIgnoreCase) ? 0 : 1)) {
				var type = pair.Value;
				var isController = typeof (UIViewController).IsAssignableFrom (type);
				var catalog = isController || typeof (UIView).IsAssignableFrom (type) ? MainCatalog :
					typeof (UIGestureRecognizer).IsAssignableFrom (type) || typeof (UICollectionViewLayout).IsAssignableFrom (type) || type == typeof (NSObject) ? UtilityCatalog : null;
				if (catalog == null || catalog.items.ContainsKey (type.Name))
					continue;

				// A view controller comes as a storyboard scene holding it and its view.
				var element = new XElement (pair.Key);
				if (isController) {
					element.SetAttributeValue ("sceneMemberID", "viewController");
					element.Add (new XElement ("view", new XAttribute ("key", "view")));
					element = new XElement ("scene", new XElement ("objects", element));
				}
				catalog.items [type.Name] = new CatalogItem { Class = type.Name, Name = type.Name, Snippet = new Snippet (new [] { element }) };
			}
		}

		public CatalogItem GetItemForClass (string simpleClassName)
		{
			CatalogItem item;
			return items.TryGetValue (simpleClassName, out item) ? item : null;
		}
	}

	[Serializable]
	public class CatalogItem
	{
		public string Class { get; set; }

		public bool IconDragImage { get; set; }

		public string Name { get; set; }

		public Snippet Snippet { get; set; }
	}
}
