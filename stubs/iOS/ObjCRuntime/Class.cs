// Stand-in for the iOS platform: Objective-C classes and selectors, interned to handles. A class
// mirrors a .NET type ([Register] name, else the type's name); its superclass is the base type's class.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
	public interface INativeObject
	{
		IntPtr Handle { get; }
	}

	public class Class : INativeObject
	{
		internal sealed class Info
		{
			public string Name;
			public Type Type;
			public IntPtr Handle, Super;
		}

		static readonly Dictionary<Type, Info> byType = new Dictionary<Type, Info> ();
		static readonly Dictionary<string, Info> byName = new Dictionary<string, Info> ();
		static readonly Dictionary<IntPtr, Info> byHandle = new Dictionary<IntPtr, Info> ();

		[DllImport (MethodTable.Library)]
		static extern void standin_add_class (IntPtr cls, IntPtr super);

		readonly Info info;

		public Class (string name)
		{
			info = Find (name);
		}

		public Class (Type type)
		{
			info = GetInfo (type);
		}

		public Class (IntPtr handle)
		{
			info = GetInfo (handle);
		}

		public IntPtr Handle => info?.Handle ?? IntPtr.Zero;

		public string Name => info?.Name;

		public IntPtr SuperClass => info?.Super ?? IntPtr.Zero;

		internal Type Type => info?.Type;

		internal static Info GetInfo (IntPtr handle)
		{
			lock (byType) {
				byHandle.TryGetValue (handle, out var info);
				return info;
			}
		}

		// Creates the class (and its superclasses) on first use; runs a stand-in type's static
		// constructor, which registers its methods in the MethodTable.
		internal static Info GetInfo (Type type)
		{
			lock (byType) {
				if (byType.TryGetValue (type, out var info))
					return info;
				var super = type.BaseType != null && typeof (NSObject).IsAssignableFrom (type.BaseType) ? GetInfo (type.BaseType) : null;
				var register = type.GetCustomAttribute<RegisterAttribute> (false);
				info = new Info { Name = register?.Name ?? type.Name, Type = type, Handle = Runtime.NewHandle (), Super = super?.Handle ?? IntPtr.Zero };
				byType [type] = info;
				byName.TryAdd (info.Name, info);
				byHandle [info.Handle] = info;
				standin_add_class (info.Handle, info.Super);
				if (type.Assembly == typeof (Class).Assembly)
					RuntimeHelpers.RunClassConstructor (type.TypeHandle);
				return info;
			}
		}

		// A class by name: one already made, else a stand-in type, else a [Register]ed type of the program.
		static Info Find (string name)
		{
			lock (byType) {
				if (byName.TryGetValue (name, out var info))
					return info;
			}
			foreach (var asm in new [] { typeof (Class).Assembly, Assembly.GetEntryAssembly () }) {
				foreach (var type in asm?.GetTypes () ?? Type.EmptyTypes) {
					if (!typeof (NSObject).IsAssignableFrom (type))
						continue;
					var register = type.GetCustomAttribute<RegisterAttribute> (false);
					if ((register?.Name ?? type.Name) == name)
						return GetInfo (type);
				}
			}
			return null;
		}
	}

	public class Selector
	{
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr> ();
		static readonly Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string> ();

		public Selector (string name)
		{
			Name = name;
			Handle = GetHandle (name);
		}

		public IntPtr Handle { get; }

		public string Name { get; }

		public static IntPtr GetHandle (string name)
		{
			lock (handles) {
				if (!handles.TryGetValue (name, out var handle)) {
					handles [name] = handle = Runtime.NewHandle ();
					names [handle] = name;
				}
				return handle;
			}
		}

		internal static string GetName (IntPtr handle)
		{
			lock (handles) {
				names.TryGetValue (handle, out var name);
				return name;
			}
		}
	}
}
