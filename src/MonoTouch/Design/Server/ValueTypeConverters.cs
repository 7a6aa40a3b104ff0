/*
 * The converters BaseUIKitTypeConverter keeps for geometry, dates and locales. Geometry is
 * written like RectangleConverter's "x, y, w, h": "x, y" for a point and "w, h" for a size; a
 * string with the wrong count of numbers gives the default value. A date is its seconds since the
 * reference date (as a storyboard's timeIntervalSinceReferenceDate), a locale its identifier.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace MonoTouch.Design.Server
{
	/// <summary>
	/// Subclasses supply only the mapping between a value and its list of numbers; this class turns
	/// that list into text and back.
	/// </summary>
	public abstract class DesignerNumbersConverter : BaseUIKitTypeConverter
	{
		protected abstract float[] ToNumbers (object value);

		protected abstract object FromNumbers (float[] numbers);

		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Joins the numbers with ", " and ignores culture and destinationType. A rectangle
			// therefore gives four numbers and three separators.
			return string.Join (", ", ToNumbers (value).Select (n => n.ToDesignerString ()));
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Splits only on the two characters ", " and drops empty entries. For example, "10, ,
			// 20" splits into "10", "" and "20", leaving two numbers. FromNumbers then checks how
			// many numbers came back.
			return FromNumbers (value.ToString ().Split (new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Select (s => s.ToDesignerFloat ()).ToArray ());
		}
	}

	public class CGPointConverter : DesignerNumbersConverter
	{
		protected override float[] ToNumbers (object value)
		{
			// The cast throws InvalidCastException if value is not a boxed CGPoint. Each
			// coordinate is narrowed to float, so precision beyond float is lost.
			var point = (CGPoint) value;
			return new [] { (float) point.X, (float) point.Y };
		}

		protected override object FromNumbers (float[] numbers)
		{
			// Any count other than two gives the point (0, 0).
			return numbers.Length == 2 ? new CGPoint (numbers [0], numbers [1]) : default (CGPoint);
		}
	}

	public class CGSizeConverter : DesignerNumbersConverter
	{
		protected override float[] ToNumbers (object value)
		{
			var size = (CGSize) value;
			return new [] { (float) size.Width, (float) size.Height };
		}

		protected override object FromNumbers (float[] numbers)
		{
			// Any count other than two gives a zero size.
			return numbers.Length == 2 ? new CGSize (numbers [0], numbers [1]) : default (CGSize);
		}
	}

	public class SizeFConverter : DesignerNumbersConverter
	{
		protected override float[] ToNumbers (object value)
		{
			var size = (SizeF) value;
			return new [] { size.Width, size.Height };
		}

		protected override object FromNumbers (float[] numbers)
		{
			return numbers.Length == 2 ? new SizeF (numbers [0], numbers [1]) : default (SizeF);
		}
	}

	public class CGRectConverter : DesignerNumbersConverter
	{
		protected override float[] ToNumbers (object value)
		{
			var rect = (CGRect) value;
			return new [] { (float) rect.X, (float) rect.Y, (float) rect.Width, (float) rect.Height };
		}

		protected override object FromNumbers (float[] numbers)
		{
			// Needs exactly four numbers, so "0, 0, 320" gives three and yields an empty
			// rectangle.
			return numbers.Length == 4 ? new CGRect (numbers [0], numbers [1], numbers [2], numbers [3]) : default (CGRect);
		}
	}

	public class NSDateConverter : BaseUIKitTypeConverter
	{
		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// Invariant culture keeps the decimal separator as "." whatever the culture argument
			// is, and ConvertFrom parses the same way.
			return ((NSDate) value).SecondsSinceReferenceDate.ToString (CultureInfo.InvariantCulture);
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// double.Parse throws on text that is not a number, so unlike the geometry converters
			// a bad string gives no default.
			return NSDate.FromTimeIntervalSinceReferenceDate (double.Parse (value.ToString (), CultureInfo.InvariantCulture));
		}
	}

	public class NSLocaleConverter : BaseUIKitTypeConverter
	{
		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return ((NSLocale) value).LocaleIdentifier;
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Builds the locale from the identifier text, the reverse of ConvertTo.
			return new NSLocale (value.ToString ());
		}
	}
}
