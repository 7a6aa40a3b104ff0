// Stand-in for the elements of the Xamarin.Forms Core assembly (not the real one): the few a page
// needs, each laying out its children in plain vertical stacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
	// Names the property that XAML child elements go to.
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public ContentPropertyAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public class Element
	{
		public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element> ();
	}

	public class VisualElement : Element
	{
		public Color BackgroundColor { get; set; }

		// -1: the element's own height.
		public double HeightRequest { get; set; } = -1;

		public Rectangle Bounds { get; private set; }

		// Raised each time Layout has set Bounds.
		public event EventHandler LaidOut;

		public void Layout (Rectangle bounds)
		{
			Bounds = bounds;
			LaidOut?.Invoke (this, EventArgs.Empty);
			LayoutChildren (bounds.Width, bounds.Height);
		}

		protected virtual void LayoutChildren (double width, double height)
		{
		}

		public double Measure (double width)
		{
			return HeightRequest >= 0 ? HeightRequest : MeasureHeight (width);
		}

		protected virtual double MeasureHeight (double width)
		{
			return 40;
		}
	}

	public class View : VisualElement
	{
	}

	[ContentProperty ("Children")]
	public abstract class Layout : View
	{
		public IList<View> Children { get; } = new List<View> ();

		public override IEnumerable<Element> LogicalChildren => Children;
	}

	public class StackLayout : Layout
	{
		public double Spacing { get; set; } = 6;

		protected override void LayoutChildren (double width, double height)
		{
			double y = 0;
			foreach (var child in Children) {
				var h = child.Measure (width);
				child.Layout (new Rectangle (0, y, width, h));
				y += h + Spacing;
			}
		}

		protected override double MeasureHeight (double width)
		{
			return Children.Sum (c => c.Measure (width) + Spacing) - (Children.Count > 0 ? Spacing : 0);
		}
	}

	public class Label : View
	{
		public const double LineHeight = 20;

		public string Text { get; set; }

		public Color TextColor { get; set; }

		protected override double MeasureHeight (double width)
		{
			return (Text ?? "").Split ('\n').Length * LineHeight;
		}
	}

	public class BoxView : View
	{
		public Color Color { get; set; }
	}

	public class Page : VisualElement
	{
		// The platform object the host sets before the page is rendered.
		internal object Platform { get; set; }
	}

	[ContentProperty ("Content")]
	public class ContentPage : Page
	{
		public View Content { get; set; }

		public override IEnumerable<Element> LogicalChildren => Content == null ? base.LogicalChildren : new [] { Content };

		protected override void LayoutChildren (double width, double height)
		{
			Content?.Layout (new Rectangle (0, 0, width, height));
		}
	}

	public class Application : Element
	{
	}

	public class Cell : Element
	{
	}

	[ContentProperty ("View")]
	public class ViewCell : Cell
	{
		public View View { get; set; }
	}
}
