// Stand-in for the iOS platform: the objc_msgSend wrappers the program calls. A message goes to the
// stand-in member carrying [Export (selector)]: a static one when the receiver is a class, an instance
// one (or a constructor, for init… on an alloc'ed handle) otherwise. Exported properties answer
// their selector and "set" + Name + ":". alloc, init, class, release and the respondsToSelector
// family are answered here. Handles become the NSObject (or string) a parameter takes, ints the
// enum; results become handles (NSObject arrays an NSArray).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace ObjCRuntime
{
	public static class MessagingCompat
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		static readonly Dictionary<(Type, string, bool), MemberInfo> members = new Dictionary<(Type, string, bool), MemberInfo> ();

		// The member exported as the selector on the type (static or instance, or a constructor).
		static MemberInfo Find (Type type, string selector, bool isStatic)
		{
			lock (members) {
				if (members.TryGetValue ((type, selector, isStatic), out var found))
					return found;
				var flags = All | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
				for (var t = type; t != null && found == null; t = t.BaseType) {
					found = t.GetMethods (flags | BindingFlags.DeclaredOnly).Cast<MemberInfo> ()
						.Concat (t.GetProperties (flags | BindingFlags.DeclaredOnly))
						.Concat (isStatic ? t.GetConstructors (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : new ConstructorInfo [0])
						.FirstOrDefault (m => Exports (m, selector));
				}
				return members [(type, selector, isStatic)] = found;
			}
		}

		static bool Exports (MemberInfo member, string selector)
		{
			var name = member.GetCustomAttribute<ExportAttribute> (false)?.Selector;
			return name == selector || (member is PropertyInfo p && p.CanWrite && name != null
				&& selector == "set" + char.ToUpperInvariant (name [0]) + name.Substring (1) + ":");
		}

		static object Send (IntPtr receiver, IntPtr sel, params object [] args)
		{
			var selector = Selector.GetName (sel);
			var klass = Class.GetInfo (receiver);
			var allocated = klass == null ? Runtime.GetAllocatedType (receiver) : null;
			var obj = klass == null && allocated == null ? Runtime.GetNSObject (receiver) : null;
			var type = klass?.Type ?? allocated ?? obj?.GetType ();
			if (type == null)
				return null;
			switch (selector) {
			case "alloc" when klass != null:
				return Runtime.Alloc (type);
			case "init" when allocated != null:
			// Here release returns the receiver and changes nothing, while on iOS it lowers the
			// retain count and may free the object.
			case "release":
				return receiver;
			case "class":
				return klass?.Handle ?? Class.GetInfo (type).Handle;
			case "respondsToSelector:":
				// Only members carrying [Export] count, so inherited NSObject selectors such as
				// init or class answer false here, while iOS answers true.
				return Find (type, Selector.GetName ((IntPtr) args [0]), klass != null) is not (null or ConstructorInfo);
			case "instancesRespondToSelector:":
				return Find (type, Selector.GetName ((IntPtr) args [0]), false) != null;
			}
			var member = Find (type, selector, klass != null || allocated != null);
			if (member == null)
				throw new InvalidOperationException ("unrecognized selector sent to " + (klass != null ? "class " : "instance ") + type.Name + ": " + selector);
			MethodBase method = member is PropertyInfo p ? (selector.EndsWith (":") ? p.SetMethod : p.GetMethod) : (MethodBase) member;
			var parameters = method.GetParameters ();
			var values = new object [parameters.Length];
			for (int i = 0; i < values.Length; i++)
				values [i] = Convert (args [i], parameters [i].ParameterType);
			return method is ConstructorInfo ctor ? ctor.Invoke (values) : method.Invoke (obj, values);
		}

		static object Convert (object arg, Type type)
		{
			if (arg is IntPtr handle && typeof (NSObject).IsAssignableFrom (type))
				return Runtime.GetNSObject (handle);
			if (arg is IntPtr s && type == typeof (string))
				return Runtime.GetNSObject (s)?.ToString ();
			if (type.IsEnum)
				return Enum.ToObject (type, arg is nint n ? (long) n : arg);
			return arg;
		}

		static IntPtr ToHandle (object result)
		{
			switch (result) {
			case null:
				return IntPtr.Zero;
			case IntPtr handle:
				return handle;
			case INativeObject obj:
				return obj.Handle;
			case NSObject [] items:
				return NSArray.FromNSObjects (items).Handle;
			case string s:
				return new NSString (s).Handle;
			default:
				return NSObject.FromObject (result).Handle;
			}
		}

		public static IntPtr IntPtr_objc_msgSend (IntPtr receiver, IntPtr selector) => ToHandle (Send (receiver, selector));

		public static IntPtr IntPtr_objc_msgSend_nint (IntPtr receiver, IntPtr selector, nint arg1) => ToHandle (Send (receiver, selector, arg1));

		public static IntPtr IntPtr_objc_msgSend_int (IntPtr receiver, IntPtr selector, int arg1) => ToHandle (Send (receiver, selector, arg1));

		public static IntPtr IntPtr_objc_msgSend_bool_bool (IntPtr receiver, IntPtr selector, bool arg1, bool arg2) => ToHandle (Send (receiver, selector, arg1, arg2));

		public static IntPtr IntPtr_objc_msgSend_CGRect_IntPtr (IntPtr receiver, IntPtr selector, CGRect arg1, IntPtr arg2) => ToHandle (Send (receiver, selector, arg1, arg2));

		/// <summary>
		/// A receiver that Send cannot resolve, including zero, yields null, and the cast then
		/// throws, while messaging nil on iOS returns NO.
		/// </summary>
		public static bool bool_objc_msgSend (IntPtr receiver, IntPtr selector) => (bool) Send (receiver, selector);

		public static bool bool_objc_msgSend_IntPtr (IntPtr receiver, IntPtr selector, IntPtr arg1) => (bool) Send (receiver, selector, arg1);

		public static int int_objc_msgSend (IntPtr receiver, IntPtr selector) => System.Convert.ToInt32 (Send (receiver, selector));

		public static void void_objc_msgSend (IntPtr receiver, IntPtr selector) => Send (receiver, selector);

		public static void void_objc_msgSend_bool (IntPtr receiver, IntPtr selector, bool arg1) => Send (receiver, selector, arg1);

		public static void void_objc_msgSend_int_bool (IntPtr receiver, IntPtr selector, int arg1, bool arg2) => Send (receiver, selector, arg1, arg2);

		public static void CGRect_objc_msgSend_stret_IntPtr (out CGRect retval, IntPtr receiver, IntPtr selector, IntPtr arg1) => retval = (CGRect) Send (receiver, selector, arg1);
	}
}
