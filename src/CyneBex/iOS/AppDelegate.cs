/*
 * Starts the preview command listener at launch and shows an empty full-screen window with a blank
 * root view controller. Any unhandled managed exception is logged and then ends the process
 * through the C library exit call with status 0.
 */
using System;
using System.Runtime.InteropServices;

using ObjCRuntime;
using Foundation;
using UIKit;

using MonoTouch.Design;
using MonoTouch.Design.Server;

namespace CyneBex.iOS
{
	[Register ("AppDelegate")]
	public class AppDelegate : UIApplicationDelegate
	{
		CommandListener listener;

		[DllImport ("libc")]
        private static extern int exit (int code);

		public override UIWindow Window {
			get;
			set;
		}

		public AppDelegate ()
		{
		}

		public override bool FinishedLaunching (UIApplication application, NSDictionary launchOptions)
		{
			// The handler is hooked before the listener starts, so exceptions raised while it runs
			// are also logged.
			RegisterUnhandledException ();

			listener = CommandListener.Create ();
			listener.Listen ();

			Window = new UIWindow (UIScreen.MainScreen.Bounds) {
                RootViewController = new UIViewController ()
            };

			Window.MakeKeyAndVisible ();

			return true;
		}

		void RegisterUnhandledException()
		{
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			LoggingService.LogError ("CurrentDomain.UnhandledException {0}", e.ExceptionObject);
			exit (0);
		}
	}
}
