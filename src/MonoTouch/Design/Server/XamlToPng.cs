/*
 * Renders XAML to PNG bytes, one image per requested size, through one lazily created iOS loader
 * and one shared window. Each size reloads the XAML, sizes the renderer in the window and lays out
 * the Forms page. It then snapshots the native view. Loader exceptions of the known types
 * propagate unchanged; any other load failure is wrapped in LoadXamlException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;

using UIKit;
using System.Linq;
using CyneBex;

namespace MonoTouch.Design.Server
{
	public static class XamlToPng
	{
		static XamarinFormsLoader loader;
		static UIWindow window;

		/// <summary>
		/// Init runs once, right after the first construction; the constructor itself may throw
		/// XamarinFormsTooOldException.
		/// </summary>
		static XamarinFormsLoader Loader {
			get {
				if (loader == null) {
					loader = new XamarinFormsLoaderiOS ();
					loader.Init ();
				}
				return loader;
			}
		}

		static UIWindow Window {
			get {
				if (window == null)
					window = new UIWindow ();
				return window;
			}
		}

		/// <summary>
		/// Does nothing until a render has created the loader.
		/// </summary>
		public static void RefreshXamarinFormsRegistrar ()
		{
			if (loader == null)
				return;
			
			loader.Registrar_RegisterAll ();
		}

		public static List<byte []> RenderXamls (XamlRenderContext context)
		{
			var result = new List<byte []> ();

			foreach (var size in context.Sizes)
				result.Add (RenderOneXaml (context, size));

			return result;
		}

		static byte [] RenderOneXaml (XamlRenderContext context, CGSize size)
		{
			object view, renderer;
			try {
				var vr = Loader.LoadFromXaml (context);
				view = vr.View;
				renderer = vr.Renderer;
			} catch (UnsupportedTypeException) {
				throw;
			} catch (XamarinFormsTooOldException) {
				throw;
			} catch (XamarinFormsInvalidXamlException) {
				throw;
			} catch (XamarinFormsDefaultConstructorNotFoundException) {
				throw;
			} catch (XamarinFormsBaseClassNotFoundException) {
				throw;
			} catch (Exception e) {
				throw new XamlViewer.LoadXamlException (e);
			}

			// Uses the field directly; the Loader access above has already set it.
			var nativeView = (UIView)loader.GetNativeView (renderer);
			if (nativeView == null) {
				var error = "Unable to get the native view from page renderer";
				LoggingService.LogError (error);
				throw new Exception (error);
			}

			// An empty size skips window sizing, though Layout below still receives that size.
			if (!size.IsEmpty) {
				var xfRenderer = renderer as UIViewController;
				if (xfRenderer != null) {
					Window.Hidden = false;
					Window.RootViewController = xfRenderer;


					xfRenderer.View.Window.Frame = new CGRect (1000, 1000, size.Width, size.Height);
					xfRenderer.View.Frame = new CGRect (0, 0, size.Width, size.Height);
				} else {
					var renderUIView = renderer as UIView;
					if (renderUIView != null) {
						Window.RootViewController = new UIViewController { View = renderUIView };
					}
					nativeView.Window.Frame = new CGRect (0, 0, size.Width, size.Height);
					nativeView.Frame = new CGRect (nativeView.Frame.X, nativeView.Frame.Y, size.Width, size.Height);
				}
			}

			loader.Layout (view, size.Width, size.Height);

			var data = RenderUIView (nativeView);

			// The bytes are copied into a managed array before the NSData is disposed.
			byte [] bytes = new byte [data.Length];
			try {
				Marshal.Copy (data.Bytes, bytes, 0, (int)data.Length);
			} finally {
				data.Dispose ();
			}

			return bytes;
		}

		static NSData RenderUIView (UIView view)
		{
			NSData data = null;

			try {
				// Opaque context at Renderer.ScaleFactor, e.g. 320×568 bounds at scale 2 yield a
				// 640×1136 pixel image.
				UIGraphics.BeginImageContextWithOptions (view.Bounds.Size, true, Renderer.ScaleFactor);

				view.DrawViewHierarchy (view.Bounds, true);

				using (UIImage image = UIGraphics.GetImageFromCurrentImageContext ()) {
					if (image != null) {
						data = image.AsPNG ();
					}
				}

				if (data == null) {
					var error = "Unable to get Image from current context.";
					LoggingService.LogError (error);
					throw new Exception (error);
				}
			} finally {
				// Runs even when drawing or encoding throws, so the image context is always
				// closed.
				UIGraphics.EndImageContext ();
			}

			return data;
		}
	}
}
