// Stand-in for the iOS platform: the Objective-C binding attributes and availability information.
using System;

namespace ObjCRuntime
{
	public enum PlatformName
	{
		iOS,
		WatchOS,
		TvOS,
	}

	[Flags]
	public enum PlatformArchitecture
	{
		None = 0x00,
		Arch32 = 0x01,
		Arch64 = 0x02,
	}

	public enum AvailabilityKind
	{
		Introduced,
		Deprecated,
		Obsoleted,
		Unavailable,
	}

	[AttributeUsage (AttributeTargets.All, AllowMultiple = true)]
	public abstract class AvailabilityBaseAttribute : Attribute
	{
		protected AvailabilityBaseAttribute (AvailabilityKind kind, PlatformName platform, Version version, PlatformArchitecture architecture)
		{
			AvailabilityKind = kind;
			Platform = platform;
			Version = version;
			Architecture = architecture;
		}

		public AvailabilityKind AvailabilityKind { get; }
		public PlatformName Platform { get; }
		public Version Version { get; }
		public PlatformArchitecture Architecture { get; }
	}

	public sealed class IntroducedAttribute : AvailabilityBaseAttribute
	{
		public IntroducedAttribute (PlatformName platform, int majorVersion, int minorVersion)
			: base (AvailabilityKind.Introduced, platform, new Version (majorVersion, minorVersion), PlatformArchitecture.None)
		{
		}
	}
}

namespace Foundation
{
	// Names the Objective-C selector of a member; MessagingCompat dispatches to the stand-in member carrying it.
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute ()
		{
		}

		public ExportAttribute (string selector)
		{
			Selector = selector;
		}

		public string Selector { get; set; }
	}

	// Names the Objective-C class of a type (else the class takes the type's name).
	[AttributeUsage (AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute ()
		{
		}

		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public bool SkipRegistration { get; set; }
	}
}
