// Stand-in for the Xamarin.Forms iOS platform assembly (not the real one): renders a page to a tree
// of the iOS stand-in's views, a UIView per element (a UILabel for a Label), children as subviews,
// each view's frame following its element's layout.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CoreGraphics;
using UIKit;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void Init ()
		{
			// Only the flag is set. Xamarin.Forms's Init also registers the exported renderers
			// through Registrar.RegisterAll, which this Init does not call, so
			// Registrar.GetHandlerType finds only handlers registered some other way.
			IsInitialized = true;
		}
	}

	// [assembly: ExportRenderer (typeof (Element), typeof (Renderer))]: Platform.CreateRenderer uses
	// Renderer (an IVisualElementRenderer) for that element type once Registrar.RegisterAll has run.
	[AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute (Type target, Type handler) : base (target, handler)
		{
		}
	}

	[AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportCellAttribute : HandlerAttribute
	{
		public ExportCellAttribute (Type target, Type handler) : base (target, handler)
		{
		}
	}

	[AttributeUsage (AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
	{
		public ExportImageSourceHandlerAttribute (Type target, Type handler) : base (target, handler)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.iOS
{
	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }

		UIView NativeView { get; }

		void SetElement (VisualElement element);
	}

	public class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer> ();

		internal Platform ()
		{
		}

		public static IVisualElementRenderer CreateRenderer (VisualElement element)
		{
			var handler = Registrar.GetHandlerType (element.GetType ());
			IVisualElementRenderer renderer;
			if (handler != null)
				renderer = (IVisualElementRenderer) Activator.CreateInstance (handler);
			else if (element is Page)
				renderer = new PageRenderer ();
			else
				renderer = new VisualElementRenderer ();
			renderer.SetElement (element);
			return renderer;
		}

		public static IVisualElementRenderer GetRenderer (VisualElement element)
		{
			return renderers.TryGetValue (element, out var renderer) ? renderer : null;
		}

		public static void SetRenderer (VisualElement element, IVisualElementRenderer renderer)
		{
			renderers.AddOrUpdate (element, renderer);
		}

		internal static UIView CreateNativeView (VisualElement element)
		{
			UIView view;
			if (element is Label label) {
				var l = new UILabel { Text = label.Text };
				if (!label.TextColor.IsDefault)
					l.TextColor = ToUIColor (label.TextColor);
				view = l;
			} else
				view = new UIView ();

			var color = element is BoxView box && !box.Color.IsDefault ? box.Color : element.BackgroundColor;
			if (color.IsDefault && element is Page)
				color = Color.White;
			if (!color.IsDefault)
				view.BackgroundColor = ToUIColor (color);

			element.LaidOut += (sender, e) => {
				var b = element.Bounds;
				view.Frame = new CGRect ((float) b.X, (float) b.Y, (float) b.Width, (float) b.Height);
			};
			foreach (var child in element.LogicalChildren.OfType<VisualElement> ())
				view.AddSubview (CreateRenderer (child).NativeView);
			return view;
		}

		static UIColor ToUIColor (Color c)
		{
			return UIColor.FromRGBA ((float) c.R, (float) c.G, (float) c.B, (float) c.A);
		}
	}

	public class VisualElementRenderer : IVisualElementRenderer
	{
		public VisualElement Element { get; private set; }

		public UIView NativeView { get; private set; }

		public virtual void SetElement (VisualElement element)
		{
			Element = element;
			NativeView = Platform.CreateNativeView (element);
		}
	}

	// A page's renderer is its view controller.
	public class PageRenderer : UIViewController, IVisualElementRenderer
	{
		public VisualElement Element { get; private set; }

		public UIView NativeView => View;

		public virtual void SetElement (VisualElement element)
		{
			Element = element;
			View = Platform.CreateNativeView (element);
		}
	}
}
