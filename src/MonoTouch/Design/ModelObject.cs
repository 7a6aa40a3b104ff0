using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Designer;

namespace MonoTouch.Design
{
	// The document model: one object per storyboard or xib element that stands for something
	// (see Parser.cs for which). It crosses the wire; its element, parent and document stay behind.
	[Serializable]
	public class ModelObject
	{
		[NonSerialized] XElement element;
		[NonSerialized] ModelObject parent;
		[NonSerialized] IosDocument storyboard;
		readonly List<ModelObject> children = new List<ModelObject> ();

		public XElement Element {
			get { return element; }
		}

		public string Id { get; private set; }

		public string Key { get; private set; }

		public ModelObject Parent {
			get { return parent; }
			set { parent = value; }
		}

		public IosDocument Storyboard {
			get { return storyboard ?? parent?.Storyboard; }
		}

		public SizeClass CurrentSizeClass {
			get { return Storyboard == null ? SizeClass.Any : Storyboard.CurrentSizeClass; }
		}

		internal virtual void Init (XElement element, ModelObject parent, ParseContext context)
		{
			this.element = element;
			this.parent = parent;
			storyboard = context.Storyboard;
			Id = (string)element.Attribute ("id") ?? (string)element.Attribute ("sceneID");
			Key = (string)element.Attribute ("key");
		}

		// Reads the object's own values from Element; called before its children are parsed.
		protected internal virtual void Load ()
		{
		}

		// Takes a child model object the parser read; container names the element grouping it.
		protected internal virtual void AddChild (ModelObject child, string container)
		{
		}

		internal void Register (ModelObject child)
		{
			if (!children.Any (c => c.element == child.element))
				children.Add (child);
		}

		internal void Replace (ModelObject old, ModelObject child)
		{
			children.Remove (old);
			Register (child);
			child.Parent = this;
		}

		public IEnumerable<ModelObject> WalkChildren ()
		{
			foreach (var child in children) {
				yield return child;
				foreach (var descendant in child.WalkChildren ())
					yield return descendant;
			}
		}

		public Dictionary<string, ModelObject> ToLookupDictionary ()
		{
			var result = new Dictionary<string, ModelObject> ();
			foreach (var model in WalkChildren ())
				if (model.Id != null)
					result [model.Id] = model;
			return result;
		}

		public virtual void SetError (Exception error)
		{
		}
	}

	[Serializable]
	public class VisualObject : ModelObject
	{
		SizeF contentSize;

		public RectangleF Frame { get; private set; }

		public RectangleF ConstrainedFrame { get; set; }

		public RectangleF DocumentFrameDelta { get; set; }

		// The size of the rendered image: the frame's, unless a scroll view's content is larger.
		public SizeF ContentSize {
			get { return contentSize.IsEmpty ? Frame.Size : contentSize; }
			set { contentSize = value; }
		}

		public byte[] RenderedImage { get; set; }

		public ProxiedException Error { get; private set; }

		protected internal override void Load ()
		{
			Frame = Element.GetVariation (CurrentSizeClass)?.GetRect ("frame") ?? Element.GetFrameOrFrameInset () ?? RectangleF.Empty;
			ConstrainedFrame = Frame;
		}

		public void SetFrame (RectangleF frame)
		{
			Frame = frame;
		}

		public override void SetError (Exception error)
		{
			Error = error == null ? null : error as ProxiedException ?? new ProxiedException (error);
		}
	}

	[Serializable]
	public class Outlet
	{
		public string Property { get; set; }

		public string Destination { get; set; }
	}

	[Serializable]
	public class Segue
	{
		public string Destination { get; set; }

		public string Kind { get; set; }

		public string Relationship { get; set; }

		// What the segue fills: "tab" for a tab bar controller's view controllers, else its
		// relationship or kind.
		public string RichKind {
			get { return Relationship == "viewControllers" ? "tab" : Relationship ?? Kind; }
		}
	}

	[Serializable]
	public class ProxiedUiKitObject : VisualObject
	{
		[NonSerialized] object proxiedObject;
		[NonSerialized] SimulatedMetricsContainer simulatedMetrics;
		readonly List<Outlet> outlets = new List<Outlet> ();
		DeviceFamily targetRuntime;

		public object ProxiedObject {
			get { return proxiedObject; }
			set { proxiedObject = value; }
		}

		public string CustomClass { get; private set; }

		public string DisplayClassName { get; private set; }

		// Hidden because the IDE asked for it (ParseContext.ViewsToHide).
		public bool DesignTimeHidden { get; private set; }

		public DeviceFamily TargetRuntime {
			get { return Storyboard == null ? targetRuntime : Storyboard.TargetRuntime; }
		}

		public bool IsWatchKitStoryboard {
			get { return TargetRuntime == DeviceFamily.WatchKit; }
		}

		public bool IsTVStoryboard {
			get { return TargetRuntime == DeviceFamily.AppleTV; }
		}

		public SimulatedMetricsContainer SimulatedMetrics {
			get { return simulatedMetrics; }
		}

		public bool HasSimulatedMetrics {
			get { return !simulatedMetrics.IsEmpty; }
		}

		public List<Outlet> Outlets {
			get { return outlets; }
		}

		internal override void Init (XElement element, ModelObject parent, ParseContext context)
		{
			base.Init (element, parent, context);
			targetRuntime = context.TargetRuntime;
			DesignTimeHidden = Id != null && context.ViewsToHide.Contains (Id);
		}

		protected internal override void Load ()
		{
			base.Load ();
			CustomClass = Element.AttributeOrDefault ("customClass");
			DisplayClassName = string.IsNullOrEmpty (CustomClass) ? Element.Name.LocalName.ToPascalCase ().ToHumanString () : CustomClass;
			simulatedMetrics = new SimulatedMetricsContainer (Element);
		}

		public XElement GetVariation (SizeClass sizeClass)
		{
			return Element.GetVariation (sizeClass);
		}

		// Calls action with the keyed child element, or for an attribute with an element of that
		// name holding its value.
		public void IfHasProperty (string name, Action<XElement> action)
		{
			var attribute = Element.Attribute (name);
			var property = attribute != null ? new XElement (name, attribute.Value) : Element.ElementByKey (name);
			if (property != null)
				action (property);
		}
	}
}
