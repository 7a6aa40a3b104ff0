// Stand-in for the iOS platform: the object registry (handle -> NSObject), the mapping of the Apple
// libraries the program P/Invokes to the stand-in's native library, dlopen, and the main thread's queue.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Foundation;

namespace ObjCRuntime
{
	public static class Runtime
	{
		static long lastHandle = 0x10000;
		// Every live object, until it is disposed; and handles from "alloc" whose object is not made yet.
		static readonly Dictionary<IntPtr, NSObject> objects = new Dictionary<IntPtr, NSObject> ();
		static readonly Dictionary<IntPtr, Type> allocated = new Dictionary<IntPtr, Type> ();

		[DllImport (MethodTable.Library)]
		static extern void standin_init (IntPtr hierarchy);

		[ModuleInitializer]
		internal static unsafe void Initialize ()
		{
			var library = Path.Combine (Path.GetDirectoryName (typeof (Runtime).Assembly.Location), "libiosstandin.so");
			var apple = new [] { "/usr/lib/libobjc.dylib", "libSystem.dylib", "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
				"/System/Library/Frameworks/UIKit.framework/UIKit", "/System/Library/PrivateFrameworks/SockPuppetGizmo.framework/SockPuppetGizmo" };
			AssemblyLoadContext.Default.ResolvingUnmanagedDll += (asm, name) =>
				Array.IndexOf (apple, name) >= 0 ? NativeLibrary.Load (library) : IntPtr.Zero;
			standin_init ((IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &GenerateViewHierarchy);
		}

		[UnmanagedCallersOnly]
		static IntPtr GenerateViewHierarchy (IntPtr plist, IntPtr name, IntPtr root)
		{
			return UIKit.ViewHierarchy.FromPlist (GetNSObject<NSDictionary> (plist), GetNSObject (root)).Handle;
		}

		internal static IntPtr NewHandle ()
		{
			return (IntPtr) Interlocked.Add (ref lastHandle, 16);
		}

		internal static void Register (NSObject obj)
		{
			lock (objects) {
				objects [obj.Handle] = obj;
				allocated.Remove (obj.Handle);
			}
		}

		internal static void Unregister (NSObject obj)
		{
			lock (objects)
				objects.Remove (obj.Handle);
		}

		// "alloc": a handle whose object is made by its (IntPtr) constructor, or by GetNSObject.
		internal static IntPtr Alloc (Type type)
		{
			var handle = NewHandle ();
			lock (objects)
				allocated [handle] = type;
			return handle;
		}

		internal static Type GetAllocatedType (IntPtr handle)
		{
			lock (objects) {
				allocated.TryGetValue (handle, out var type);
				return type;
			}
		}

		public static NSObject GetNSObject (IntPtr handle)
		{
			Type type;
			lock (objects) {
				if (objects.TryGetValue (handle, out var obj))
					return obj;
				if (!allocated.TryGetValue (handle, out type))
					return null;
			}
			return (NSObject) Activator.CreateInstance (type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object [] { handle }, null);
		}

		public static T GetNSObject<T> (IntPtr handle) where T : NSObject
		{
			return (T) GetNSObject (handle);
		}
	}

	public static class Dlfcn
	{
		public static IntPtr dlopen (string path, int mode)
		{
			NativeLibrary.TryLoad (path, out var handle);
			return handle;
		}

		public static IntPtr dlsym (IntPtr handle, string symbol)
		{
			NativeLibrary.TryGetExport (handle, symbol, out var address);
			return address;
		}

		public static NSString GetStringConstant (IntPtr handle, string symbol)
		{
			var address = dlsym (handle, symbol);
			return address == IntPtr.Zero ? null : Runtime.GetNSObject<NSString> (Marshal.ReadIntPtr (address));
		}
	}

	// The main thread's queue: UIApplication.Main makes its thread the main thread and calls Run;
	// until then (and on the main thread itself) InvokeOnMainThread runs the action at once.
	internal static class MainThread
	{
		static Thread thread;
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();

		public static void Run ()
		{
			thread = Thread.CurrentThread;
			foreach (var action in queue.GetConsumingEnumerable ())
				action ();
		}

		// Queues the action without waiting (it runs once Run has started).
		public static void Post (Action action) => queue.Add (action);

		public static void Invoke (Action action)
		{
			if (thread == null || thread == Thread.CurrentThread) {
				action ();
				return;
			}
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						action ();
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
		}
	}
}
