/*
 * The platform the program runs on, as the availability checks compare it: its name, version and
 * architecture, read from the device.
 */
using System;
using ObjCRuntime;
using UIKit;

namespace TouchUnit.Bindings
{
	public class PlatformInfo
	{
		public static PlatformInfo Host { get; } = GetHost ();

		public PlatformName Name { get; private set; }
		public Version Version { get; private set; }
		public PlatformArchitecture Architecture { get; private set; }

		static PlatformInfo GetHost ()
		{
			var device = UIDevice.CurrentDevice;
			var system = device.SystemName.ToLowerInvariant ();
			return new PlatformInfo {
				Name = system.Contains ("tv") ? PlatformName.TvOS : system.Contains ("watch") ? PlatformName.WatchOS : PlatformName.iOS,
				Version = Version.Parse (device.SystemVersion),
				Architecture = Environment.Is64BitProcess ? PlatformArchitecture.Arch64 : PlatformArchitecture.Arch32
			};
		}
	}
}
