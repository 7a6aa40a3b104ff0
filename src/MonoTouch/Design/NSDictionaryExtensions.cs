/*
 * Edits a mutable NSDictionary by string key. It can swap a stored string for the image a
 * converter makes from it, or add a value only when the key is absent.
 */
using System;
using Foundation;
using UIKit;

namespace MonoTouch.Design
{
	public static class NSDictionaryExtensions
	{
		public static void TryConvertImage (this NSMutableDictionary self, string key, Func<NSString,UIImage> converter)
		{
			var nsKey = (NSString)key;
			UIImage img = null;

			var src = (NSString)self [nsKey];
			if (src != null)
				img = converter (src);

			// If the source is missing or the converter returns null, the key is removed.
			if (img == null)
				self.Remove (nsKey);
			else
				self [nsKey] = img;
		}

		public static void TrySetValue (this NSMutableDictionary self, string key, NSObject value)
		{
			var nsKey = (NSString)key;
			if (!self.ContainsKey (nsKey)) {
				self [nsKey] = value;
			}
		}
	}
}
