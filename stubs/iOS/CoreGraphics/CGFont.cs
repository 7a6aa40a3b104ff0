// Stand-in for the iOS platform: CoreGraphics fonts. A font is read from a TrueType/OpenType file's
// `name` table (family, full and PostScript names); nothing else of it is used.
using System;
using System.Text;
using ObjCRuntime;

namespace CoreGraphics
{
	public class CGDataProvider : INativeObject
	{
		internal readonly byte [] Data;

		public CGDataProvider (byte [] buffer, int offset, int count)
		{
			Data = new byte [count];
			Array.Copy (buffer, offset, Data, 0, count);
		}

		public IntPtr Handle { get; } = Runtime.NewHandle ();
	}

	public class CGFont : INativeObject
	{
		CGFont ()
		{
		}

		public IntPtr Handle { get; } = Runtime.NewHandle ();

		internal string FamilyName { get; private set; }

		public string FullName { get; private set; }

		public string PostScriptName { get; private set; }

		// Null when the data is no font with a name table.
		public static CGFont CreateFromProvider (CGDataProvider provider)
		{
			var d = provider.Data;
			int U16 (int at) => d [at] << 8 | d [at + 1];
			int U32 (int at) => U16 (at) << 16 | U16 (at + 2);
			if (d.Length < 12)
				return null;
			for (int t = 0; t < U16 (4); t++) {
				int record = 12 + 16 * t;
				if (record + 16 > d.Length)
					return null;
				if (Encoding.ASCII.GetString (d, record, 4) != "name")
					continue;
				int table = U32 (record + 8), strings = table + U16 (table + 4);
				var font = new CGFont ();
				// Windows/Unicode names (UTF-16BE, US English first) win over Macintosh ones.
				for (int pass = 0; pass < 3; pass++) {
					for (int n = 0; n < U16 (table + 2); n++) {
						int r = table + 6 + 12 * n, platform = U16 (r), language = U16 (r + 4), id = U16 (r + 6);
						bool wide = platform == 0 || platform == 3;
						if (pass == 0 ? platform != 3 || language != 0x409 : pass == 1 ? !wide : platform != 1)
							continue;
						var name = (wide ? Encoding.BigEndianUnicode : Encoding.Latin1).GetString (d, strings + U16 (r + 10), U16 (r + 8));
						if (id == 1)
							font.FamilyName ??= name;
						else if (id == 4)
							font.FullName ??= name;
						else if (id == 6)
							font.PostScriptName ??= name;
					}
				}
				return font.PostScriptName == null ? null : font;
			}
			return null;
		}
	}
}
