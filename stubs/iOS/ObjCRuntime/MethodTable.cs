// Stand-in for the iOS platform: the Objective-C method table of the stand-in's own methods that the
// program swizzles. The table lives in the native library (native/standin.c), so the program's
// class_get*Method / method_setImplementation replace what the stand-in calls.
//
// Usage in stand-in code (the unmanaged signature is the method's C shape: id, SEL, arguments):
//   static readonly IntPtr loadViewSel = MethodTable.Register (typeof (UIViewController), "loadView", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, void>) &LoadViewImp);
//   [UnmanagedCallersOnly] static void LoadViewImp (IntPtr id, IntPtr sel) => ((UIViewController) Runtime.GetNSObject (id)).DefaultLoadView ();
//   ((delegate* unmanaged<IntPtr, IntPtr, void>) MethodTable.Lookup (this, loadViewSel)) (Handle, loadViewSel);   // runs the current implementation
// Register from a static field initializer of the declaring type: creating its Class (new Class ("UIView")) runs it.
// A default implementation should call the virtual C# member and wrap its work in MethodTable.Catch; the
// caller calls MethodTable.Rethrow () after the IMP returns, so exceptions reach the caller as they would on iOS
// (an exception must not cross the native call).
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
	internal static class MethodTable
	{
		internal const string Library = "libiosstandin";

		[DllImport (Library)]
		static extern void standin_add_method (IntPtr cls, IntPtr sel, IntPtr imp, int meta);

		[DllImport (Library)]
		static extern IntPtr class_getInstanceMethod (IntPtr cls, IntPtr sel);

		[DllImport (Library)]
		static extern IntPtr class_getClassMethod (IntPtr cls, IntPtr sel);

		[DllImport (Library)]
		static extern IntPtr method_getImplementation (IntPtr method);

		// Registers the stand-in's implementation of an instance (or class) method; returns the selector handle.
		public static IntPtr Register (Type type, string selector, IntPtr imp, bool classMethod = false)
		{
			var sel = Selector.GetHandle (selector);
			standin_add_method (Class.GetInfo (type).Handle, sel, imp, classMethod ? 1 : 0);
			return sel;
		}

		// The current implementation of an instance method for the object's class (superclasses searched).
		public static IntPtr Lookup (NSObject obj, IntPtr sel)
		{
			return method_getImplementation (class_getInstanceMethod (Class.GetInfo (obj.GetType ()).Handle, sel));
		}

		[ThreadStatic]
		static ExceptionDispatchInfo pending;

		public static T Catch<T> (Func<T> work)
		{
			try {
				return work ();
			} catch (Exception e) {
				pending = ExceptionDispatchInfo.Capture (e);
				return default (T);
			}
		}

		public static void Catch (Action work)
		{
			Catch (() => { work (); return 0; });
		}

		public static void Rethrow ()
		{
			var e = pending;
			pending = null;
			e?.Throw ();
		}

		// The current implementation of a class method.
		public static IntPtr Lookup (Type type, IntPtr sel)
		{
			return method_getImplementation (class_getClassMethod (Class.GetInfo (type).Handle, sel));
		}
	}
}
