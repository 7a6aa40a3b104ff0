// Stand-in for the iOS platform: UIImage and the UIGraphics image contexts. Images carry RGBA pixels
// (from a context) or only a size (a PNG read from data); AsPNG encodes the pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	public unsafe class UIImage : NSObject
	{
		// The loaders the program swizzles (ImageResourceManager): one default, looking in the app folder.
		static readonly IntPtr imageNamed = MethodTable.Register (typeof (UIImage), "imageNamed:", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &LoadImp, true);
		static readonly IntPtr imageWithContentsOfFile = MethodTable.Register (typeof (UIImage), "imageWithContentsOfFile:", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &LoadImp, true);
		static readonly IntPtr fromBundle = MethodTable.Register (typeof (UIImage), "fromBundle:", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &LoadImp, true);
		static readonly IntPtr initWithContentsOfFile = MethodTable.Register (typeof (UIImage), "initWithContentsOfFile:", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) &LoadImp);

		byte [] png;

		public UIImage (CGImage image) : this (image, 1)
		{
		}

		internal UIImage (CGImage image, nfloat scale)
		{
			CGImage = image;
			CurrentScale = scale;
		}

		public CGImage CGImage { get; }

		public nfloat CurrentScale { get; }

		public CGSize Size => new CGSize (CGImage.Width / CurrentScale, CGImage.Height / CurrentScale);

		[UnmanagedCallersOnly]
		static IntPtr LoadImp (IntPtr id, IntPtr sel, IntPtr name)
		{
			return MethodTable.Catch (() => {
				var path = Path.Combine (AppContext.BaseDirectory, Runtime.GetNSObject (name).ToString ());
				path = File.Exists (path) || Path.HasExtension (path) ? path : path + ".png";
				return File.Exists (path) ? LoadFromData (NSData.FromArray (File.ReadAllBytes (path)))?.Handle ?? IntPtr.Zero : IntPtr.Zero;
			});
		}

		static UIImage Load (IntPtr sel, string name)
		{
			using (var s = new NSString (name)) {
				var handle = ((delegate* unmanaged<IntPtr, IntPtr, IntPtr, IntPtr>) MethodTable.Lookup (typeof (UIImage), sel)) (new Class (typeof (UIImage)).Handle, sel, s.Handle);
				MethodTable.Rethrow ();
				return Runtime.GetNSObject<UIImage> (handle);
			}
		}

		[Export ("imageNamed:")]
		public static UIImage FromBundle (string name) => Load (imageNamed, name);

		[Export ("imageWithContentsOfFile:")]
		public static UIImage FromFile (string filename) => Load (imageWithContentsOfFile, filename);

		// Knows PNG data only, and reads just its size (IHDR).
		public static UIImage LoadFromData (NSData data)
		{
			var b = data.Content;
			if (b.Length < 24 || b [0] != 0x89 || b [1] != 'P' || b [2] != 'N' || b [3] != 'G')
				return null;
			int width = b [16] << 24 | b [17] << 16 | b [18] << 8 | b [19], height = b [20] << 24 | b [21] << 16 | b [22] << 8 | b [23];
			return new UIImage (new CGImage (width, height, null)) { png = b };
		}

		/// <summary>
		/// Gives a blank image of the rounded size without the source pixels, while Xamarin.iOS
		/// redraws the image at the new size.
		/// </summary>
		public UIImage Scale (CGSize newSize)
		{
			return new UIImage (new CGImage ((int) Math.Round ((double) newSize.Width), (int) Math.Round ((double) newSize.Height), null));
		}

		public NSData AsPNG ()
		{
			// An image read from data gives back its bytes as they came, where UIKit encodes the
			// bitmap afresh.
			return NSData.FromArray (png ?? EncodePng (CGImage.Width, CGImage.Height, CGImage.Pixels ?? new byte [CGImage.Width * CGImage.Height * 4]));
		}

		static byte [] EncodePng (int width, int height, byte [] rgba)
		{
			var output = new MemoryStream ();
			output.Write (new byte [] { 0x89, (byte) 'P', (byte) 'N', (byte) 'G', 13, 10, 26, 10 });
			var header = new MemoryStream ();
			header.Write (BigEndian (width));
			header.Write (BigEndian (height));
			header.Write (new byte [] { 8, 6, 0, 0, 0 });
			WriteChunk (output, "IHDR", header.ToArray ());
			var idat = new MemoryStream ();
			using (var z = new ZLibStream (idat, CompressionLevel.Fastest, true)) {
				for (int y = 0; y < height; y++) {
					z.WriteByte (0);
					z.Write (rgba, y * width * 4, width * 4);
				}
			}
			WriteChunk (output, "IDAT", idat.ToArray ());
			WriteChunk (output, "IEND", new byte [0]);
			return output.ToArray ();
		}

		static byte [] BigEndian (int value) => new [] { (byte) (value >> 24), (byte) (value >> 16), (byte) (value >> 8), (byte) value };

		static void WriteChunk (Stream output, string type, byte [] data)
		{
			var chunk = new byte [data.Length + 4];
			for (int i = 0; i < 4; i++)
				chunk [i] = (byte) type [i];
			data.CopyTo (chunk, 4);
			uint crc = 0xffffffff;
			foreach (var b in chunk) {
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc >> 1) ^ (0xedb88320 & (uint) -(int) (crc & 1));
			}
			output.Write (BigEndian (data.Length));
			output.Write (chunk);
			output.Write (BigEndian ((int) ~crc));
		}
	}

	public static class UIGraphics
	{
		[ThreadStatic]
		static Stack<CGContext> contexts;

		public static CGContext GetCurrentContext () => contexts?.Count > 0 ? contexts.Peek () : null;

		public static void BeginImageContextWithOptions (CGSize size, bool opaque, nfloat scale)
		{
			(contexts ??= new Stack<CGContext> ()).Push (new CGContext (size, scale, opaque));
		}

		public static UIImage GetImageFromCurrentImageContext ()
		{
			var context = GetCurrentContext ();
			return context == null ? null : new UIImage (context.ToImage (), context.Scale);
		}

		/// <summary>
		/// With no open context this throws here, unlike UIKit, which only logs.
		/// </summary>
		public static void EndImageContext () => contexts.Pop ();
	}
}
