/*
 * Reads storyboard XML: typed attribute values with defaults, direct children found by their key
 * attribute, frames, sizes and insets, size-class variations, and numbers parsed and written with
 * the invariant culture. Expressions uses reflection to find the static overloads of the method
 * that a lambda calls which accept given argument types. It orders them by the summed inheritance
 * depth of their parameter types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace MonoTouch.Design
{
	// Reading storyboard XML: attributes, keyed child elements and the designer's number format.
	public static class XmlExtensions
	{
		public static string AttributeOrDefault (this XElement element, string name)
		{
			// Casting a null XAttribute to string gives null, so a missing attribute reads as null
			// instead of throwing.
			return (string)element.Attribute (name);
		}

		public static string AttributeOrDefault (this XElement element, string name, string defaultValue)
		{
			return (string)element.Attribute (name) ?? defaultValue;
		}

		// "YES"/"NO" for bool, invariant numbers for the rest.
		public static T AttributeOrDefault<T> (this XElement element, string name, T defaultValue)
		{
			var value = (string)element.Attribute (name);
			if (value == null)
				return defaultValue;
			// Only exactly "YES" is true; "yes", "true" and any other text are false.
			if (typeof (T) == typeof (bool))
				return (T)(object)(value == "YES");
			// Floats go through ToDesignerFloat so that ratios such as "16:9" parse; other types
			// use Convert.ChangeType, which throws on text it cannot convert.
			if (typeof (T) == typeof (float))
				return (T)(object)value.ToDesignerFloat ();
			return (T)Convert.ChangeType (value, typeof (T), CultureInfo.InvariantCulture);
		}

		// The value the size class's <variation> gives the attribute, else the element's own.
		public static string AttributeOrDefault (this XElement element, string name, SizeClass? sizeClass, string defaultValue)
		{
			// The variation's attribute wins. With no size class, no matching <variation>, or a
			// variation without that attribute, the element's own attribute or defaultValue is
			// used.
			var variation = sizeClass.HasValue ? element.GetVariation (sizeClass.Value) : null;
			return variation?.AttributeOrDefault (name) ?? element.AttributeOrDefault (name, defaultValue);
		}

		public static string SafeAttributeOrDefault (this XElement element, string name)
		{
			return element?.AttributeOrDefault (name);
		}

		public static XElement ElementByKey (this XElement element, string key)
		{
			// Only direct children are searched and the first match is returned; a null key
			// matches the first child that has no key attribute.
			return element.Elements ().FirstOrDefault (e => (string)e.Attribute ("key") == key);
		}

		public static XElement SafeElementByKey (this XElement element, string key)
		{
			return element?.ElementByKey (key);
		}

		public static string GetId (this XElement element)
		{
			return (string)element.Attribute ("id");
		}

		public static void RemoveByKey (this XElement element, string key)
		{
			// Removes only the first child with that key; with none, nothing changes.
			element.ElementByKey (key)?.Remove ();
		}

		public static RectangleF? GetRect (this XElement element, string key)
		{
			var e = element.ElementByKey (key);
			if (e == null)
				return null;
			// Missing coordinates read as 0, so a frame with only width="10" gives (0, 0, 10, 0).
			return new RectangleF (e.AttributeOrDefault ("x", 0f), e.AttributeOrDefault ("y", 0f), e.AttributeOrDefault ("width", 0f), e.AttributeOrDefault ("height", 0f));
		}

		public static SizeF? GetSize (this XElement element, string key)
		{
			var e = element.ElementByKey (key);
			if (e == null)
				return null;
			return new SizeF (e.AttributeOrDefault ("width", 0f), e.AttributeOrDefault ("height", 0f));
		}

		// An <inset> as (minX, minY, maxX, maxY) in the X, Y, Width, Height of a rectangle.
		public static RectangleF? GetInset (this XElement element, string key)
		{
			var e = element.ElementByKey (key);
			if (e == null)
				return null;
			// For example minX="1" minY="2" maxX="3" maxY="4" gives X=1, Y=2, Width=3, Height=4,
			// so Width and Height hold the max values, not sizes.
			return new RectangleF (e.AttributeOrDefault ("minX", 0f), e.AttributeOrDefault ("minY", 0f), e.AttributeOrDefault ("maxX", 0f), e.AttributeOrDefault ("maxY", 0f));
		}

		public static RectangleF? GetFrameOrFrameInset (this XElement element)
		{
			// A frame wins when the element has both a frame and a frameInset.
			return element.GetRect ("frame") ?? element.GetRect ("frameInset");
		}

		public static XElement FirstWithAttributeValue (this IEnumerable<XElement> source, string attributeName, string value)
		{
			return source.FirstOrDefault (e => (string)e.Attribute (attributeName) == value);
		}

		public static string GetValue (this XObject xobject)
		{
			var attribute = xobject as XAttribute;
			// Anything that is not an XAttribute is cast to XElement, so any other XObject, such
			// as a comment, throws InvalidCastException.
			return attribute != null ? attribute.Value : ((XElement)xobject).Value;
		}

		// Xcode names a size class "heightClass=compact-widthClass=regular"; Any/Any is "default".
		public static XElement GetVariation (this XElement element, SizeClass sizeClass)
		{
			// The size class's number splits into a height part, value % 3, and a width part,
			// value / 3, each 0 for any, 1 for compact or 2 for regular. For example 5 gives
			// "heightClass=regular-widthClass=compact" and 0 gives "default". Values from 9 up
			// index past the array and throw.
			string[] names = { null, "compact", "regular" };
			var parts = new List<string> ();
			if (names [(int)sizeClass % 3] != null)
				parts.Add ("heightClass=" + names [(int)sizeClass % 3]);
			if (names [(int)sizeClass / 3] != null)
				parts.Add ("widthClass=" + names [(int)sizeClass / 3]);
			var key = parts.Count == 0 ? "default" : string.Join ("-", parts);
			return element.Elements ("variation").FirstWithAttributeValue ("key", key);
		}

		// Xcode writes aspect ratios as "16:9".
		public static float ToDesignerFloat (this string value)
		{
			// Null reads as 0. A colon after the first character gives a quotient of the two
			// sides, each parsed again, so "16:9" gives about 1.778 and "16:9:3" gives 16 / 3.
			if (value == null)
				return 0;
			var ratio = value.IndexOf (':');
			if (ratio > 0)
				return value.Substring (0, ratio).ToDesignerFloat () / value.Substring (ratio + 1).ToDesignerFloat ();
			// The invariant culture means "1.5" parses the same in any locale; a decimal comma or
			// other text throws FormatException.
			return float.Parse (value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static bool ToDesignerFloatIfPossible (this string value, out float result)
		{
			return float.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		public static bool ToDesignerDoubleIfPossible (this string value, out double result)
		{
			return double.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		public static T ToDesignerEnum<T> (this string value)
		{
			// Names match in any case; an unknown name throws ArgumentException.
			return (T)Enum.Parse (typeof (T), value, true);
		}

		public static string ToDesignerString (this float value)
		{
			return value.ToString (CultureInfo.InvariantCulture);
		}

		public static string ToPascalCase (this string value)
		{
			// Only the first character changes; null and empty strings come back as given.
			return string.IsNullOrEmpty (value) ? value : char.ToUpperInvariant (value [0]) + value.Substring (1);
		}

		// "MyButton" -> "My Button"
		public static string ToHumanString (this string value)
		{
			var sb = new StringBuilder ();
			for (int i = 0; i < value.Length; i++) {
				// A space goes before a capital that follows a non-capital, so runs of capitals
				// stay together: "myURLField" gives "my URLField".
				if (i > 0 && char.IsUpper (value [i]) && !char.IsUpper (value [i - 1]))
					sb.Append (' ');
				sb.Append (value [i]);
			}
			return sb.ToString ();
		}
	}

	public enum InvokeMode
	{
		AllMatching,
	}

	public static class Expressions
	{
		// Every static overload of the method the template calls that takes the given argument types,
		// the most general first.
		public static List<MethodInfo> GetMethods (Type[] argumentTypes, Expression<Action> callTemplate, InvokeMode mode)
		{
			// The template's body must be a method call, such as () => Foo.Bar (null), or this
			// cast throws. Only the called method's name and declaring type are used, and the
			// template is never run.
			var call = (MethodCallExpression)callTemplate.Body;
			return call.Method.DeclaringType.GetMethods (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Where (m => m.Name == call.Method.Name && Accepts (m, argumentTypes))
				.OrderBy (m => m.GetParameters ().Sum (p => Depth (p.ParameterType)))
				.ToList ();
		}

		static bool Accepts (MethodInfo method, Type[] argumentTypes)
		{
			var parameters = method.GetParameters ();
			// The parameter count must equal the number of arguments, so optional and params
			// parameters are not filled in, and each argument type must be assignable to its
			// parameter.
			return parameters.Length == argumentTypes.Length && parameters.Select ((p, i) => p.ParameterType.IsAssignableFrom (argumentTypes [i])).All (b => b);
		}

		internal static int Depth (Type type)
		{
			int depth = 0;
			// Counts the type and each of its base types: object gives 1 and string gives 2. An
			// interface has no base type, so it also gives 1.
			for (; type != null; type = type.BaseType)
				depth++;
			return depth;
		}
	}
}
