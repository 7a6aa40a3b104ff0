/*
 * Decides whether an API is usable on a platform from its availability attributes, and maps a
 * platform name to the designer's device family. The reflection overloads collect inherited
 * availability attributes and pass them to the attribute-list check. The host overloads use
 * PlatformInfo.Host as the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace TouchUnit.Bindings
{
	public static class PlatformNameExtensions
	{
		public static MonoTouch.Design.DeviceFamily ToDeviceFamily (this PlatformName name)
		{
			switch (name) {

			case PlatformName.TvOS:
				return MonoTouch.Design.DeviceFamily.AppleTV;
			case PlatformName.iOS:
				return MonoTouch.Design.DeviceFamily.iPhoneAndIPad;
			case PlatformName.WatchOS:
				return MonoTouch.Design.DeviceFamily.AppleWatch;
			default:
				throw new NotSupportedException (string.Format ("We don't support {0}", name));
			}
		}
	}

	public static class AvailabilityExtensions
	{
		public static bool IsAvailableOnHostPlatform (this ICustomAttributeProvider attributeProvider)
		{
			return attributeProvider.IsAvailable(PlatformInfo.Host);
		}

		public static bool IsAvailable (this ICustomAttributeProvider attributeProvider, PlatformInfo targetPlatform)
		{
			var availabilityAttributes = attributeProvider.GetCustomAttributes (true).OfType<AvailabilityBaseAttribute> ();

			return availabilityAttributes.IsAvailable(targetPlatform);
		}

		public static bool IsAvailableOnHostPlatform (this IEnumerable<AvailabilityBaseAttribute> attributes)
		{
			return attributes.IsAvailable (PlatformInfo.Host);
		}

		/// <summary>
		/// Starts as available and can only narrow. Attributes for other platforms are skipped, and
		/// an empty list yields true. For example, Introduced 9.0 with a host at 8.4 gives false,
		/// and Deprecated 10.0 with a host at 10.0 also gives false.
		/// </summary>
		public static bool IsAvailable (this IEnumerable<AvailabilityBaseAttribute> attributes, PlatformInfo targetPlatform)
		{
			bool available = true;

			foreach(var avAttr in attributes)
			{
				if(avAttr.Platform != targetPlatform.Name)
					continue;

				switch (avAttr.AvailabilityKind) {

				case AvailabilityKind.Introduced:
					if (avAttr.Version != null)
						available &= targetPlatform.Version >= avAttr.Version;

					// None and 255 skip the architecture check. Otherwise the target's
					// architecture must be among the attribute's flags.
					if (avAttr.Architecture != PlatformArchitecture.None && (int)avAttr.Architecture != 255)
						available &= avAttr.Architecture.HasFlag (targetPlatform.Architecture);
					break;

				case AvailabilityKind.Deprecated: 
				case AvailabilityKind.Obsoleted: 
					if (avAttr.Version != null)
						available &= targetPlatform.Version < avAttr.Version;
					break;

				case AvailabilityKind.Unavailable:
					available = false;
					break;
				}


				// Once the result is false nothing can restore it, so the remaining attributes are
				// skipped.
				if (!available)
					break;
			}

			return available;
		}
	}
}
