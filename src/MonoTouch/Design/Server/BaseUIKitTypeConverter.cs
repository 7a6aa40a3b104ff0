/*
 * Converts UIKit, CoreGraphics and Foundation values to and from strings through TypeConverter
 * subclasses. GetConverter picks a converter by exact type from a static table, builds a
 * UIKitEnumConverter for enums, and otherwise falls back to TypeDescriptor. The static ToString
 * and FromString helpers run invariant-culture conversions through it. Each converter here pairs a
 * ConvertTo that writes a text form with a ConvertFrom that reads text back, and the base class
 * reports string as a supported source and target type.
 */
using System;
using System.ComponentModel;
using UIKit;
using System.Collections.Generic;
using Foundation;
using CoreGraphics;

namespace MonoTouch.Design.Server
{
	public abstract class BaseUIKitTypeConverter : TypeConverter
	{
		/// <summary>
		/// Lookup is by exact type, so a subclass of a listed type misses this table and goes to
		/// the fallbacks.
		/// </summary>
		static readonly Dictionary<Type,TypeConverter> converters = new Dictionary<Type, TypeConverter> {
			{ typeof (CGPoint), new CGPointConverter () },
			{ typeof (CGRect), new CGRectConverter () },
			{ typeof (CGSize), new CGSizeConverter () },
			{ typeof (UIColor), new UIColorConverter () },
			{ typeof (bool), new YesNoBooleanConverter () },
			{ typeof (UIFont), new UIFontConverter () },
			{ typeof (System.Drawing.SizeF), new SizeFConverter () },
			{ typeof (System.Drawing.RectangleF), new RectangleConverter () },
			{ typeof (NSDate), new NSDateConverter () },
			{ typeof (NSLocale), new NSLocaleConverter () },
			{ typeof (UIEdgeInsets), new UIEdgeInsetsConverter () },
		};

		public static TypeConverter GetConverter (object obj)
		{
			// Uses the runtime type, so a null obj throws NullReferenceException.
			return GetConverter (obj.GetType ());
		}

		// Will cover converting the value types and the enums.
		public static TypeConverter GetConverter (Type type)
		{
			TypeConverter converter;
			if (!converters.TryGetValue (type, out converter)) {
				// Enum converters are created on each call; they are not cached.
				if (type.IsEnum)
					converter = new UIKitEnumConverter (type);
				else
					converter = TypeDescriptor.GetConverter (type);
			}
			return converter;
		}

		public static string ToString<TInput> (TInput obj)
		{
			return ToString (typeof(TInput), obj);
		}

		public static string ToString (Type type, object obj)
		{
			return GetConverter (type).ConvertToInvariantString (obj);
		}

		public static TOutput FromString<TOutput> (string val)
		{
			// The converter result is cast directly, so a converter that returns another type
			// throws InvalidCastException.
			return (TOutput)GetConverter (typeof(TOutput)).ConvertFromInvariantString (val);
		}

		public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return base.CanConvertTo (context, destinationType);
		}
	}

	public class UIColorConverter : BaseUIKitTypeConverter
	{
		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			return StringToColor (value as string);
		}

		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			return ColorToString (value as UIColor);
		}

		/// <summary>
		/// Used for a null color and for empty or unparseable color strings.
		/// </summary>
		static readonly UIColor DefaultColor = UIColor.Black;

		public static string ColorToString (UIColor color, bool forceAlpha = false)
		{
			if (color == null)
				return ColorToString (DefaultColor);
			if (color.CanGetRGBA ()) {
				nfloat r, g, b, a;
				color.GetRGBA (out r, out g, out b, out a);
				// Each channel is scaled to 0–255 and truncated, e.g. 0.5 becomes 127.
				var bytes = new uint[] { (byte)(255 * r), (byte)(255 * g), (byte)(255 * b), (byte)(255 * a) };
				// Packs the channels as AARRGGBB: red at alpha 0.5 gives 0x7FFF0000, which is
				// written as "#7fff0000".
				var argb = (bytes [3] << 24) +
				           (bytes [0] << 16) +
				           (bytes [1] << 8) +
				           (bytes [2]);
				if (bytes [3] < 255 || forceAlpha) {
					return "#" + argb.ToString ("x8");
				}
				return "#" + argb.ToString ("x6");
			}

			// When CanGetRGBA is false, the color is written by its system color name instead of
			// hex.
			return color.GetSystemColorName ();
		}

		public static UIColor StringToColor (string scolor)
		{
			if (string.IsNullOrEmpty (scolor))
				return DefaultColor;

			// Named system colors are tried before hex parsing.
			var color = scolor.GetSystemColor ();
			if (color != null)
				return color;

			if (scolor.StartsWith ("#"))
				scolor = scolor.Substring (1);
			uint argb;
			// Text that is not valid hex after the optional leading '#' yields DefaultColor
			// instead of an exception.
			if (!uint.TryParse (scolor, System.Globalization.NumberStyles.HexNumber, null, out argb))
				return DefaultColor;
			// Six digits carry no alpha, so full opacity is forced: "FF0000" becomes 0xFFFF0000.
			// Other lengths keep the top byte as alpha, so "80FF0000" gives red at 128/255
			// opacity.
			if (scolor.Length == 6) {
				argb = argb | 0xFF000000;
			}
			color = UIColor.FromRGBA (((argb >> 16) & 0xFF) / 255f,
				((argb >> 8) & 0xFF) / 255f,
				((argb >> 0) & 0xFF) / 255f,
				((argb >> 24) & 0xFF) / 255f);
			return color;
		}
	}

	public class YesNoBooleanConverter : BaseUIKitTypeConverter
	{
		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Only "YES", in any case, gives true; any other text gives false, and a null value
			// throws NullReferenceException.
			return value.ToString ().Equals ("YES", StringComparison.OrdinalIgnoreCase);
		}

		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			return ((bool)value ? "YES" : "NO");
		}
	}

	public class UIFontConverter : BaseUIKitTypeConverter
	{
		/// <summary>
		/// Reference fonts that ConvertTo compares by family and name to tag the three system
		/// fonts.
		/// </summary>
		UIFont systemFont = UIFont.SystemFontOfSize (UIFonts.SystemFontSize);
		UIFont boldSystemFont = UIFont.BoldSystemFontOfSize (UIFonts.SystemFontSize);
		UIFont italicSystemFont = UIFont.ItalicSystemFontOfSize (UIFonts.SystemFontSize);

		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			var sfont = value as string;
			if (sfont == null)
				return base.ConvertFrom (context, culture, value);

			sfont = sfont.Trim ();

			if (string.IsNullOrEmpty (sfont))
				return UIFont.SystemFontOfSize (UIFonts.SystemFontSize);
			var font = sfont;
			// For "Helvetica Bold 17pt", the last space splits off "17pt". FormatFontName turns
			// the name into "Helvetica-Bold", and the size text "17" is then parsed.
			var last = sfont.LastIndexOf (' ');
			// By default, the font description contains the size as well, and we always output the size as well
			// But we're defensive here, and also handle the case where the size is missing, just in case
			if (!font.EndsWith ("pt") || last == -1)
				return UIFont.FromName (FormatFontName (font), UIFonts.SystemFontSize);

			font = FormatFontName (sfont.Substring (0, last));

			var sizeText = sfont.Substring (last + 1);
			if (sizeText.EndsWith ("pt"))
				sizeText = sizeText.Substring (0, sizeText.Length - "pt".Length);

			nfloat size = sizeText.ToDesignerFloat ();
			// A size that comes out as zero falls back to the system font size.
			if (size == 0)
				size = UIFonts.SystemFontSize;
			return UIFont.FromName (font, size);
		}

		string FormatFontName (string name)
		{
			// Removes or hyphenates one trailing style word: "Helvetica Regular" gives
			// "Helvetica", and "Helvetica Italic" gives "Helvetica-Italic".
			if (name.EndsWith (" Regular"))
				return name.Substring (0, name.Length - " Regular".Length);
			if (name.EndsWith (" Italic"))
				return name.Substring (0, name.Length - " Italic".Length) + "-Italic";
			if (name.EndsWith (" Bold"))
				return name.Substring (0, name.Length - " Bold".Length) + "-Bold";
			return name;
		}

		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// A null or non-UIFont value is described as the system font.
			var font = value as UIFont ?? systemFont;
			string fontType = null;
			// fontType stays null for a font that matches none of the three system fonts.
			if (font.FamilyName == systemFont.FamilyName && font.Name == systemFont.Name)
				fontType = "system";
			else if (font.FamilyName == boldSystemFont.FamilyName && font.Name == boldSystemFont.Name)
				fontType = "boldSystem";
			else if (font.FamilyName == italicSystemFont.FamilyName && font.Name == italicSystemFont.Name)
				fontType = "italicSystem";
			
			var fontDescription = new System.Xml.Linq.XElement ("fontDescription",
				new System.Xml.Linq.XAttribute ("name", font.Name),
				new System.Xml.Linq.XAttribute ("pointSize", ((float)font.PointSize).ToDesignerString ()),
				new System.Xml.Linq.XAttribute ("family", font.FamilyName)
			);

			// Setting a null value on an XElement removes the attribute, so fonts that are not
			// system fonts get no type attribute.
			fontDescription.SetAttributeValue ("type", fontType);

			return fontDescription.ToString ();
		}
	}

	public class UIKitEnumConverter : BaseUIKitTypeConverter
	{
		Type enumType;

		public UIKitEnumConverter (Type enumType)
		{
			this.enumType = enumType;
		}

		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Parsing ignores case, and Enum.Parse also accepts numeric strings, so the integer
			// text that ConvertTo writes parses back.
			return Enum.Parse (enumType, value.ToString (), true);
		}

		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Writes the numeric value rather than the member name, e.g. a member with value 2
			// becomes "2".
			return Convert.ToInt32 (value).ToString ();
		}
	}
	
	public class RectangleConverter : BaseUIKitTypeConverter
	{
		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			// Throws InvalidCastException unless value is a RectangleF.
			System.Drawing.RectangleF rect = (System.Drawing.RectangleF)value;
			return string.Format ("{0}, {1}, {2}, {3}", 
			                      rect.X.ToDesignerString (),
			                      rect.Y.ToDesignerString (),
			                      rect.Width.ToDesignerString (),
			                      rect.Height.ToDesignerString ());
		}

		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// Expects exactly four parts separated by ", ", in the X, Y, Width, Height order that
			// ConvertTo writes. Any other count gives an empty rectangle.
			string[] strs = value.ToString ().Split (new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
			if (strs == null || strs.Length != 4)
				return default(System.Drawing.RectangleF);
			
			return new System.Drawing.RectangleF (
				       strs [0].ToDesignerFloat (),
				       strs [1].ToDesignerFloat (),
				       strs [2].ToDesignerFloat (),
				       strs [3].ToDesignerFloat ()
			       );
		}
	}

	public class UIEdgeInsetsConverter : BaseUIKitTypeConverter
	{
		public override object ConvertFrom (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string s = value.ToString ();
			try {
				// "MinX=1,MinY=2,MaxX=3,MaxY=4" splits into eight parts whose odd indexes hold the
				// numbers, read as Left, Top, Right, Bottom.
				string[] parts = s.Split (',', '=');
				return new UIEdgeInsets {
					Left = parts [1].ToDesignerFloat (),
					Top = parts [3].ToDesignerFloat (),
					Right = parts [5].ToDesignerFloat (),
					Bottom = parts [7].ToDesignerFloat (),
				};
			} catch {
				// Any failure, such as too few parts, yields zero insets instead of an exception.
				return default(UIEdgeInsets);
			}
		}

		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			var insets = (UIEdgeInsets)value;
			// In this text form, Left, Top, Right and Bottom are labelled MinX, MinY, MaxX and
			// MaxY.
			return string.Format ("MinX={0},MinY={1},MaxX={2},MaxY={3}",
			                      ((float)insets.Left).ToDesignerString (),
			                      ((float)insets.Top).ToDesignerString (),
			                      ((float)insets.Right).ToDesignerString (),
			                      ((float)insets.Bottom).ToDesignerString ());
		}
	}
}
