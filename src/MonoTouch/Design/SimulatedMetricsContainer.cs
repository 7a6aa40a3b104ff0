/*
 * Collects the simulated bars, status bar, orientation and destination screen or size that a
 * storyboard element declares for the designer. The XElement constructor first derives a screen
 * and an orientation from an Xcode 8 <device>, then walks the element's direct children, builds
 * each known metrics element as its own type and sorts it into one of five slots. Inherit later
 * fills the slots still null from another container, and the copy constructor starts a new
 * container that way.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	// The simulated bars, orientation and screen an object is drawn with in the designer.
	public class SimulatedMetricsContainer
	{
		/// <summary>
		/// Each class here is created through a constructor that takes the XElement; a child whose
		/// local name is not listed is skipped.
		/// </summary>
		static readonly Dictionary<string, Type> MetricsTypes = new Dictionary<string, Type> {
			{ "simulatedStatusBarMetrics", typeof (SimulatedStatusBarMetrics) },
			{ "simulatedNavigationBarMetrics", typeof (SimulatedNavigationBarMetrics) },
			{ "simulatedToolbarMetrics", typeof (SimulatedToolbarMetrics) },
			{ "simulatedTabBarMetrics", typeof (SimulatedTabBarMetrics) },
			{ "simulatedOrientationMetrics", typeof (SimulatedOrientationMetrics) },
			{ "simulatedScreenMetrics", typeof (SimulatedScreenMetrics) },
			{ "freeformSimulatedSizeMetrics", typeof (SimulatedFreeformSizeMetrics) },
			{ "splitViewDetailSimulatedSizeMetrics", typeof (SimulatedSplitViewDetailSizeMetrics) },
			{ "splitViewMasterSimulatedSizeMetrics", typeof (SimulatedSplitViewMasterSizeMetrics) },
			{ "modalPageSheetSimulatedSizeMetrics", typeof (SimulatedModalPageSheetMetrics) },
			{ "modalFormSheetSimulatedSizeMetrics", typeof (SimulatedModalFormSheetMetrics) },
		};

		// Xcode 8 names the device instead; the screens the renderer knows.
		static readonly Dictionary<string, string> DeviceScreens = new Dictionary<string, string> {
			{ "retina3_5", "retina3.5" },
			{ "retina4_0", "retina4" },
			{ "retina4_7", "retina47" },
			{ "retina5_5", "retina55" },
		};

		public SimulatedBarMetrics TopBar { get; private set; }

		public SimulatedBarMetrics BottomBar { get; private set; }

		public SimulatedStatusBarMetrics StatusBar { get; private set; }

		public SimulatedOrientationMetrics Orientation { get; private set; }

		public SimulatedDestinationMetrics Destination { get; private set; }

		// The top bar was given explicitly, not inherited.
		public bool TopBarSet { get; private set; }

		public bool IsEmpty {
			get { return TopBar == null && BottomBar == null && StatusBar == null && Orientation == null && Destination == null && !TopBarSet; }
		}

		// The metrics among the child elements of element (a view controller, a view, or the
		// document's defaultSimulatedMetrics); device is the <device> of an Xcode 8 document.
		public SimulatedMetricsContainer (XElement element, XElement device = null)
		{
			// The device is read first so that metrics among the children, assigned later in the
			// loop, replace what it gives.
			if (device != null) {
				string type = null;
				// An id starting with "ipad" gives the iPad screen whatever the model. Any other
				// id is looked up, so "retina4_7" gives "retina47", while an unlisted id leaves
				// type null and sets no Destination.
				var id = device.AttributeOrDefault ("id", "");
				if (id.StartsWith ("ipad", StringComparison.Ordinal))
					type = "iPad";
				else
					DeviceScreens.TryGetValue (id, out type);
				if (type != null)
					Destination = new SimulatedScreenMetrics (new XElement ("simulatedScreenMetrics", new XAttribute ("type", type)));
				if (device.AttributeOrDefault ("orientation") == "landscape")
					Orientation = new SimulatedOrientationMetrics (new XElement ("simulatedOrientationMetrics", new XAttribute ("orientation", "landscapeRight")));
			}
			foreach (var e in element.Elements ()) {
				var key = e.AttributeOrDefault ("key", "");
				// This runs before the name lookup, so a top-bar key sets TopBarSet even on an
				// element that is not a known metrics type.
				if (key == "simulatedTopBarMetrics" || key == "topBar")
					TopBarSet = true;
				Type type;
				if (!MetricsTypes.TryGetValue (e.Name.LocalName, out type))
					continue;
				var metrics = Activator.CreateInstance (type, e);
				// A bar whose key contains "bottom" in any case goes to the bottom; any other bar,
				// whatever its key, becomes the top bar. The final cast throws for a type that is
				// not a SimulatedDestinationMetrics.
				if (metrics is SimulatedBarMetrics && key.IndexOf ("bottom", StringComparison.OrdinalIgnoreCase) >= 0)
					BottomBar = (SimulatedBarMetrics)metrics;
				else if (metrics is SimulatedBarMetrics)
					TopBar = (SimulatedBarMetrics)metrics;
				else if (metrics is SimulatedStatusBarMetrics)
					StatusBar = (SimulatedStatusBarMetrics)metrics;
				else if (metrics is SimulatedOrientationMetrics)
					Orientation = (SimulatedOrientationMetrics)metrics;
				else
					Destination = (SimulatedDestinationMetrics)metrics;
			}
		}

		public SimulatedMetricsContainer (SimulatedMetricsContainer metrics)
		{
			// Inherit never copies TopBarSet, so it is copied here; every slot is still null, so
			// Inherit copies each metric by reference.
			TopBarSet = metrics.TopBarSet;
			Inherit (metrics);
		}

		// Takes what this container does not say from another.
		public void Inherit (SimulatedMetricsContainer metrics)
		{
			// Only null slots are filled, so this container's own values win and a later call
			// fills only what is still missing.
			TopBar = TopBar ?? metrics.TopBar;
			BottomBar = BottomBar ?? metrics.BottomBar;
			StatusBar = StatusBar ?? metrics.StatusBar;
			Orientation = Orientation ?? metrics.Orientation;
			Destination = Destination ?? metrics.Destination;
		}
	}
}
