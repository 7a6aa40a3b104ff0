/*
 * What the IDE learns about a new session: its id, the iOS and Xcode versions, the fonts, the
 * locales, the predefined colours and the loaded assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

using UIKit;

namespace MonoTouch.Design.Server {
	[Serializable]
	public class DesignSession {
		public DesignSession (string id)
		{
			Id = id;
		}

		public string Id { get; private set; }
		public Version IosVersion { get; set; }
		public Version XcodeVersion { get; set; }
		public FontLibrary FontLibrary { get; set; }
		public SerializableDictionary<string> LocaleRegistry { get; set; }
		public PredefinedColor[] DefaultPredefinedColors { get; set; }
		public string[] LoadedAssemblies { get; set; }

		/// <summary>
		/// Reads CFBundleShortVersionString from the Xcode bundle's version.plist, and throws when
		/// the file or the version is missing or malformed.
		/// </summary>
		public static Version ReadXcodeVersion (string xcodeAppRoot)
		{
			var plist = XDocument.Load (Path.Combine (xcodeAppRoot, "Contents", "version.plist"));
			var key = plist.Descendants ("key").First (k => k.Value == "CFBundleShortVersionString");
			return Version.Parse (key.ElementsAfterSelf ().First ().Value);
		}
	}

	[Serializable]
	public class FontLibrary {
		public SystemFontInfo[] SystemFonts { get; set; }
		public FontInfo[] UserFonts { get; set; } = new FontInfo [0];

		[Serializable]
		public class FontInfo {
			public string FontFamily { get; set; }
			public string[] AvailableStyles { get; set; }
		}

		[Serializable]
		public class SystemFontInfo {
			public string Name { get; set; }
			public string FontFamily { get; set; }
			public string[] FontStyles { get; set; }
			public DeviceFamily[] SupportedDevices { get; set; }
		}
	}

	[Serializable]
	public class PredefinedColor {
		public string Identifier { get; private set; }
		public string Name { get; private set; }
		public string Color { get; private set; }

		public static PredefinedColor New (string identifier, string name, string color)
		{
			return new PredefinedColor { Identifier = identifier, Name = name, Color = color };
		}
	}

	[Serializable]
	public class SerializableDictionary<T> : Dictionary<string, T> {
		public SerializableDictionary ()
		{
		}

		protected SerializableDictionary (SerializationInfo info, StreamingContext context) : base (info, context)
		{
		}
	}

	public static class ColorExtensions {
		/// <summary>
		/// Writes the colour as "#aarrggbb". With convertToDeviceColor the colour is first taken
		/// as its device RGB components, so a named system colour also gives its value.
		/// </summary>
		public static string ColorToString (this UIColor color, bool convertToDeviceColor)
		{
			if (convertToDeviceColor) {
				nfloat r, g, b, a;
				color.GetRGBA (out r, out g, out b, out a);
				color = UIColor.FromRGBA (r, g, b, a);
			}
			return UIColorConverter.ColorToString (color, forceAlpha: true);
		}
	}
}
