/*
 * Wraps the simulated metrics elements of a document with one class per kind. Each class keeps its
 * element and reads attributes on every access, so nothing is cached and a change to the element
 * shows on the next read. The bar kinds share the translucency reading; orientation, screen and
 * freeform size each add their own. The two split view size kinds can also be built without an
 * element, getting a new detached one with the matching name.
 */
using System;
using System.Drawing;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	// One simulated*Metrics element: how Xcode shows an object (its bars, orientation, screen).
	public partial class SimulatedMetrics
	{
		public SimulatedMetrics (XElement element)
		{
			Element = element;
		}

		public XElement Element { get; private set; }
	}

	public partial class SimulatedStatusBarMetrics : SimulatedMetrics
	{
		public SimulatedStatusBarMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedOrientationMetrics : SimulatedMetrics
	{
		public SimulatedOrientationMetrics (XElement element) : base (element)
		{
		}

		public bool IsPortrait {
			// A missing orientation counts as portrait. Only a value starting with "landscape"
			// (case-sensitive), such as "landscapeRight", gives false.
			get { return !Element.AttributeOrDefault ("orientation", "portrait").StartsWith ("landscape", StringComparison.Ordinal); }
		}
	}

	// A navigation bar or toolbar on top, a tab bar or toolbar at the bottom.
	public partial class SimulatedBarMetrics : SimulatedMetrics
	{
		public SimulatedBarMetrics (XElement element) : base (element)
		{
		}

		public bool IsTranslucent {
			// An absent translucent attribute counts as translucent here; IsTranslucentWithDefault
			// lets a caller choose another default.
			get { return IsTranslucentWithDefault (true); }
		}

		public bool IsTranslucentWithDefault (bool defaultValue)
		{
			return Element.AttributeOrDefault ("translucent", defaultValue);
		}
	}

	public partial class SimulatedNavigationBarMetrics : SimulatedBarMetrics
	{
		public SimulatedNavigationBarMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedToolbarMetrics : SimulatedBarMetrics
	{
		public SimulatedToolbarMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedTabBarMetrics : SimulatedBarMetrics
	{
		public SimulatedTabBarMetrics (XElement element) : base (element)
		{
		}
	}

	// The screen or container the object is shown in.
	public partial class SimulatedDestinationMetrics : SimulatedMetrics
	{
		public SimulatedDestinationMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedScreenMetrics : SimulatedDestinationMetrics
	{
		public SimulatedScreenMetrics (XElement element) : base (element)
		{
		}

		// "retina3.5", "retina4", "retina47", "retina55" or "iPad".
		public string Type {
			get { return Element.AttributeOrDefault ("type"); }
		}
	}

	public partial class SimulatedFreeformSizeMetrics : SimulatedDestinationMetrics
	{
		public SimulatedFreeformSizeMetrics (XElement element) : base (element)
		{
		}

		// The <size key="freeformSize"> beside the metrics element; empty when the frame decides.
		public SizeF Size {
			// An element with no parent also gives SizeF.Empty.
			get { return Element.Parent?.GetSize ("freeformSize") ?? SizeF.Empty; }
		}
	}

	public partial class SimulatedSplitViewDetailSizeMetrics : SimulatedDestinationMetrics
	{
		/// <summary>
		/// The new element has no parent and belongs to no document.
		/// </summary>
		public SimulatedSplitViewDetailSizeMetrics () : this (new XElement ("splitViewDetailSimulatedSizeMetrics"))
		{
		}

		public SimulatedSplitViewDetailSizeMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedSplitViewMasterSizeMetrics : SimulatedDestinationMetrics
	{
		/// <summary>
		/// Like the detail metrics, this builds a detached element with the master name.
		/// </summary>
		public SimulatedSplitViewMasterSizeMetrics () : this (new XElement ("splitViewMasterSimulatedSizeMetrics"))
		{
		}

		public SimulatedSplitViewMasterSizeMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedModalPageSheetMetrics : SimulatedDestinationMetrics
	{
		public SimulatedModalPageSheetMetrics (XElement element) : base (element)
		{
		}
	}

	public partial class SimulatedModalFormSheetMetrics : SimulatedDestinationMetrics
	{
		public SimulatedModalFormSheetMetrics (XElement element) : base (element)
		{
		}
	}
}
