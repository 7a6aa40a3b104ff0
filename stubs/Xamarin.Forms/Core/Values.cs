// Stand-in for the value types of the Xamarin.Forms Core assembly (not the real one): Color and Rectangle.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	public struct Rectangle
	{
		public Rectangle (double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public double Width { get; set; }

		public double Height { get; set; }
	}

	// RGBA in 0..1; default(Color) is Color.Default, "not set".
	[TypeConverter (typeof (ColorTypeConverter))]
	public struct Color
	{
		readonly bool isSet;

		public static readonly Color Default;
		public static readonly Color Transparent = new Color (0, 0, 0, 0);
		public static readonly Color Black = new Color (0, 0, 0);
		public static readonly Color White = new Color (1, 1, 1);
		public static readonly Color Gray = new Color (0.5, 0.5, 0.5);
		public static readonly Color Red = new Color (1, 0, 0);
		public static readonly Color Green = new Color (0, 0.5, 0);
		public static readonly Color Blue = new Color (0, 0, 1);
		public static readonly Color Yellow = new Color (1, 1, 0);

		public Color (double r, double g, double b, double a = 1)
		{
			R = r;
			G = g;
			B = b;
			A = a;
			isSet = true;
		}

		public double R { get; }

		public double G { get; }

		public double B { get; }

		public double A { get; }

		public bool IsDefault => !isSet;

		// #RGB, #ARGB, #RRGGBB or #AARRGGBB.
		public static Color FromHex (string hex)
		{
			hex = hex.TrimStart ('#');
			// Xamarin.Forms gives Color.Default for lengths other than 3, 4, 6 and 8; this stub
			// parses them or throws instead.
			if (hex.Length < 6)
				hex = string.Concat (hex.Select (c => new string (c, 2)));
			var v = Convert.ToUInt32 (hex, 16);
			if (hex.Length == 6)
				v |= 0xff000000;
			return new Color (((v >> 16) & 0xff) / 255.0, ((v >> 8) & 0xff) / 255.0, (v & 0xff) / 255.0, (v >> 24) / 255.0);
		}
	}

	// Reads a colour name or a #hex value, as XAML attributes give them.
	public class ColorTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof (string);
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var s = ((string) value).Trim ();
			if (s.StartsWith ("#"))
				return Color.FromHex (s);
			// Only this struct's fields match, so a Xamarin.Forms colour name such as Pink throws
			// here.
			var field = typeof (Color).GetField (s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (field == null)
				throw new FormatException ("Not a colour: " + s);
			return field.GetValue (null);
		}
	}
}
