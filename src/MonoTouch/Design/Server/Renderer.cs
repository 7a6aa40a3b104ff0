/*
 * Produces design-time images of UIKit objects for the designer server. Preflight walks a proxied
 * controller or view tree: it runs awakeFromNib on custom classes, fills empty image views with
 * placeholders, and test-draws each view so that a throwing Draw is swapped for an error
 * placeholder. SetDesiredFrame turns simulated metrics into a screen rectangle through
 * GetScreenSize and applies it to the model, its scene and the shared window. EmbedViewController
 * then makes the controller the window's root, optionally inside tab and navigation containers.
 * Render draws the window or view into a bitmap and stores the PNG bytes on the visual.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using static MonoTouch.Design.TypeInstantiators;
using ObjCRuntime;
using UIKit;
using Xamarin.Designer;

namespace MonoTouch.Design.Server
{
	public partial class Renderer
	{
		/// <summary>
		/// Pixels per point of the bitmap that Render draws into. With 2, a content size of 100 by
		/// 50 points yields a 200 by 100 pixel PNG. It is public and mutable, so every later Render
		/// call sees a changed value.
		/// </summary>
		public static int ScaleFactor = 2;

		/// <summary>
		/// Screen rectangles in points, all anchored at the origin, from which GetDefaultScreenSize
		/// and GetScreenSize pick. The two TV split-view sizes below are fixed constants rather
		/// than form-factor lookups.
		/// </summary>
		static readonly RectangleF iPhoneStandard = new RectangleF (PointF.Empty, FormFactor.IPhone35.Resolution.PointSize);
		static readonly RectangleF iPhoneLong = new RectangleF (PointF.Empty, FormFactor.IPhoneRetina4.Resolution.PointSize);
		static readonly RectangleF iphone47 = new RectangleF (PointF.Empty, FormFactor.IPhoneRetina47.Resolution.PointSize);
		static readonly RectangleF iphone55 = new RectangleF (PointF.Empty, FormFactor.IPhoneRetina55.Resolution.PointSize);
		static readonly RectangleF iPad = new RectangleF (PointF.Empty, FormFactor.IPadOriginal.Resolution.PointSize);
		static readonly RectangleF appleTV4 = new RectangleF (PointF.Empty, FormFactor.AppleTV1080p.Resolution.PointSize);
		static readonly RectangleF appleTVDetail = new RectangleF (PointF.Empty, new SizeF (1285f, 1080f));
		static readonly RectangleF appleTVMaster = new RectangleF (PointF.Empty, new SizeF (634f, 1080f));



		/// <summary>
		/// Awakens the controller first, then preflights its view tree. WatchKit interface
		/// controllers also get their backing controller's view preflighted.
		/// </summary>
		public static void Preflight (ProxiedViewController vc)
		{
			AwakenObject (vc);
			if (vc.View != null)
				Preflight (vc.View);

			if (vc is ProxiedWKInterfaceController) {
				var controller = (UIViewController)vc.ProxiedObject;

				// The controller was already awakened above, so awaken is false to avoid running
				// awakeFromNib on it a second time.
				Preflight (vc, controller.View, awaken: false);

				foreach (var sub in ((ProxiedWKInterfaceController)vc).Subviews)
					Preflight (sub);
			}
		}

		/// <summary>
		/// Depth-first: each subview is awakened and preflighted before this view, so children have
		/// their placeholders and replacements in place before the parent is laid out and
		/// test-drawn.
		/// </summary>
		public static void Preflight (ProxiedView view)
		{
			AwakenObject (view);
			foreach (var sv in view.Subviews)
				Preflight (sv);

			Preflight (view, null, awaken: false);
		}

		public static void Preflight (ProxiedUiKitObject visual)
		{
			Preflight (visual, null, awaken: true);
		}

		/// <summary>
		/// When view is null, the proxied object is used if it is a UIView. Non-view objects return
		/// right after the optional awakening.
		/// </summary>
		static void Preflight (ProxiedUiKitObject visual, UIView view, bool awaken = true)
		{
			if (awaken)
				AwakenObject (visual);

			view = view ?? visual.ProxiedObject as UIView;
			if (view is null)
				return;

			// Designer image views are left alone. An ordinary image view with no image, or a
			// WatchKit image, gets a generic placeholder sized to its frame. Other WatchKit image
			// views get a labelled placeholder: an empty table row or group gets one, while
			// pickers and activity rings always do, even if an image is already set.
			if (view is UIImageView img && img is not DesignerImageView) {
				if ((!visual.IsWatchKitStoryboard || visual is ProxiedWKInterfaceImage) && img.Image is null) {
					img.Image = ImageResourceManager.DrawPlaceholder (img.Frame.Size);
				} else if (visual.IsWatchKitStoryboard) {
					// A table row is checked through its Group, so a row whose group has no
					// subviews is labelled "Table Row" instead of "Group".
					if (visual.Parent is ProxiedWKInterfaceTableRow row && !row.Group.Subviews.Any ()) {
						img.Image = ImageResourceManager.DrawWKInterfaceGroupPlaceholder (img.Frame.Size, "Table Row");
					} else {
						if (visual is ProxiedWKInterfaceGroup group && !group.Subviews.Any ()) {
							img.Image = ImageResourceManager.DrawWKInterfaceGroupPlaceholder (img.Frame.Size, "Group");
						}

						if (visual is ProxiedWKInterfacePicker picker) {
							img.Image = ImageResourceManager.DrawWKInterfaceGroupPlaceholder (img.Frame.Size, "Picker");
						}
					
						if (visual is ProxiedWKInterfaceActivityRing activityRing) {
							img.Image = ImageResourceManager.DrawWKInterfaceGroupPlaceholder (img.Frame.Size, "Activity Ring");
						}
					}
				}
			}

			// Layout runs before the size check so that the frame reflects any layout changes. A
			// zero or negative width or height skips drawing, because a bitmap context cannot have
			// that size.
			try {
				view.LayoutIfNeeded ();
				view.LayoutSubviews ();

				var frame = view.Frame;
				if (frame.Width <= 0 || frame.Height <= 0)
					return;

				// The 1x context exists only to catch exceptions from the view's own Draw; the
				// drawn pixels are thrown away by EndImageContext.
				UIGraphics.BeginImageContextWithOptions (frame.Size, false, 1f);
				try {
					view.Draw (view.Bounds);
				} catch (Exception ex) {
					visual.SetError (ex);
					// On failure, the broken view is replaced in its hierarchy by an error
					// placeholder, which also becomes the model's proxied object, so that later
					// rendering draws the placeholder instead.
					visual.ProxiedObject = view.ReplaceWith (new PlaceholderView (visual.DisplayClassName, PlaceholderStyle.Error | PlaceholderStyle.CenterView, view.GetType (), view)); 
				} finally {
					// Runs whether or not Draw threw, so the context pushed above is always
					// popped.
					UIGraphics.EndImageContext ();
				}
			} catch (Exception ex) {
				visual.SetError (ex);
			}
		}

		/// <summary>
		/// Only models with a custom class are awakened, and AwakeFromNib is called only when the
		/// runtime type overrides it. Exceptions are wrapped and recorded on the model rather than
		/// propagated.
		/// </summary>
		static void AwakenObject (ProxiedUiKitObject model)
		{
			if (model == null || string.IsNullOrEmpty (model.CustomClass))
				return;
			
			var obj = model.ProxiedObject as NSObject;
			if (obj == null)
				return;
			
			try {
				if (obj.GetType ().OverridesAwakeFromNib ())
					obj.AwakeFromNib ();
			} catch (Exception ex) {
				model.SetError (new ProxiedException (ex));
			}
		}

		/// <summary>
		/// Renders at ScaleFactor into a context sized to the visual's content. Root controllers
		/// render the whole window plus, when the metrics include a status bar, the status bar
		/// window on top. Views are rendered directly, and a design-time hidden view is hidden
		/// first. The resulting PNG bytes are stored in RenderedImage.
		/// </summary>
		public static void Render (SimulatedMetricsContainer metrics, UIWindow window, VisualObject visual, object obj)
		{
			UIGraphics.BeginImageContextWithOptions ((CGSize)visual.ContentSize, false, ScaleFactor);
			var ctxHandle = UIGraphics.GetCurrentContext ();
			Exception exception = null;
			
			//
			// Root view controllers Draw, they can't be embedded!
			//
			var rootController = obj as UIViewController;
			if (rootController != null) {
				if (!TryRender (window, ctxHandle, ref exception))
					LoggingService.LogWarning ("TryRender failed on {0}", window);
				
				// Status bar views are hidden before the status bar window is rendered over the
				// image. That window is stretched to the window's frame so it lines up with the
				// drawn content.
				NativeExtensions.TryHideStatusBarViews (UIApplication.SharedApplication);

				var statusbar = NativeExtensions.GetStatusBarWindow (UIApplication.SharedApplication);
				if (statusbar != null && metrics.StatusBar != null) {
					statusbar.Frame = window.Frame;
					statusbar.Layer.RenderInContext (ctxHandle);
				}
			}
			var view = obj as UIView;
			if (view != null) {
				var vis = visual as ProxiedUiKitObject;
				if (vis != null && vis.DesignTimeHidden)
					view.Hidden = true;
				if (ctxHandle != null)
					TryRender (view, ctxHandle, ref exception);
			}
			if (ctxHandle == null)
				return;
			
			NSData data = null;			
			// The image must be taken before EndImageContext pops the context. A null image or a
			// failed PNG encoding leaves RenderedImage unchanged.
			using (var img = UIGraphics.GetImageFromCurrentImageContext ()) {
				UIGraphics.EndImageContext ();
				if (img != null)
					data = img.AsPNG ();
			}
			if (data == null)
				return;			

			try {
				// Copies the native PNG buffer into a managed array. The length is cast to int, so
				// the copy assumes the PNG fits in an int-sized array.
				var bytes = new byte [(int)data.Length];
				Marshal.Copy (data.Bytes, bytes, 0, (int)data.Length);
				visual.RenderedImage = bytes;

				// An error already set on the visual, for example by Preflight, takes precedence
				// over the rendering exception.
				if (visual.Error == null && exception != null)
					visual.SetError (exception);
			} finally {
				data.Dispose ();
			}
		}

		/// <summary>
		/// From iOS 7, DrawViewHierarchy is used; an empty-bounds view counts as success without
		/// drawing anything. Earlier systems render the layer instead. A view with alpha 0 is made
		/// opaque for the duration, so it still appears in the design image, and its alpha is then
		/// set back to 0.
		/// </summary>
		static bool TryRender (UIView view, CGContext ctx, ref Exception error)
		{
			if (ServerParser.AtLeastiOS7) {
				try {
					if (!view.Bounds.IsEmpty)
						view.DrawViewHierarchy (view.Bounds, true);
					return true;
				} catch (Exception ex) {
					error = ex;
					return false;
				}
			} else {
				var flagged = false;
				if (view.Alpha == 0) {
					flagged = true;
					view.Alpha = 1.0f;
				}

				var ret = TryRender (view.Layer, ctx, ref error);

				if (flagged)
					view.Alpha = 0.0f;
				return ret;
			}
		}

		/// <summary>
		/// Exceptions are reported through the ref parameter and a false return instead of being
		/// thrown, so Render can still produce an image and attach the error afterwards.
		/// </summary>
		static bool TryRender (CALayer layer, CGContext ctx, ref Exception error)
		{
			try {
				layer.RenderInContext (ctx);
				return true;
			} catch (Exception ex) {
				error = ex;
				return false;
			}
		}

		/// <summary>
		/// The window and object arguments are not used here; only the model, metrics and window
		/// reach Preprocess.
		/// </summary>
		public static void ApplyMetrics (SimulatedMetricsContainer metrics, UIWindow window, ProxiedUiKitObject model, object obj)
		{
			Preprocess (model, metrics, window);
		}

		/// <summary>
		/// Without a storyboard, the idiom of the device running the server decides between the pad
		/// and the standard phone size. Otherwise the storyboard's target runtime decides, and the
		/// TV family gets its own size.
		/// </summary>
		static RectangleF GetDefaultScreenSize (ProxiedUiKitObject model, out bool renderAsPad)
		{
			if (model.Storyboard == null) {
				renderAsPad = UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad;
				return renderAsPad ? iPad : iPhoneStandard;
			}

			var family = model.Storyboard.TargetRuntime;
			renderAsPad = family == DeviceFamily.iPad;

			if (renderAsPad)
				return iPad;
			else if (family == DeviceFamily.AppleTV) {
				return appleTV4;
			} else {
				return iPhoneStandard;
			}

		}

		/// <summary>
		/// Starts from the default size, then lets the destination metric override it. A fixed
		/// screen type maps to a form-factor rectangle; unknown type strings fall back to the
		/// default. Freeform, split-view, modal and no-destination cases follow. WatchKit
		/// storyboards may grow taller to fit scroll content. A non-portrait orientation swaps
		/// width and height, except for freeform destinations.
		/// </summary>
		static CGRect GetScreenSize (ProxiedUiKitObject model, SimulatedMetricsContainer metrics, out bool renderAsPad)
		{
			var statusBarFrame = NativeExtensions.GetStatusBarFrame (UIApplication.SharedApplication);
			var bottomBarSize = !(model is ProxiedViewController) ? RectangleF.Empty : ((ProxiedViewController)model).BottomBarFrame;
			var topBarSize = !(model is ProxiedViewController) ? RectangleF.Empty : ((ProxiedViewController)model).TopBarFrame;
			var viewController = model.ProxiedObject as UIViewController;
			// Top-bar translucency defaults to true only on non-legacy UI, for controllers whose
			// edges for extended layout include the top.
			bool topBarTranslucent = metrics.TopBar != null && metrics.TopBar.IsTranslucentWithDefault (!NativeExtensions.ApplicationUsesLegacyUI && viewController != null &&  viewController.EdgesForExtendedLayout.HasFlag (UIRectEdge.Top));
			bool bottomBarTranslucent = metrics.BottomBar != null && metrics.BottomBar.IsTranslucent;
			bool renderFullscreenWatchKitStoryboard = model.IsWatchKitStoryboard;
			var screenSize = GetDefaultScreenSize (model, out renderAsPad);

			var defaultMetrics = model.Storyboard?.DefaultSimulatedMetrics;

			bool shouldRotateSimulatedSize = metrics.Orientation != null && !metrics.Orientation.IsPortrait;
			if (model.ProxiedObject is UIView)
				screenSize = ((UIView)model.ProxiedObject).Frame.ToRectangleF ();
			if (metrics.Destination is SimulatedScreenMetrics) {
				var screenMetrics = (SimulatedScreenMetrics)metrics.Destination;
				switch (screenMetrics.Type) {
				case "retina3.5":
					screenSize = iPhoneStandard;
					break;
				case "retina4":
					screenSize = iPhoneLong;
					break;
				case "retina47":
					screenSize = iphone47;
					break;
				case "retina55":
					screenSize = iphone55;
					break;
				case "iPad":
					screenSize = iPad;
					renderAsPad = true;
					break;
				default:
					screenSize = GetDefaultScreenSize (model, out renderAsPad);
					break;
				}

			} else if (metrics.Destination is SimulatedFreeformSizeMetrics) {
				var freeformMetrics = (SimulatedFreeformSizeMetrics)metrics.Destination;
				var view = !(model is ProxiedViewController) ? model as ProxiedView : ((ProxiedViewController)model).View;

				// An explicit freeform size wins. Otherwise the view's frame is grown by the
				// opaque bars around it. For example, with a frame height of 600, a status bar of
				// 20, a top bar of 44 and a bottom bar of 49, none translucent: Y drops by 64
				// while the height grows by 113, to 713.
				if (!freeformMetrics.Size.IsEmpty)
					screenSize = new RectangleF (PointF.Empty, freeformMetrics.Size);
				else if (view != null) {
					screenSize = ((UIView)view.ProxiedObject).Frame.ToRectangleF ();

					float extra = 0;
					if (metrics.TopBarSet && metrics.TopBar != null && !topBarTranslucent)
						extra += (float)statusBarFrame.Height;
					if (!topBarTranslucent)
						extra += topBarSize.Height;

					screenSize.Y -= extra;

					// Legacy UI always adds the bottom bar. Otherwise it is added only when
					// opaque. It affects the height but not the Y shift.
					if (NativeExtensions.ApplicationUsesLegacyUI) {
						extra += bottomBarSize.Height;
					} else {
						if (!bottomBarTranslucent)
							extra += bottomBarSize.Height;
					}
					screenSize.Height += extra;
				}
			} else if (metrics.Destination is SimulatedSplitViewDetailSizeMetrics) {
				// When the storyboard's default metrics use a different destination, the size is
				// taken from those defaults by recursion, and the rotation is skipped because that
				// call has already applied its own orientation. The type check stops the recursion
				// from looping on the same destination.
				if (defaultMetrics != null && !(defaultMetrics.Destination is SimulatedSplitViewDetailSizeMetrics)) {
					screenSize = GetScreenSize (model, defaultMetrics, out renderAsPad).ToRectangleF ();
					shouldRotateSimulatedSize = false;
				} else {
					if (model.TargetRuntime == DeviceFamily.AppleTV)
						screenSize = appleTVDetail;
					else
						screenSize = !renderAsPad ? iPhoneLong : iPad;
				}
			} else if (metrics.Destination is SimulatedSplitViewMasterSizeMetrics) {
				if (defaultMetrics != null && !(defaultMetrics.Destination is SimulatedSplitViewMasterSizeMetrics)) {
					screenSize = GetScreenSize (model, defaultMetrics, out renderAsPad).ToRectangleF ();
					// For a pad, a master pane taken from the defaults is narrowed to a width of
					// 320 while keeping the default height.
					if (renderAsPad)
						screenSize.Width = 320;
					shouldRotateSimulatedSize = false;
				} else {
					if (model.IsTVStoryboard) {
						screenSize = appleTVMaster;
					} else {
						// Without defaults, the master pane is 320 wide, and its height depends on
						// whether a pad is being rendered: 852 for a pad, 568 otherwise.
						screenSize = new RectangleF (0, 0, 320, !renderAsPad ? 568 : 852);
					}
				}
			} else if (metrics.Destination is SimulatedModalPageSheetMetrics) {
				screenSize = iPad;
			} else if (metrics.Destination is SimulatedModalFormSheetMetrics) {
				screenSize = new RectangleF (0, 0, 540, 620);
			} else {
				// With no destination metric, a view's own frame is used when UseUIViewFrame
				// allows it. Otherwise size classes are used when the storyboard enables them, and
				// the default screen size is the last fallback.
				if (UseUIViewFrame (model)) {
					screenSize = ((UIView)model.ProxiedObject).Frame.ToRectangleF ();
				} else if (UseSizeClassFrame (model)) {
					screenSize = new RectangleF (PointF.Empty, model.CurrentSizeClass.ToSizeF (model.IsWatchKitStoryboard));
				} else {
					screenSize = GetDefaultScreenSize (model, out renderAsPad);
				}
			}
			
			if (renderFullscreenWatchKitStoryboard) {
				UIScrollView scrollView = null;
				if (viewController != null)
					scrollView = viewController.View as UIScrollView;

				if (scrollView != null) {
					// Height becomes the larger of the screen height and the scroll content plus
					// its top inset, so the whole scrolled content fits in the image.
					var idealHeight = (float)(scrollView.ContentSize.Height + scrollView.ContentInset.Top);
					screenSize.Height = Math.Max (screenSize.Height, idealHeight);
				}
			}

			if (shouldRotateSimulatedSize && !(metrics.Destination is SimulatedFreeformSizeMetrics))
				screenSize = new RectangleF (screenSize.Location.X, screenSize.Location.Y, screenSize.Height, screenSize.Width);

			return (CGRect)screenSize;
		}

		/// <summary>
		/// In a xib, a view keeps its own frame only when it has no simulated metrics. In a
		/// storyboard, any view does.
		/// </summary>
		static bool UseUIViewFrame (ProxiedUiKitObject model)
		{
			if (model.Storyboard is Xib) {
				if (!(model.ProxiedObject is UIView))
					return false;
				else
					return !model.HasSimulatedMetrics;
			} else {
				return model.ProxiedObject is UIView;
			}
		}

		static bool UseSizeClassFrame (ProxiedUiKitObject model)
		{
			return model.Storyboard != null && model.Storyboard.UseSizeClasses && !model.IsTVStoryboard;
		}

		/// <summary>
		/// Controllers get the full screen rectangle, while views get viewSize. The parent scene
		/// and the window are both sized to the full screen. The returned viewSize is what
		/// EmbedViewController expects as its frame.
		/// </summary>
		static CGRect SetDesiredFrame (ProxiedUiKitObject model, SimulatedMetricsContainer metrics, UIWindow window)
		{
			bool renderAsPad;

			var statusBarFrame = NativeExtensions.GetStatusBarFrame (UIApplication.SharedApplication);
			var screenSize = GetScreenSize (model, metrics, out renderAsPad);

			var viewSize = screenSize;
			// When running iOS6 we automatically offset the view's frame vertically if there
			// isn't a status bar. This is only done on devices for which we don't have simulated metrics
			// b/c, by default, all simulated metrics include a status bar now.
			if (NativeExtensions.ApplicationUsesLegacyUI && !metrics.TopBarSet) {
				// For example, with a 20-point status bar on a 480-point-high screen, viewSize
				// becomes Y 20 with height 460.
				viewSize.Y += statusBarFrame.Height;
				viewSize.Height -= statusBarFrame.Height;
			}

			if (model is ProxiedViewController) {
				model.SetFrame (screenSize.ToRectangleF ());
			} else {
				model.SetFrame (viewSize.ToRectangleF ());
			}

			var scene = model.Parent as Scene;
			if (scene != null) {
				scene.SetFrame (new RectangleF (scene.Frame.Location, screenSize.Size.ToSizeF ()));
			}
			window.Frame = new CGRect (window.Frame.Location, screenSize.Size);

			return viewSize;
		}

		/// <summary>
		/// Installs parsedController as the window's root, alone or inside a tab or navigation
		/// controller, then sizes the root view to viewSize. If anything throws, the error is
		/// recorded and the same embedding is retried with an error placeholder controller.
		/// </summary>
		static void EmbedViewController (ProxiedUiKitObject vcModel, CGRect viewSize, UIViewController parsedController, UITabBarController tabBarController, UINavigationController navigationController, UIWindow window)
		{
			try {
				if (parsedController is UIPageViewController)
					((UIPageViewController)parsedController).Delegate = new PageViewControllerDelegate ();
				
				// Both containers: the navigation controller becomes a tab child carrying the
				// parsed controller's tab item. The root is then given the parsed view's frame
				// before the controller is pushed without animation.
				if (navigationController != null && tabBarController != null) {
					tabBarController.AddChildViewController (navigationController);
					navigationController.TabBarItem = parsedController.TabBarItem;
					window.RootViewController = tabBarController;
					window.RootViewController.View.Frame = parsedController.View.Frame;
					navigationController.PushViewController (parsedController, false);
				} else if (tabBarController != null) {
					window.RootViewController = tabBarController;
					window.RootViewController.View.Frame = parsedController.View.Frame;

					// HACK: We don't actually make a distinction between a `UITabBarController` and a subclass of `UITabBarController`.
					// We create an instance of `UITabBarController` and use reflection to populate it's `viewControllers` ivar
					// with the result of calling the getter on the subclass (`BMXStatsViewController.ViewControllers` for example).
					// Some subclasses aren't willing to return anything unless the controller has already been loaded (through 
					// IDesignerApplication.LoadEmbeddedUserInterfaceObject). But! To truly be a container for the TabBarController we 
					// `AddChildViewController` - that calls `LoadView` on the testTabBarController which in turn calls
					// the getter on the subclass. We don't want that to happen since that is the whole point - to see if 'LoadView'
					// will load the `ViewControllers` collection from `BMXStatsViewController.ViewControllers`. So
					// for now lets just never add it as a child view controller.) 
					var tabBarItem = parsedController.TabBarItem;
					// The tab bar item is swapped for a blank one while the child is added, then
					// restored, so adding the child cannot change the original item.
					parsedController.TabBarItem = new UITabBarItem ();
					tabBarController.AddChildViewController (parsedController);
					parsedController.TabBarItem = tabBarItem;
				} else if (navigationController != null) {
					window.RootViewController = navigationController;
					window.RootViewController.View.Frame = parsedController.View.Frame;
					navigationController.PushViewController (parsedController, false);
				} else {
					var savedAutosizing = parsedController.View.AutosizesSubviews;
					var frame = parsedController.View.Frame;

					// This forces view subviews to stay set to the frame they were SetFrame()d to.
					parsedController.View.AutosizesSubviews = false;

					window.RootViewController = parsedController;

					// We need to save and restore the frame. The viewController probably messed it up.
					parsedController.View.Frame = frame;
					parsedController.View.AutosizesSubviews = savedAutosizing;
				}

				// For controller models, or views that do not have exactly one subview, the root
				// view is resized. Setting a frame one point larger first means the second
				// assignment is always a change from the current frame. A view model with a single
				// subview instead has that subview filled to viewSize.
				if (vcModel.ProxiedObject is UIViewController || parsedController.View.Subviews.Length != 1) {
					window.RootViewController.View.Frame = new CGRect (viewSize.Location, new CGSize (viewSize.Width + 1, viewSize.Height + 1));
					window.RootViewController.View.Frame = viewSize;
				} else {
					parsedController.View.Subviews [0].Frame = new CGRect (CGPoint.Empty, viewSize.Size);
				}
				
				UINavigationController navController = parsedController as UINavigationController;
				// A parsed navigation controller's bar is stretched to the full view width,
				// keeping its position and height.
				if (navController != null && navController.NavigationBar != null) {
					var frame = navController.NavigationBar.Frame;
					navController.NavigationBar.Frame = new CGRect (frame.X, frame.Y, viewSize.Width, frame.Height);
				}
			} catch (Exception ex) {
				vcModel.SetError (ex);
				EmbedViewController (vcModel, viewSize, new PlaceholderViewController (vcModel.DisplayClassName, PlaceholderStyle.Error | PlaceholderStyle.Inset | PlaceholderStyle.CenterViewController), tabBarController, navigationController, window);
			}
		}
	}
}
