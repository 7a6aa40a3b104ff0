/*
 * Models a view controller read from a document, with its view, navigation item, tab bar item,
 * toolbar items, layout guides and segues. Each child model object reaches AddChild with the name
 * of its container, and AddChild sorts it into one of these slots by container, type and key. A
 * child that matches no slot is dropped. LayoutGuides gathers its own children the same way and
 * offers them for enumeration. The three bar frames are plain settable rectangles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace MonoTouch.Design
{
	[Serializable]
	public class ProxiedViewController : ProxiedUiKitObject
	{
		/// <summary>
		/// Both lists are made once and never replaced, so callers change them through the getters.
		/// </summary>
		readonly ToolbarItems toolbarItems = new ToolbarItems ();
		readonly List<Segue> segues = new List<Segue> ();

		public ProxiedView View { get; private set; }

		public ProxiedNavigationItem NavigationItem { get; set; }

		public ProxiedView TabBarItem { get; private set; }

		public ToolbarItems ToolbarItems {
			get { return toolbarItems; }
		}

		public LayoutGuides LayoutGuides { get; private set; }

		public List<Segue> Segues {
			get { return segues; }
		}

		public RectangleF StatusBarFrame { get; set; }

		public RectangleF TopBarFrame { get; set; }

		public RectangleF BottomBarFrame { get; set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			// The toolbarItems test runs first, so a view in that container never becomes View
			// even if its key is "view". A LayoutGuides child is taken whatever its key. A second
			// child for a single slot replaces the first.
			if (container == "toolbarItems" && child is ProxiedView)
				toolbarItems.Add ((ProxiedView)child);
			else if (child is LayoutGuides)
				LayoutGuides = (LayoutGuides)child;
			else if (child.Key == "view" && child is ProxiedView)
				View = (ProxiedView)child;
			else if (child.Key == "navigationItem" && child is ProxiedNavigationItem)
				NavigationItem = (ProxiedNavigationItem)child;
			else if (child.Key == "tabBarItem" && child is ProxiedView)
				TabBarItem = (ProxiedView)child;
		}
	}

	[Serializable]
	public class ToolbarItems : List<ProxiedView>
	{
	}

	// The <layoutGuides> of a view controller.
	[Serializable]
	public class LayoutGuides : ModelObject, IEnumerable<LayoutGuide>
	{
		readonly List<LayoutGuide> guides = new List<LayoutGuide> ();

		protected internal override void AddChild (ModelObject child, string container)
		{
			// Children of any other type are ignored.
			if (child is LayoutGuide)
				guides.Add ((LayoutGuide)child);
		}

		public IEnumerator<LayoutGuide> GetEnumerator ()
		{
			return guides.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}

	// A top or bottom layout guide; its native object is an IUILayoutSupport.
	[Serializable]
	public class LayoutGuide : ProxiedUiKitObject
	{
		public float Length { get; set; }
	}
}
