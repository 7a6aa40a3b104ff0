// Stand-in for the iOS platform: the application, its windows and the device it runs on (an iPhone on
// iOS 12.0 with a 320x568-point screen; these constants live here and nowhere else).
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	public class UIScreen : NSObject
	{
		public static UIScreen MainScreen { get; } = new UIScreen ();

		public CGRect Bounds => new CGRect (0, 0, 320, 568);
	}

	public class UIDevice : NSObject
	{
		public static UIDevice CurrentDevice { get; } = new UIDevice ();

		public string SystemName => "iOS";

		public string SystemVersion => "12.0";

		public UIUserInterfaceIdiom UserInterfaceIdiom => UIUserInterfaceIdiom.Phone;

		public bool CheckSystemVersion (int major, int minor)
		{
			return Version.Parse (SystemVersion) >= new Version (major, minor);
		}
	}

	[Register ("UIWindow")]
	public class UIWindow : UIView
	{
		UIViewController rootViewController;

		// A window is hidden until it is made visible.
		public UIWindow ()
		{
			Hidden = true;
		}

		public UIWindow (CGRect frame) : base (frame)
		{
			Hidden = true;
		}

		// The root controller's view fills the window.
		public UIViewController RootViewController {
			get { return rootViewController; }
			set {
				if (rootViewController?.View.Superview == this)
					rootViewController.View.RemoveFromSuperview ();
				rootViewController = value;
				if (value != null) {
					value.View.Frame = Bounds;
					AddSubview (value.View);
				}
			}
		}

		public void MakeKeyAndVisible ()
		{
			UIApplication.SharedApplication.KeyWindow = this;
			Hidden = false;
		}
	}

	public class UIApplicationDelegate : NSObject
	{
		public virtual UIWindow Window { get; set; }

		public virtual bool FinishedLaunching (UIApplication application, NSDictionary launchOptions)
		{
			return true;
		}
	}

	public class UIApplication : NSObject
	{
		public static UIApplication SharedApplication { get; } = new UIApplication ();

		public UIWindow KeyWindow { get; internal set; }

		public CGRect StatusBarFrame => new CGRect (0, 0, UIScreen.MainScreen.Bounds.Width, 20);

		// Creates the delegate registered under the name, launches it, and runs the main thread's queue
		// (where awaits on the main thread continue, as on iOS) until the process ends.
		public static void Main (string [] args, string principalClassName, string delegateClassName)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies ().SelectMany (a => a.GetTypes ())
				.First (t => t.GetCustomAttribute<RegisterAttribute> (false)?.Name == delegateClassName);
			SynchronizationContext.SetSynchronizationContext (new MainThreadContext ());
			((UIApplicationDelegate) Activator.CreateInstance (type)).FinishedLaunching (SharedApplication, null);
			MainThread.Run ();
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			public override void Post (SendOrPostCallback d, object state)
			{
				MainThread.Post (() => d (state));
			}

			public override void Send (SendOrPostCallback d, object state)
			{
				MainThread.Invoke (() => d (state));
			}

			public override SynchronizationContext CreateCopy () => this;
		}
	}
}
