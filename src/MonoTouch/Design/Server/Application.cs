/*
 * Reads VIEW_AS case-insensitively, adjusts the setup for that layout, then starts UIKit with the
 * AppDelegate class.
 */
using System;

using UIKit;
using Foundation;
using MonoTouch.Design;
using Xamarin.Designer;
using MonoTouch.Design.Server;
using ObjCRuntime;

namespace MonoTouch.Design.Server
{
	public static class Application
	{
		static void Main (string[] args)
		{
			ViewAs viewAs;
			// A missing or unparseable value leaves viewAs at the enum's default value.
			Enum.TryParse (Environment.GetEnvironmentVariable ("VIEW_AS"), true, out viewAs);
			switch (viewAs) {
			case ViewAs.iPhone5:
				NativeExtensions.ApplicationUsesLegacyUI = true;
				break;
			case ViewAs.Watch:
				Dlfcn.dlopen ("/System/Library/PrivateFrameworks/CarouselUIServices.framework/CarouselUIServices", 0);
				break;
			}

			UIApplication.Main (args, null, "AppDelegate");
		}
	}	
}
