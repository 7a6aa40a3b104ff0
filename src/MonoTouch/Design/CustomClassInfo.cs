/*
 * What the IDE learns about a user class posted in an assembly: its Objective-C name, CLR type,
 * editable properties, toolbox category, catalog item and any static constructor failure. The
 * CLR type and the exception travel as a type name and a ProxiedException, because the IDE may
 * know neither the type nor the exception's class.
 */
using System;
using Xamarin.Designer;
using MonoTouch.Design.Server;

namespace MonoTouch.Design
{
	[Serializable]
	public class CustomClassInfo
	{
		[NonSerialized]
		Type type;
		string typeName;
		[NonSerialized]
		Exception staticCtorException;
		ProxiedException staticCtorError;

		// On the IDE's side the type is looked up by name, and is null where its assembly is unknown.
		public Type Type {
			get { return type ?? (typeName == null ? null : Type.GetType (typeName)); }
			set {
				type = value;
				typeName = value == null ? null : value.AssemblyQualifiedName;
			}
		}

		public string ObjCTypeName { get; set; }

		public CustomPropertyInfo[] CustomProperties { get; set; }

		public CatalogItem CatalogItem { get; set; }

		public string ToolboxCategory { get; set; }

		public Exception StaticCtorException {
			get { return staticCtorException ?? staticCtorError; }
			set {
				staticCtorException = value;
				staticCtorError = value == null ? null : new ProxiedException (value);
			}
		}
	}

	// An exported property the IDE offers to edit. Format is the editor kind ("boolean", "number",
	// "string", "size", "color" or "image"); Values lists an enum's names.
	[Serializable]
	public class CustomPropertyInfo
	{
		public string Name { get; set; }

		public string DisplayName { get; set; }

		public PropertyNameValue[] Values { get; set; }

		public string Format { get; set; }

		public string FormatHint { get; set; }
	}

	[Serializable]
	public class PropertyNameValue
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}
}
