/*
 * Builds a view hierarchy dictionary from an interface plist. It calls a native function in a
 * private system framework and wraps the returned pointer as an NSDictionary.
 */
using System;
using System.Runtime.InteropServices;
using Foundation;

namespace MonoTouch.Design
{
	public class SPViewHierarchy
	{
		public static readonly NSString RootKey = new NSString ("root");
		public static readonly NSString RootViewKey = new NSString ("ROOT_VIEW");
		public static readonly NSString RootControllerKey = new NSString ("ROOT_CONTROLLER");
		public static readonly NSString StatusBarKey = new NSString ("STATUS_BAR");

		[DllImport ("/System/Library/PrivateFrameworks/SockPuppetGizmo.framework/SockPuppetGizmo",
			EntryPoint = "SPGenerateViewHierarchyFromPlist")]
		static extern IntPtr SPGenerateViewHierarchyFromPlist_Xcode7 (IntPtr plist, IntPtr plistFileName,
			IntPtr unknown1 = default(IntPtr), IntPtr rootViewControllerId = default(IntPtr), IntPtr unknown2 = default(IntPtr),
			long deviceVariant = 0);

		/// <summary>
		/// The plist must have a "root" entry, and its handle is passed as the root view controller
		/// id. Without that entry, an ArgumentException is thrown before any native call.
		/// </summary>
		public static NSDictionary FromPlist (NSDictionary plist, WKControllerType controllerType)
		{
			NSObject root;
			if (!plist.TryGetValue (RootKey, out root))
				throw new ArgumentException ("plist expected to contain 'root' key");
			
			var suffix = "";
			// The file name comes from the controller type: None gives "Interface.plist", and a
			// member named Foo gives "Interface-foo.plist".
			if (controllerType != WKControllerType.None)
				suffix = "-" + controllerType.ToString ().ToLowerInvariant ();

			IntPtr ptr;
			var plistFileName = new NSString (string.Format ("Interface{0}.plist", suffix));
		
			// Only the plist, the derived file name and the root object's handle are supplied; the
			// other native arguments are passed as zero.
			ptr = SPGenerateViewHierarchyFromPlist_Xcode7 (plist.Handle, plistFileName.Handle, IntPtr.Zero, root.Handle,
				IntPtr.Zero, 0);

			return ObjCRuntime.Runtime.GetNSObject<NSDictionary> (ptr);
		}
	}
}
