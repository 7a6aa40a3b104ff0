/*
 * Extension helpers that call Objective-C selectors and C functions directly through the runtime,
 * alongside small geometry, color, view-tree and collection utilities. Most native calls pair a
 * cached selector from the nested Selectors class with a MessagingCompat send helper, then wrap
 * the returned handle with Runtime.GetNSObject. Two pieces of static state are shared. The
 * ApplicationUsesLegacyUI flag also decides how layout guides are built. The set of swizzled class
 * handles works with an associated-object key to give single views a fixed intrinsic content size.
 * The swizzle helpers install a managed delegate as a method's implementation and hand it the
 * previous implementation, so it can forward to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using UIKit;
using System.IO;
using TouchUnit.Bindings;
using MonoTouch.Design;

namespace MonoTouch.Design
{
	public static class NativeExtensions
	{
		/// <summary>
		/// Path of the Objective-C runtime library that every DllImport in the associated-object
		/// and method-implementation sections binds against.
		/// </summary>
		const string LIB_OBJC = "/usr/lib/libobjc.dylib";
		/// <summary>
		/// Loaded with dlopen by the ApplicationUsesLegacyUI setter to look up a function by name.
		/// </summary>
		public const string GraphicsServicesFramework = "/System/Library/PrivateFrameworks/GraphicsServices.framework/GraphicsServices";
		public const string PepperUIFramework = "/System/Library/PrivateFrameworks/PepperUICore.framework/PepperUICore";
		public const string SockPuppetGizmoFramework = "/System/Library/PrivateFrameworks/SockPuppetGizmo.framework/SockPuppetGizmo";

		/// <summary>
		/// Used only as the receiver for InvokeOnMainThread in SafeInvokeOnMainThread.
		/// </summary>
		static readonly NSObject invoker = new NSObject();
		/// <summary>
		/// Class objects are resolved once and reused as message receivers by GetSystemColor,
		/// UITableViewCellWithFrameReuseIdentifier and GetAllWindows.
		/// </summary>
		static readonly Class uiColor = new Class("UIColor");
		static readonly Class uiTableViewCell = new Class("UITableViewCell");

		static readonly Class uiWindow = new Class("UIWindow");

		/// <summary>
		/// Each selector is registered once and its Handle is reused on every send. A selector with
		/// colons takes one argument per colon; for example, initWithFrame:reuseIdentifier: takes
		/// two.
		/// </summary>
		public static class Selectors
		{
			public static readonly Selector alloc = new Selector("alloc");

			public static readonly Selector init = new Selector("init");
			public static readonly Selector @class = new Selector("class");
			public static readonly Selector release = new Selector("release");
			public static readonly Selector style = new Selector("style");
			public static readonly Selector view = new Selector("view");

			public static readonly Selector _frameOfBarButtonItem = new Selector("_frameOfBarButtonItem:");
			public static readonly Selector _titleView = new Selector("_titleView");

			public static readonly Selector initWithFrameReuseIdentifier = new Selector("initWithFrame:reuseIdentifier:");
			public static readonly Selector hidesAccessoryWhenEditing = new Selector("hidesAccessoryWhenEditing");
			public static readonly Selector setHidesAccessoryWhenEditing = new Selector("setHidesAccessoryWhenEditing:");

			public static readonly Selector _systemColorName = new Selector("_systemColorName");
			public static readonly Selector statusBarWindow = new Selector("statusBarWindow");

			public static readonly Selector setOrientationAnimated = new Selector("setOrientation:animated:");

			public static readonly Selector respondsToSelector = new Selector("respondsToSelector:");
			public static readonly Selector instancesRespondToSelector = new Selector("instancesRespondToSelector:");
			public static readonly Selector infoViewForSegment = new Selector("infoViewForSegment:");

			public static readonly Selector buttonWithType = new Selector("buttonWithType:");
			public static readonly Selector intrinsicContentSize = new Selector("intrinsicContentSize");
			public static readonly Selector _layoutVariablesWithAmbiguousValue = new Selector("_layoutVariablesWithAmbiguousValue");
			public static readonly Selector nsli_minXVariable = new Selector("nsli_minXVariable");
			public static readonly Selector nsli_minYVariable = new Selector("nsli_minYVariable");
			public static readonly Selector nsli_boundsWidthVariable = new Selector("nsli_boundsWidthVariable");
			public static readonly Selector nsli_boundsHeightVariable = new Selector("nsli_boundsHeightVariable");

			public static readonly Selector allWindowsIncludingInternalWindowsOnlyVisibleWindows =
				new Selector("allWindowsIncludingInternalWindows:onlyVisibleWindows:");
		}

		/// <summary>
		/// Managed signature for the native function found through dlsym.
		/// MarshalAs(UnmanagedType.Bool) passes the flag as a 4-byte integer.
		/// </summary>
		delegate void GSApplicationSetUsesLegacyUI([MarshalAs(UnmanagedType.Bool)]bool value);

		/// <summary>
		/// Starts true only on systems older than 7.0, so on 7.0 and later the default is false.
		/// </summary>
		static bool useLegacyUI = !UIDevice.CurrentDevice.CheckSystemVersion(7, 0);
		public static bool ApplicationUsesLegacyUI {
			get { return useLegacyUI; }
			set {
				// Returns early when nothing changes, so the defaults registration and the native
				// call happen only on a real change.
				if (useLegacyUI == value)
					return;

				// The UIUseLegacyUI default is registered before the native call. If either the
				// framework or the symbol cannot be found, only the default changes.
				var defaults = NSDictionary.FromObjectAndKey(NSNumber.FromBoolean(value), new NSString("UIUseLegacyUI"));
				NSUserDefaults.StandardUserDefaults.RegisterDefaults(defaults);

				var handle = Dlfcn.dlopen(GraphicsServicesFramework, 0);
				if (handle != IntPtr.Zero) {
					var funcptr = Dlfcn.dlsym(handle, "GSApplicationSetUsesLegacyUI");
					if (funcptr != IntPtr.Zero)
						Marshal.GetDelegateForFunctionPointer<GSApplicationSetUsesLegacyUI>(funcptr) (value);
				}

				// The cached flag is updated last, whether or not the native function was found.
				useLegacyUI = value;
			}
		}

		/// <summary>
		/// Matches the assembly's full name against three fixed strings, or the assembly that
		/// defines NSObject. RemoveOverride uses this to stop at the first base type that comes
		/// from the bindings.
		/// </summary>
		public static bool IsDeclaredInMonoTouch(this Type type) {
			return type.Assembly.FullName == "monotouch, Version=0.0.0.0, Culture=neutral, PublicKeyToken=84e04ff9cfb79065" ||
		         type.Assembly.FullName == "Xamarin.iOS, Version=0.0.0.0, Culture=neutral, PublicKeyToken=84e04ff9cfb79065" ||
		         type.Assembly.FullName == "Xamarin.TVOS, Version=0.0.0.0, Culture=neutral, PublicKeyToken=84e04ff9cfb79065" ||
		         type.Assembly == typeof(NSObject).Assembly;
		}

		public static bool IsDeclaredInMonoTouch(this MemberInfo member) {
			return IsDeclaredInMonoTouch(member.DeclaringType);
		}

		/// <summary>
		/// Sends alloc to the class and then init to the new instance, and returns the raw handle.
		/// By Objective-C convention the caller owns that reference and must release it.
		/// </summary>
		public static IntPtr AllocInit(this Class klass) {
			return MessagingCompat.IntPtr_objc_msgSend(
						MessagingCompat.IntPtr_objc_msgSend(klass.Handle, Selectors.alloc.Handle),
						Selectors.init.Handle);
		}

		/// <summary>
		/// The enum goes through long to nint so the argument has the native integer width.
		/// </summary>
		public static IntPtr ButtonWithType(this Class klass, UIButtonType type) {
			return MessagingCompat.IntPtr_objc_msgSend_nint(
						klass.Handle,
						Selectors.buttonWithType.Handle,
						(nint)(long)type
			);
		}

		/// <summary>
		/// Asks the live object for its class, so the result is the runtime Objective-C class
		/// rather than whatever the managed type implies.
		/// </summary>
		public static Class GetNativeClass(this INativeObject obj) {
			return new Class(MessagingCompat.IntPtr_objc_msgSend(obj.Handle, Selectors.@class.Handle));
		}

		public static bool InstancesRespondTo(this Class klass, Selector sel) {
			return klass.InstancesRespondTo(sel.Handle);
		}

		/// <summary>
		/// instancesRespondToSelector: is sent to the class itself, which answers for its instances
		/// without creating one.
		/// </summary>
		public static bool InstancesRespondTo(this Class klass, IntPtr sel) {
			return MessagingCompat.bool_objc_msgSend_IntPtr(
					klass.Handle,
					Selectors.instancesRespondToSelector.Handle, 
					sel);
		}

		public static bool RespondsToSelector(this INativeObject obj, Selector sel) {
			return obj.RespondsToSelector(sel.Handle);
		}

		/// <summary>
		/// The receiver can be any native object. When it is a Class, the question is about class
		/// methods, which is how GetSystemColor probes UIColor.
		/// </summary>
		public static bool RespondsToSelector(this INativeObject obj, IntPtr sel) {
			return MessagingCompat.bool_objc_msgSend_IntPtr(
					obj.Handle,
					Selectors.respondsToSelector.Handle, 
					sel);
		}

		/// <summary>
		/// The expression is inspected to find the selector, then compiled and run only if the
		/// native object responds to it. Otherwise nothing happens.
		/// </summary>
		public static void InvokeIfSupported<TObj>(this TObj obj, Expression<Action<TObj>> lambda) where TObj: INativeObject {
			if (obj.Supports(lambda))
				lambda.Compile()(obj);
		}

		public static TResult InvokeIfSupported<TObj, TResult>(this TObj obj, Expression<Func<TObj, TResult>> lambda, TResult @default = default(TResult)) where TObj: INativeObject {
			if (!obj.Supports(lambda))
				return @default;

			return lambda.Compile()(obj);
		}

		/// <summary>
		/// The lambda body must be a direct method call such as x =&gt; x.Foo(). A property read
		/// such as x =&gt; x.Bar is a MemberAccess node and throws NotSupportedException. The
		/// Export attribute is searched with inheritance, and the method name stands in when the
		/// attribute gives no selector.
		/// </summary>
		static bool Supports(this INativeObject obj, LambdaExpression lambda) {
			var call = lambda.Body as MethodCallExpression;
			if (call == null)
				throw new NotSupportedException(lambda.Body.NodeType.ToString());

			var export = (ExportAttribute) Attribute.GetCustomAttribute(call.Method, typeof (ExportAttribute), true);
			if (export == null)
				throw new ArgumentException("Member is not exported to ObjC");

			var selector = new Selector(export.Selector ?? call.Method.Name);
			return obj.RespondsToSelector(selector);
		}

		public static bool IsSupported(this PropertyInfo prop) => prop.IsAvailableOnHostPlatform();

		/// <summary>
		/// UISplitViewController and its subclasses count as supported on iPad at any version, or
		/// on any idiom from 8.0. Every other type falls to the general availability check.
		/// </summary>
		public static bool IsSupported(this Type type) {
			var device = UIDevice.CurrentDevice;

			if (typeof(UISplitViewController).IsAssignableFrom(type))
				return device.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad || device.CheckSystemVersion(8, 0);

			return type.IsAvailableOnHostPlatform();
		}

		public static void DrawStringExtension(this NSString str, CGPoint location, UIFont font) {
			UIStringDrawing.DrawString(str, location, font);
		}

		public static CGSize GetStringSize(this NSString str, UIFont font) {
			return UIStringDrawing.StringSize(str, font);
		}

		public static CGSize GetStringSize(this NSString str, UIFont font, CGSize constrainedToSize) {
			return UIStringDrawing.StringSize(str, font, constrainedToSize);
		}

		/// <summary>
		/// Moves the value stored under oldKey to newKey. When oldKey is absent, defaultValue is
		/// stored under newKey only if it is non-null; otherwise the dictionary is unchanged. If
		/// both names are equal and present, the value is written back and then removed, so the key
		/// ends up absent.
		/// </summary>
		public static void Replace(this NSMutableDictionary dict, string oldKey, string newKey, NSObject defaultValue = null) {
			var oldSKey = new NSString(oldKey);
			var newSKey = new NSString(newKey);
			if (dict.ContainsKey(oldSKey)) {
				dict[newSKey] = dict[oldSKey];
				dict.Remove(oldSKey);
			} else if (defaultValue != null)
				dict[newSKey] = defaultValue;
		}

		/// <summary>
		/// Treats the string as a UIColor class-method name. For example, "redColor" sends redColor
		/// to the UIColor class. Returns null when the class does not respond to that selector.
		/// </summary>
		public static UIColor GetSystemColor(this string name) {
			var sel = Selector.GetHandle(name);

			if (uiColor.RespondsToSelector(sel))
				return Runtime.GetNSObject<UIColor>(
						MessagingCompat.IntPtr_objc_msgSend(uiColor.Handle, sel)
				);
			else
				return null;
		}

		/// <summary>
		/// Returns the name string when _systemColorName yields an object, and null when it yields
		/// nil.
		/// </summary>
		public static string GetSystemColorName(this UIColor color) {
			var obj = Runtime.GetNSObject(MessagingCompat.IntPtr_objc_msgSend(color.Handle, Selectors._systemColorName.Handle));
			return obj != null ? obj.ToString() : null;
		}

		/// <summary>
		/// Tuple items are red, green, blue and alpha, in that order.
		/// </summary>
		public static UIColor ToUIColor(this Tuple<float, float, float, float> color) {
			return new UIColor(
				color.Item1,
				color.Item2,
				color.Item3,
				color.Item4
			);
		}

		/// <summary>
		/// Builds an opaque color in the generic RGB space, then copies it with Item4 as alpha. For
		/// example, (1, 0, 0, 0.5) gives red at half opacity.
		/// </summary>
		public static CGColor ToCGColor(this Tuple<float, float, float, float> color) {
			var rgb = new CGColor(CGColorSpace.CreateGenericRgb(), new[] {
				(nfloat) color.Item1,
				(nfloat) color.Item2,
				(nfloat) color.Item3,
				(nfloat) 1
			});

			return new CGColor(rgb, color.Item4);
		}

		/// <summary>
		/// True only for the RGB and Monochrome color space models; pattern, CMYK, indexed and
		/// other models give false.
		/// </summary>
		public static bool CanGetRGBA(this UIColor color) {
			var model = color.CGColor.ColorSpace.Model;
			return model == CGColorSpaceModel.RGB || model == CGColorSpaceModel.Monochrome;
		}

		public static UITableViewCell UITableViewCellWithFrameReuseIdentifier(
						CGRect frame,
						string reuseIdentifier) {
			// A null reuseIdentifier is sent as nil.
			var cellHandle = MessagingCompat.IntPtr_objc_msgSend_CGRect_IntPtr(
												MessagingCompat.IntPtr_objc_msgSend(uiTableViewCell.Handle, Selectors.alloc.Handle), 
												Selectors.initWithFrameReuseIdentifier.Handle, 
												frame, 
												reuseIdentifier == null
													? IntPtr.Zero
													: new NSString(reuseIdentifier).Handle);

			// The cell is wrapped before the release. The release balances the +1 from alloc,
			// which leaves the managed wrapper's reference keeping the cell alive. Releasing first
			// could free the cell before it is wrapped.
			var cell = Runtime.GetNSObject<UITableViewCell>(cellHandle);
			MessagingCompat.void_objc_msgSend(cellHandle, Selectors.release.Handle);
			return cell;
		}

		public static UITableViewCellStyle GetCellStyle(this UITableViewCell cell) {
			// The style is read as a plain int and cast to the enum.
			return (UITableViewCellStyle)MessagingCompat.int_objc_msgSend(cell.Handle, Selectors.style.Handle);
		}

		public static bool GetHidesAccessoryWhenEditing(this UITableViewCell cell) {
			return MessagingCompat.bool_objc_msgSend(cell.Handle, Selectors.hidesAccessoryWhenEditing.Handle);
		}

		public static void SetHidesAccessoryWhenEditing(this UITableViewCell cell, bool value) {
			MessagingCompat.void_objc_msgSend_bool(cell.Handle, Selectors.setHidesAccessoryWhenEditing.Handle, value);
		}

		/// <summary>
		/// The index is sent as a 32-bit int. The cast to UIView turns a nil result into null.
		/// </summary>
		public static UIView GetInfoViewForSegment(this UISegmentedControl control, int index) {
			return (UIView) Runtime.GetNSObject(
				MessagingCompat.IntPtr_objc_msgSend_int(control.Handle, Selectors.infoViewForSegment.Handle, index)
			);
		}

		/// <summary>
		/// Uses the stret send because the CGRect is returned by value through an out buffer.
		/// </summary>
		public static CGRect GetFrameOfBarButtonItem(this UIToolbar bar, UIBarButtonItem item) {
			CGRect rect;
			MessagingCompat.CGRect_objc_msgSend_stret_IntPtr(out rect,
				bar.Handle, Selectors._frameOfBarButtonItem.Handle, item.Handle);
			return rect;
		}

		/// <summary>
		/// The first flag is always true, so internal windows are included and only visibility is
		/// up to the caller. The result is a fresh array copied item by item from the NSArray; an
		/// empty array gives an empty result.
		/// </summary>
		public static UIWindow[] GetAllWindows(bool onlyVisible) {
			var windowsPtr = MessagingCompat.IntPtr_objc_msgSend_bool_bool(
				uiWindow.Handle, Selectors.allWindowsIncludingInternalWindowsOnlyVisibleWindows.Handle,
				true, onlyVisible);

			var windows = (NSArray) Runtime.GetNSObject(windowsPtr);

			var result = new UIWindow[(ulong) windows.Count];
			for (var i = 0; i < result.Length; i++)
				result[i] = windows.GetItem<UIWindow>((nuint) i);
			return result;
		}

		public static CGRect GetStatusBarFrame(this UIApplication app) {
			return app.StatusBarFrame;
		}

		/// <summary>
		/// Checks respondsToSelector: first and returns null when the application does not support
		/// statusBarWindow or returns nil.
		/// </summary>
		public static UIWindow GetStatusBarWindow(this UIApplication app) {
			if (!MessagingCompat.bool_objc_msgSend_IntPtr(app.Handle, Selectors.respondsToSelector.Handle,
					Selectors.statusBarWindow.Handle))
				return null;

			var statusBarWindowPtr = MessagingCompat.IntPtr_objc_msgSend(app.Handle, Selectors.statusBarWindow.Handle);
			if (statusBarWindowPtr == IntPtr.Zero)
				return null;

			return (UIWindow) Runtime.GetNSObject(statusBarWindowPtr);
		}

		/// <summary>
		/// Hides the time and battery-percent item views by following class-name paths below the
		/// status bar window. Each path is tried on its own, and a path that does not match is
		/// ignored.
		/// </summary>
		public static void TryHideStatusBarViews(this UIApplication app) {
			app.TryHideView("UIStatusBar", "UIStatusBarForegroundView", "UIStatusBarTimeItemView");
			app.TryHideView("UIStatusBar", "UIStatusBarForegroundView", "UIStatusBarBatteryPercentItemView");
		}

		/// <summary>
		/// hierarchy lists class names from the status bar window downward, one per level.
		/// </summary>
		static void TryHideView(this UIApplication app, params string[] hierarchy) {
			var statusBar = app.GetStatusBarWindow();
			if (statusBar != null) {
				var status = statusBar.FindSubview(hierarchy);
				if (status != null)
					status.Hidden = true;
			}
		}

		[DllImport("/System/Library/Frameworks/UIKit.framework/UIKit", EntryPoint = "_UICreateScreenUIImage")]
		static extern IntPtr _UICreateScreenUIImage();

		public static UIImage CaptureScreenImage() {
			return Runtime.GetNSObject<UIImage>(_UICreateScreenUIImage());
		}

		public static void SetOrientation(this UIDevice device, UIDeviceOrientation orientation, bool animated) {
			MessagingCompat.void_objc_msgSend_int_bool(device.Handle, Selectors.setOrientationAnimated.Handle, (int)orientation, animated);
		}

		/// <summary>
		/// Uses the first-baseline view when ServerParser.AtLeastiOS9 is true, and the older
		/// baseline property otherwise.
		/// </summary>
		public static UIView GetViewForBaselineLayout(this UIView view) {
			return ServerParser.AtLeastiOS9 ? view.ViewForFirstBaselineLayout : view.ViewForBaselineLayout;
		}

		/// <summary>
		/// Descends one level per class name, matching subviews whose description starts with
		/// "&lt;ClassName:". For example, ("UIStatusBar", "UIStatusBarForegroundView") finds a
		/// UIStatusBar child, then a foreground-view child of it. With no names it returns the view
		/// itself.
		/// </summary>
		public static UIView FindSubview(this UIView view, params string[] classNames) {
			return FindSubview(view, ((IEnumerable<string>) classNames).GetEnumerator());
		}

		/// <summary>
		/// All recursion levels share one enumerator, so each level consumes exactly one name. Only
		/// the first matching subview at a level is followed, with no backtracking, and null is
		/// returned as soon as a level has no match.
		/// </summary>
		static UIView FindSubview(UIView view, IEnumerator<string> classNames) {
			if (!classNames.MoveNext())
				return view;

			foreach (var sub in view.Subviews) {
				if (sub.ToString().StartsWith("<" + classNames.Current + ":", StringComparison.InvariantCulture))
					return FindSubview(sub, classNames);
			}

			return null;
		}

		/// <summary>
		/// The check includes the starting view. The walk goes up until a description matches, and
		/// returns null after passing the root.
		/// </summary>
		public static UIView FindSuperview(this UIView view, string className) {
			while (view != null && !view.ToString().StartsWith("<" + className + ":", StringComparison.InvariantCulture))
				view = view.Superview;

			return view;
		}

		/// <summary>
		/// second takes first's frame and is added as the topmost subview, not at first's index,
		/// before first is removed. If first has no superview, only the frame is copied.
		/// </summary>
		public static UIView ReplaceWith(this UIView first, UIView second) {
			second.Frame = first.Frame;

			if (first.Superview != null) {
				first.Superview.AddSubview(second);
				first.RemoveFromSuperview();
			}

			return second;
		}


		/// <summary>
		/// Stores the size as an associated NSValue on this view. intrinsicContentSize is swizzled
		/// at most once per class handle, so replacements never chain. Views with no stored size
		/// keep calling the original implementation.
		/// </summary>
		public static void SetIntrinsicContentSize(this UIView view, CGSize size) {
			var value = NSValue.FromCGSize(size);
			view.SetAssociatedObject(_swizzledIntrinsicContentSize.Handle, value);

			var klass = view.Class;
			if (swizzledClasses.Add(klass.Handle))
				klass.SwizzleInstanceMethod(Selectors.intrinsicContentSize.Handle, delegate(IMP0CGSize original, IntPtr id, IntPtr sel) {
					// Reads the associated value from the receiving instance, so only views given
					// a size through this method see the override.
					var swizzled = Runtime.GetNSObject(objc_getAssociatedObject(id, _swizzledIntrinsicContentSize.Handle));
					return swizzled is NSValue ? ((NSValue) swizzled).CGSizeValue : original(id, sel);
				});

			// Makes Auto Layout ask for the intrinsic size again, so the stored value takes
			// effect.
			view.InvalidateIntrinsicContentSize();
		}

		/// <summary>
		/// An iterator: nothing runs until it is enumerated. Each ambiguous variable is matched by
		/// pointer identity against the view's four layout variables. If the private selector is
		/// missing, a warning is logged and the sequence is empty.
		/// </summary>
		public static IEnumerable<ConstraintTypeFlags> GetLayoutVariablesWithAmbiguousValue(this UIView view) {
			var available = (view.RespondsToSelector(Selectors._layoutVariablesWithAmbiguousValue))
						? Runtime.GetNSObject<NSArray>(MessagingCompat.IntPtr_objc_msgSend (view.Handle, Selectors._layoutVariablesWithAmbiguousValue.Handle))
						: null;

			if (available == null) {
				LoggingService.LogWarning("Could not get layout variables with ambiguous values");
				yield break;
			}

			var handleMinX = view.GetLayoutVariableHandle(Selectors.nsli_minXVariable);
			var handleMinY = view.GetLayoutVariableHandle(Selectors.nsli_minYVariable);
			var handleWidth = view.GetLayoutVariableHandle(Selectors.nsli_boundsWidthVariable);
			var handleHeight = view.GetLayoutVariableHandle(Selectors.nsli_boundsHeightVariable);

			for (uint i = 0; i < available.Count; i++) {
				var valuePtr = available.ValueAt(i);

				if (valuePtr == handleMinX)
					yield return ConstraintTypeFlags.XPosition;
				else if (valuePtr == handleMinY)
					yield return ConstraintTypeFlags.YPosition;
				else if (valuePtr == handleWidth)
					yield return ConstraintTypeFlags.WidthConstant;
				else if (valuePtr == handleHeight)
					yield return ConstraintTypeFlags.HeightConstant;
				else
					LoggingService.LogInfo("Unknown layout variable: {0}", Runtime.GetNSObject(valuePtr)?.Description ?? "<Unknown>");
			}
		}

		/// <summary>
		/// Returns IntPtr.Zero, with a warning, when the view does not respond or the selector
		/// returns nil.
		/// </summary>
		static IntPtr GetLayoutVariableHandle(this UIView view, Selector sel) {
			var ptr = view.RespondsToSelector(sel) ? MessagingCompat.IntPtr_objc_msgSend(view.Handle, sel.Handle) : IntPtr.Zero;
			if (ptr == IntPtr.Zero)
				LoggingService.LogWarning("Could not get layout variable: {0}", sel.Name);
			return ptr;
		}

		public static UIImage ToImage(this Stream stream) {
			// The NSData is disposed once the image has been created from it.
			using (var data = NSData.FromStream(stream))
				return UIImage.LoadFromData(data);
		}

		public static UIView GetTitleView(this UINavigationItem item) {
			return (UIView) Runtime.GetNSObject(
				MessagingCompat.IntPtr_objc_msgSend(item.Handle, Selectors._titleView.Handle)
			);
		}

		public static UIView GetView(this UITabBarItem item) {
			return (UIView) Runtime.GetNSObject(
				MessagingCompat.IntPtr_objc_msgSend(item.Handle, Selectors.view.Handle)
			);
		}

		public static UIView GetView(this UIBarButtonItem item) {
			return (UIView) Runtime.GetNSObject(
				MessagingCompat.IntPtr_objc_msgSend(item.Handle, Selectors.view.Handle)
			);
		}

		/// <summary>
		/// type must be "top" or "bottom"; any other value throws NotSupportedException from the
		/// wrapper's constructor.
		/// </summary>
		public static IUILayoutSupport CreateLayoutGuide(this UIViewController vc, string type) {
			return new LayoutGuideWrapper(vc, type);
		}

		/// <summary>
		/// Each instance sets exactly one of view or native, based on ApplicationUsesLegacyUI at
		/// construction time. Both are lazy, so vc.View is not touched until Handle or Length is
		/// read.
		/// </summary>
		class LayoutGuideWrapper: IUILayoutSupport {
			Lazy<UIView> view;
			Lazy<IUILayoutSupport> native;

			public LayoutGuideWrapper(UIViewController vc, string type) {
				switch (type) {
				case "top":
					if (ApplicationUsesLegacyUI)
						view = new Lazy<UIView>(() => {
							// A zero-size marker at the top-left. Flexible right and bottom
							// margins keep it pinned there when the view resizes.
							var view = new UIView(new CGRect(0, 0, 0, 0)) {
								AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleBottomMargin,
								TranslatesAutoresizingMaskIntoConstraints = true
							};

							vc.View.AddSubview(view);
							return view;
						});
					else native = new Lazy<IUILayoutSupport>(() => vc.TopLayoutGuide);
					break;

				case "bottom":
					if (ApplicationUsesLegacyUI)
						view = new Lazy<UIView>(() => {
							// Placed at y equal to the view's height. The flexible top margin
							// keeps it on the bottom edge as the height changes.
							var view = new UIView(new CGRect(0, vc.View.Bounds.Height, 0, 0)) {
								AutoresizingMask = UIViewAutoresizing.FlexibleRightMargin | UIViewAutoresizing.FlexibleTopMargin,
								TranslatesAutoresizingMaskIntoConstraints = true
							};

							vc.View.AddSubview(view);
							return view;
						});
					else native = new Lazy<IUILayoutSupport>(() => vc.BottomLayoutGuide);
					break;

				default:
					throw new NotSupportedException("Layout guide type: " + type);
				}
			}

			/// <summary>
			/// In legacy mode native is null, so Length is 0.
			/// </summary>
			public nfloat Length => native == null ? 0 : native.Value.Length;

			public IntPtr Handle => view == null ? native.Value.Handle : view.Value.Handle;

			/// <summary>
			/// The wrapper holds no native reference of its own to release.
			/// </summary>
			public void Dispose() {}
		}

		/// <summary>
		/// InvokeOnMainThread waits for the action to finish, so an exception captured on the main
		/// thread is rethrown on the calling thread.
		/// </summary>
		public static void SafeInvokeOnMainThread(Action action) {
			Exception exception = null;

			invoker.InvokeOnMainThread(delegate {
				try {
					action();
				} catch (Exception e) {
					exception = e;
				}
			});

			if (exception != null)
				throw exception;
		}

		/// <summary>
		/// Narrows each nfloat component to float, which can lose precision on 64-bit values.
		/// </summary>
		public static System.Drawing.PointF ToPointF(this CGPoint point) {
			return new PointF((float) point.X, (float) point.Y);
		}

		public static System.Drawing.SizeF ToSizeF(this CGSize size) {
			return new SizeF((float) size.Width, (float) size.Height);
		}

		public static System.Drawing.RectangleF ToRectangleF(this CGRect rect) {
			return new RectangleF((float) rect.X, (float) rect.Y, (float) rect.Width, (float) rect.Height);
		}

		/// <summary>
		/// For example, a rect of (10, 20, 100, 50) has center (60, 45).
		/// </summary>
		public static CGPoint Center(this CGRect rect) {
			return new CGPoint(rect.X + rect.Width/2, rect.Y + rect.Height/2);
		}

		public static PointF Center(this RectangleF rect) {
			return new PointF(rect.X + rect.Width/2, rect.Y + rect.Height/2);
		}

		/// <summary>
		/// Lazily drops every element equal to item under the default comparer and keeps order.
		/// Unlike LINQ's set Except, duplicates of other values are kept.
		/// </summary>
		public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item) {
			foreach (var t in source)
				if (!EqualityComparer<T>.Default.Equals(t, item))
					yield return t;
		}

		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
		/// </summary>
		public static System.Drawing.PointF Round(this System.Drawing.PointF point) {
			return new PointF((float)Math.Round(point.X), (float)Math.Round(point.Y));
		}

		public static System.Drawing.SizeF Round(this System.Drawing.SizeF size) {
			return new SizeF((float)Math.Round (size.Width), (float)Math.Round (size.Height));
		}

		public static RectangleF Round(this System.Drawing.RectangleF rect) {
			return new RectangleF(rect.Location.Round (), rect.Size.Round ());
		}

		/// <summary>
		/// Shrinks both sides by dx and dy. For example, (0, 0, 100, 50) inset by (10, 5) gives
		/// (10, 5, 80, 40). Negative values grow the rect.
		/// </summary>
		public static RectangleF Inset(this System.Drawing.RectangleF rect, float dx, float dy) {
			return new RectangleF(rect.X + dx, rect.Y + dy, rect.Width - dx * 2, rect.Height - dy * 2);
		}

		/// <summary>
		/// Floors each side to a multiple of value. For example, a width of 105 with value 10 gives
		/// 100, and -5 gives -10.
		/// </summary>
		public static CGSize RoundToMultiples(this CGSize size, float value) {
			return new CGSize(
				(float)Math.Floor(size.Width / value) * value,
				(float)Math.Floor(size.Height / value) * value
			);
		}

		#region Associated objects

		[DllImport(LIB_OBJC, EntryPoint = "objc_setAssociatedObject")]
		static extern void objc_setAssociatedObject(IntPtr obj, IntPtr key, IntPtr value, ObjcAssociationPolicy policy);

		/// <summary>
		/// The values match the runtime's association policy constants; the 0x300 bit selects the
		/// atomic variants.
		/// </summary>
		public enum ObjcAssociationPolicy
		{
			Assign = 0,
			RetainNonatomic = 1,
			CopyNonatomic = 3,

			Retain = 0x301,
			Copy = 0x303
		}

		/// <summary>
		/// The default policy makes the owner retain value until it is replaced or the owner is
		/// deallocated. The key is compared by pointer identity only. GC.KeepAlive keeps the
		/// managed wrapper alive until the native call has taken its reference.
		/// </summary>
		public static void SetAssociatedObject(
						this NSObject obj,
						IntPtr key,
						NSObject value,
						ObjcAssociationPolicy policy = ObjcAssociationPolicy.RetainNonatomic) {
			objc_setAssociatedObject(obj.Handle, key, value.Handle, policy);
			GC.KeepAlive(value);
		}

		[DllImport(LIB_OBJC, EntryPoint = "objc_getAssociatedObject")]
		static extern IntPtr objc_getAssociatedObject(IntPtr obj, IntPtr key);

		/// <summary>
		/// Returns null when nothing is stored under the key.
		/// </summary>
		public static NSObject GetAssociatedObject(this NSObject obj, IntPtr key) {
			var value = objc_getAssociatedObject(obj.Handle, key);
			return Runtime.GetNSObject(value);
		}

		#endregion

		/// <summary>
		/// All of these overloads bind the same native function; they differ only in how the
		/// implementation is marshaled. The delegate overloads return the previous implementation
		/// as a callable delegate.
		/// </summary>
		[DllImport(LIB_OBJC, EntryPoint = "method_setImplementation")]
		static extern IntPtr method_setImplementation(IntPtr method, IntPtr imp);

		[DllImport(LIB_OBJC, EntryPoint = "method_setImplementation")]
		static extern IMP0 method_setImplementation(IntPtr method, IMP0 imp);

		[DllImport(LIB_OBJC, EntryPoint = "method_setImplementation")]
		static extern IMP0CGSize method_setImplementation(IntPtr method, IMP0CGSize imp);

		[DllImport(LIB_OBJC, EntryPoint = "method_setImplementation")]
		static extern IMP1 method_setImplementation(IntPtr method, IMP1 imp);

		[DllImport(LIB_OBJC, EntryPoint = "method_setImplementation")]
		static extern IMP3 method_setImplementation(IntPtr method, IMP3 imp);

		[DllImport(LIB_OBJC, EntryPoint = "method_getImplementation")]
		static extern IntPtr method_getImplementation(IntPtr method);

		[DllImport(LIB_OBJC, EntryPoint = "class_getClassMethod")]
		static extern IntPtr class_getClassMethod(IntPtr aClass, IntPtr aSelector);

		[DllImport(LIB_OBJC, EntryPoint = "class_getInstanceMethod")]
		static extern IntPtr class_getInstanceMethod(IntPtr aClass, IntPtr aSelector);

		/// <summary>
		/// Finds the method as the type's class sees it, then walks managed base types and
		/// Objective-C superclasses in step until it reaches the first type from the bindings. That
		/// class's implementation is then copied in. The walk always moves at least one level, and
		/// the two chains must line up level for level.
		/// </summary>
		public static void RemoveOverride(this Type type, Selector sel) {
			var klass = new Class(type);
			var methodHandle = class_getInstanceMethod(klass.Handle, sel.Handle);
			// Throws when the class has no instance method for the selector.
			if (methodHandle == IntPtr.Zero)
				throw new MissingMethodException(string.Format("Class '{0}' doesn't have instance method '{1}'", klass.Name, sel.Name));

			// walk until finding class which is defined in MonoTouch assembly
			do {
				type = type.BaseType;
				klass = new Class(klass.SuperClass);
			} while (!type.IsDeclaredInMonoTouch());

			var superMethodHandle = class_getInstanceMethod(klass.Handle, sel.Handle);
			// A missing base method, or an identical handle (the method is inherited rather than
			// overridden), leaves everything as it is.
			if (superMethodHandle == IntPtr.Zero || superMethodHandle == methodHandle)
				return;

			method_setImplementation(methodHandle, method_getImplementation(superMethodHandle));
		}

		/// <summary>
		/// Handles of the classes whose intrinsicContentSize has already been swizzled by
		/// SetIntrinsicContentSize.
		/// </summary>
		static HashSet<IntPtr> swizzledClasses = new HashSet<IntPtr>();

		/// <summary>
		/// Used only as a unique pointer key for the associated size; it is never sent as a
		/// message.
		/// </summary>
		static Selector _swizzledIntrinsicContentSize = new Selector("_swizzledIntrinsicContentSize");

		/// <summary>
		/// Returns false and changes nothing when the class has no such class method. The overloads
		/// differ only in the arity of the replacement.
		/// </summary>
		public static bool SwizzleClassMethod(this Class klass, IntPtr sel, ReplacementMethod1 replacement) {
			var method = class_getClassMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		public static bool SwizzleClassMethod(this Class klass, IntPtr sel, ReplacementMethod3 replacement) {
			var method = class_getClassMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Instance-method counterpart; the lookup includes methods inherited from superclasses.
		/// </summary>
		public static bool SwizzleInstanceMethod(this Class klass, IntPtr sel, ReplacementMethod0 replacement) {
			var method = class_getInstanceMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		public static bool SwizzleInstanceMethod(this Class klass, IntPtr sel, ReplacementMethod0CGSize replacement) {
			var method = class_getInstanceMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		public static bool SwizzleInstanceMethod(this Class klass, IntPtr sel, ReplacementMethod1 replacement) {
			var method = class_getInstanceMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		public static bool SwizzleInstanceMethod(this Class klass, IntPtr sel, ReplacementMethod3 replacement) {
			var method = class_getInstanceMethod(klass.Handle, sel);
			if (method != IntPtr.Zero) {
				SwizzleCore(method, replacement);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The lambda reads original only when it is called, so it gets the previous implementation
		/// returned by method_setImplementation. The GCHandle keeps the delegate alive, because
		/// native code holds only its function pointer.
		/// </summary>
		static void SwizzleCore(IntPtr methodHandle, ReplacementMethod0 replacement) {
			IMP0 original = null;
			IMP0 action = (id, sel) => replacement(original, id, sel);
			GCHandle.Alloc(action, GCHandleType.Normal); // kept alive for the lifetime of the app
			original = method_setImplementation(methodHandle, action);
		}

		static void SwizzleCore(IntPtr methodHandle, ReplacementMethod0CGSize replacement) {
			IMP0CGSize original = null;
			IMP0CGSize action = (id, sel) => replacement(original, id, sel);
			GCHandle.Alloc(action, GCHandleType.Normal); // kept alive for the lifetime of the app
			original = method_setImplementation(methodHandle, action);
		}

		static void SwizzleCore(IntPtr methodHandle, ReplacementMethod1 replacement) {
			IMP1 original = null;
			IMP1 action = (id, sel, arg1) => replacement(original, id, sel, arg1);
			GCHandle.Alloc(action, GCHandleType.Normal); // kept alive for the lifetime of the app
			original = method_setImplementation(methodHandle, action);
		}

		static void SwizzleCore(IntPtr methodHandle, ReplacementMethod3 replacement) {
			IMP3 original = null;
			IMP3 action = (id, sel, arg1, arg2, arg3) => replacement(original, id, sel, arg1, arg2, arg3);
			GCHandle.Alloc(action, GCHandleType.Normal); // kept alive for the lifetime of the app
			original = method_setImplementation(methodHandle, action);
		}
	}
}
