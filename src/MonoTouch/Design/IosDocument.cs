using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	// A storyboard or xib <document>.
	[Serializable]
	public abstract class IosDocument : ModelObject
	{
		[NonSerialized] SimulatedMetricsContainer defaultSimulatedMetrics;

		public DeviceFamily TargetRuntime { get; private set; }

		public bool UseAutolayout { get; private set; }

		public bool UseSizeClasses { get; private set; }

		public bool IsXcode8Format { get; private set; }

		// The document as Xcode writes it is edited in Any/Any.
		public SizeClass CurrentSizeClass {
			get { return SizeClass.Any; }
		}

		public SimulatedMetricsContainer DefaultSimulatedMetrics {
			get { return defaultSimulatedMetrics; }
		}

		protected internal override void Load ()
		{
			var runtime = Element.AttributeOrDefault ("targetRuntime", "");
			TargetRuntime = runtime == "watchKit" ? DeviceFamily.WatchKit : runtime == "AppleTV" ? DeviceFamily.AppleTV : runtime.EndsWith ("iPad") ? DeviceFamily.iPad : DeviceFamily.iPhone;
			UseAutolayout = Element.AttributeOrDefault ("useAutolayout", false);
			UseSizeClasses = Element.AttributeOrDefault ("useTraitCollections", false);
			IsXcode8Format = Element.Descendants ("capability").Any (c => (string)c.Attribute ("name") == "documents saved in the Xcode 8 format");
			defaultSimulatedMetrics = new SimulatedMetricsContainer (Element.ElementByKey ("defaultSimulatedMetrics") ?? new XElement ("simulatedMetricsContainer"), Element.Element ("device"));
		}

		// The scenes of a storyboard, the top-level objects of a xib.
		protected readonly List<ModelObject> Toplevel = new List<ModelObject> ();

		// Puts a re-parsed scene (storyboard) or top-level object (xib) in place of the old one.
		public void ReplaceToplevelById (string id, ModelObject model)
		{
			var index = Toplevel.FindIndex (m => m.Id == id);
			Replace (index < 0 ? null : Toplevel [index], model);
			if (index < 0)
				Toplevel.Add (model);
			else
				Toplevel [index] = model;
		}

		public ModelObject FindById (string id)
		{
			return WalkChildren ().FirstOrDefault (m => m.Id == id);
		}

		// The object's own metrics, then those of the objects it sits in, then the document's.
		public SimulatedMetricsContainer CalculateMetrics (ProxiedUiKitObject model)
		{
			var result = new SimulatedMetricsContainer (model.SimulatedMetrics);
			for (var parent = model.Parent; parent != null; parent = parent.Parent)
				if (parent is ProxiedUiKitObject)
					result.Inherit (((ProxiedUiKitObject)parent).SimulatedMetrics);
			result.Inherit (DefaultSimulatedMetrics);
			return result;
		}
	}

	[Serializable]
	public class Storyboard : IosDocument
	{
		public IEnumerable<Scene> Scenes {
			get { return Toplevel.OfType<Scene> (); }
		}

		// A UIColor
		[field: NonSerialized]
		public object GlobalTintColor { get; set; }

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (child is Scene)
				Toplevel.Add (child);
		}
	}

	[Serializable]
	public class Xib : IosDocument
	{
		public IEnumerable<ModelObject> Objects {
			get { return Toplevel; }
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (container == "objects")
				Toplevel.Add (child);
		}
	}

	[Serializable]
	public class Scene : VisualObject
	{
		public ProxiedViewController ViewController { get; private set; }

		protected internal override void Load ()
		{
			var location = Element.ElementByKey ("canvasLocation");
			SetFrame (new RectangleF (location == null ? 0 : location.AttributeOrDefault ("x", 0f), location == null ? 0 : location.AttributeOrDefault ("y", 0f), 0, 0));
		}

		protected internal override void AddChild (ModelObject child, string container)
		{
			if (child is ProxiedViewController && ViewController == null)
				ViewController = (ProxiedViewController)child;
		}
	}

	public class Dependencies
	{
	}

	public class Deployment
	{
	}

	public class Development
	{
	}

	public class Plugin
	{
	}

	public static class ModelObjectSorter
	{
		// Each scene after the scenes its view controller's segues lead to.
		public static IEnumerable<ModelObject> SortBySegue (IEnumerable<ModelObject> models, Storyboard storyboard)
		{
			var list = models.ToList ();
			var result = new List<ModelObject> ();
			var seen = new HashSet<ModelObject> ();
			foreach (var model in list)
				Visit (model, list, seen, result);
			return result;
		}

		static void Visit (ModelObject model, List<ModelObject> models, HashSet<ModelObject> seen, List<ModelObject> result)
		{
			if (!seen.Add (model))
				return;
			var controller = (model as Scene)?.ViewController;
			if (controller != null)
				foreach (var segue in controller.Segues)
					foreach (var destination in models.Where (m => (m as Scene)?.ViewController?.Id == segue.Destination))
						Visit (destination, models, seen, result);
			result.Add (model);
		}
	}
}
