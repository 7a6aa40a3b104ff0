// Stand-in for the Xamarin.Forms Xaml assembly (not the real one): builds elements from XAML.
// An element name is a Core type (or NS.Name for xmlns "clr-namespace:NS;assembly=A"), an attribute
// sets the property of that name, child elements go to the content property or to <Type.Property>.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
	public class XamlParseException : Exception
	{
		public XamlParseException (string message) : base (message)
		{
		}
	}

	public static class Extensions
	{
		// Called from the constructor of an x:Class type: fills the instance from the XAML that
		// Internals.XamlLoader.XamlFileProvider gives for callingType.
		public static TXaml LoadFromXaml<TXaml> (this TXaml view, Type callingType)
		{
			var xaml = Internals.XamlLoader.XamlFileProvider?.Invoke (callingType);
			if (xaml == null)
				throw new XamlParseException ("No XAML for " + callingType.FullName);
			XamlLoader.Fill (view, XDocument.Parse (xaml).Root, true);
			return view;
		}
	}

	static class XamlLoader
	{
		// doNotThrow: skip attributes and property elements the type does not have.
		static object Create (string xaml, bool doNotThrow)
		{
			return Build (XDocument.Parse (xaml).Root, doNotThrow);
		}

		static object Build (XElement element, bool doNotThrow)
		{
			var instance = Activator.CreateInstance (GetType (element.Name));
			Fill (instance, element, doNotThrow);
			return instance;
		}

		internal static void Fill (object instance, XElement element, bool doNotThrow)
		{
			var type = instance.GetType ();
			foreach (var a in element.Attributes ().Where (a => a.Name.Namespace == XNamespace.None)) {
				var p = GetProperty (type, a.Name.LocalName, doNotThrow);
				p?.SetValue (instance, TypeDescriptor.GetConverter (p.PropertyType).ConvertFromInvariantString (a.Value));
			}
			foreach (var child in element.Elements ()) {
				var dot = child.Name.LocalName.IndexOf ('.');
				if (dot < 0) {
					var content = type.GetCustomAttribute<ContentPropertyAttribute> ();
					if (content == null)
						throw new XamlParseException (type.FullName + " has no content property");
					Add (instance, type.GetProperty (content.Name), Build (child, doNotThrow));
					continue;
				}
				var p = GetProperty (type, child.Name.LocalName.Substring (dot + 1), doNotThrow);
				if (p != null)
					foreach (var value in child.Elements ())
						Add (instance, p, Build (value, doNotThrow));
			}
		}

		static PropertyInfo GetProperty (Type type, string name, bool doNotThrow)
		{
			var p = type.GetProperty (name);
			if (p == null && !doNotThrow)
				throw new XamlParseException (type.FullName + " has no property " + name);
			return p;
		}

		// A read-only property is a collection to add to.
		static void Add (object instance, PropertyInfo p, object value)
		{
			if (p.CanWrite)
				p.SetValue (instance, value);
			else
				((IList) p.GetValue (instance)).Add (value);
		}

		static Type GetType (XName name)
		{
			var ns = name.NamespaceName;
			Type type;
			if (ns.StartsWith ("clr-namespace:")) {
				var parts = ns.Substring ("clr-namespace:".Length).Split (';');
				var asmName = parts.Length > 1 ? parts [1].Substring (parts [1].IndexOf ('=') + 1) : null;
				type = AppDomain.CurrentDomain.GetAssemblies ()
					.Where (a => asmName == null || a.GetName ().Name == asmName)
					.Select (a => a.GetType (parts [0] + "." + name.LocalName))
					.FirstOrDefault (t => t != null);
			} else
				type = typeof (Element).Assembly.GetType ("Xamarin.Forms." + name.LocalName);
			if (type == null)
				throw new XamlParseException ("Unknown element " + name);
			return type;
		}
	}
}

namespace Xamarin.Forms.Xaml.Internals
{
	public static class XamlLoader
	{
		// Gives the XAML of an x:Class type; set by the host that renders the XAML.
		public static Func<Type, string> XamlFileProvider { get; set; }
	}
}
