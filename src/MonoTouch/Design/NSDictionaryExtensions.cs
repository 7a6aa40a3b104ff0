using System;
using Foundation;
using UIKit;

namespace MonoTouch.Design
{
	public static class NSDictionaryExtensions
	{
		public static void TryConvertImage (this NSMutableDictionary self, string key, Func<NSString,UIImage> converter)
		{
			var inKey = (NSString)key;
			UIImage img = null;

			var src = (NSString)self [inKey];
			if (src != null)
				img = converter (src);

			if (img == null)
				self.Remove (inKey);
			else
				self [inKey] = img;
		}

		public static void TrySetValue (this NSMutableDictionary self, string key, NSObject value)
		{
			var skey = (NSString)key;
			if (!self.ContainsKey (skey)) {
				self [skey] = value;
			}
		}
	}
}
