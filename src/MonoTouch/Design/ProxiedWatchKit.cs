/*
 * Models WatchKit interface controllers and the interface objects they hold. An interface
 * controller keeps the ProxiedView children of its "items" container in arrival order and passes
 * every other child to the view controller's sorting. Its subclasses differ only in the
 * ControllerType they report. Interface objects name "items" as their subviews container. Table
 * rows and buttons also take a group that arrives with no container, keeping it as Group and
 * adding it as a subview. The native scroll view is held only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonoTouch.Design
{
	// The model of a watch storyboard. An interface controller holds its interface objects in
	// <items>; WatchKitParser turns them into the plist the watch view generator reads.

	[Serializable]
	public partial class ProxiedWKInterfaceController : ProxiedViewController
	{
		/// <summary>
		/// NonSerialized keeps the native object out of a serialized model, so a deserialized copy
		/// has null here.
		/// </summary>
		[NonSerialized] object nativeScrollView;
		readonly List<ProxiedView> items = new List<ProxiedView> ();

		public virtual WKControllerType ControllerType {
			// Plain interface controllers report None; the glance and notification subclasses
			// override it.
			get { return WKControllerType.None; }
		}

		// The scroll view the generator put the items in.
		public object NativeScrollView {
			get { return nativeScrollView; }
			set { nativeScrollView = value; }
		}

		public ProxiedView[] Subviews {
			// ToArray makes a new copy on each call, so changing the returned array leaves the
			// items list as it was.
			get { return items.ToArray (); }
		}

		public IEnumerable<ProxiedView> InstalledSubviews {
			// Lazy, so Installed is checked on each enumeration and not when the property is read.
			get { return items.Where (i => i.Installed); }
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			// Only views in "items" are kept here; a view under any other container goes to
			// ProxiedViewController.AddChild.
			if (container == "items" && child is ProxiedView)
				items.Add ((ProxiedView)child);
			else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedWKGlanceController : ProxiedWKInterfaceController
	{
		public override WKControllerType ControllerType {
			get { return WKControllerType.Glance; }
		}
	}

	[Serializable]
	public partial class ProxiedWKUserNotificationInterfaceController : ProxiedWKInterfaceController
	{
		public override WKControllerType ControllerType {
			get { return WKControllerType.Notification; }
		}
	}

	// The base of every interface object; its element name is the item's type in the plist.
	[Serializable]
	public partial class ProxiedWKInterfaceView : ProxiedView
	{
		public IEnumerable<ProxiedView> InstalledSubviews {
			// Filters the inherited Subviews again on each enumeration.
			get { return Subviews.Where (s => s.Installed); }
		}

		protected override string SubviewsContainer => "items";
	}

	[Serializable]
	public partial class ProxiedWKInterfaceGroup : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceTable : ProxiedWKInterfaceView
	{
	}

	// A row of a table (<group key="rootItem">) or the content of a button (<group key="contentGroup">).
	[Serializable]
	public partial class ProxiedWKInterfaceTableRow : ProxiedWKInterfaceView
	{
		public ProxiedWKInterfaceGroup Group { get; private set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			// A group with no container is stored as Group and also passed to AddSubview; a later
			// group replaces Group but is added as well.
			if (container == null && child is ProxiedWKInterfaceGroup) {
				Group = (ProxiedWKInterfaceGroup)child;
				AddSubview (Group);
			} else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedWKInterfaceButton : ProxiedWKInterfaceView
	{
		public ProxiedWKInterfaceGroup Group { get; private set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			// Same rule as the table row: a group with no container becomes Group and a subview.
			if (container == null && child is ProxiedWKInterfaceGroup) {
				Group = (ProxiedWKInterfaceGroup)child;
				AddSubview (Group);
			} else
				base.AddChild (child, container);
		}
	}

	[Serializable]
	public partial class ProxiedWKInterfaceDate : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceTimer : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceLabel : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceImage : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfacePicker : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceActivityRing : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceSeparator : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceSlider : ProxiedWKInterfaceView
	{
	}

	[Serializable]
	public partial class ProxiedWKInterfaceSwitch : ProxiedWKInterfaceView
	{
	}
}
