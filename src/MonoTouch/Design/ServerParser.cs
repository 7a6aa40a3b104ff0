/*
 * Device-side base parser. It exposes OS version checks and OS family flags from the device's
 * system name. Any element, attribute or other node the parser cannot handle becomes a
 * NotSupportedException naming it.
 */
using System;
using System.Linq;
using UIKit;

namespace MonoTouch.Design
{
	public abstract class ServerParser : Parser
	{
		/// <summary>
		/// Lowercased once when the type initializes, e.g. "iPhone OS" becomes "iphone os", which
		/// IsIOS matches.
		/// </summary>
		static readonly string LoweredSystemName = UIDevice.CurrentDevice.SystemName.ToLower ();

		public static bool AtLeastiOS7 { get { return UIDevice.CurrentDevice.CheckSystemVersion (7, 0); } }
		public static bool AtLeastiOS8 { get { return UIDevice.CurrentDevice.CheckSystemVersion (8, 0); } }
		public static bool AtLeastiOS82 { get { return UIDevice.CurrentDevice.CheckSystemVersion (8, 2); } }
		public static bool AtLeastiOS83 { get { return UIDevice.CurrentDevice.CheckSystemVersion (8, 3); } }
		public static bool AtLeastiOS9 { get { return UIDevice.CurrentDevice.CheckSystemVersion (9, 0); } }
		public static bool AtLeastiOS10 { get { return UIDevice.CurrentDevice.CheckSystemVersion (10, 0); } }

		public static bool IsIOS => LoweredSystemName.Contains ("iphone") || LoweredSystemName.Contains ("ios");
		public static bool IsTVOS => LoweredSystemName.Contains ("tv");
		public static bool IsWatchOS => LoweredSystemName.Contains ("watch");

		protected override void ParseUnknownElement (ParseContext context)
		{
			if (context.AsXElement != null)
				throw new NotSupportedException (string.Format ("Could not parse element '{0}'", context.AsXElement.Name.LocalName));

			if (context.AsXAttribute != null)
				throw new NotSupportedException (string.Format ("Could not parse attribute '{0}'", context.AsXAttribute.Name.LocalName));

			// Reached when the node is neither element nor attribute; the whole node is printed on
			// a new line.
			throw new NotSupportedException (string.Format ("Could not parse: {0}{1}", Environment.NewLine, context.XObject));
		}
	}
}
