// Stand-in for the iOS platform: Foundation collections (dictionaries keyed by NSObject, arrays).
using System;
using System.Collections;
using System.Collections.Generic;
using ObjCRuntime;

namespace Foundation
{
	public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		// Keys compare by IsEqual (NSString by value), as Foundation's do.
		internal readonly Dictionary<NSObject, NSObject> Items = new Dictionary<NSObject, NSObject> ();

		public NSDictionary ()
		{
		}

		public static NSDictionary FromObjectAndKey (NSObject value, NSObject key)
		{
			return FromObjectsAndKeys (new [] { value }, new [] { key });
		}

		public static NSDictionary FromObjectsAndKeys (NSObject [] objects, NSObject [] keys)
		{
			var dict = new NSDictionary ();
			for (int i = 0; i < keys.Length; i++)
				dict.Items [keys [i]] = objects [i];
			return dict;
		}

		public nuint Count => (nuint) Items.Count;

		/// <summary>
		/// Both indexers can store a value here, whereas Foundation's NSDictionary cannot be
		/// changed once it is made.
		/// </summary>
		public NSObject this [NSString key] {
			get {
				Items.TryGetValue (key, out var value);
				return value;
			}
			set { Items [key] = value; }
		}

		public NSObject this [string key] {
			get { return this [new NSString (key)]; }
			set { this [new NSString (key)] = value; }
		}

		public bool ContainsKey (NSObject key) => Items.ContainsKey (key);

		public bool TryGetValue (NSObject key, out NSObject value) => Items.TryGetValue (key, out value);

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () => Items.GetEnumerator ();

		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary ()
		{
		}

		public NSMutableDictionary (NSDictionary other)
		{
			foreach (var pair in other)
				Items [pair.Key] = pair.Value;
		}

		public bool Remove (NSObject key) => Items.Remove (key);
	}

	public class NSArray : NSObject
	{
		internal readonly List<NSObject> Items = new List<NSObject> ();

		public static NSArray FromNSObjects (params NSObject [] items)
		{
			var array = new NSArray ();
			array.Items.AddRange (items);
			return array;
		}

		public nuint Count => (nuint) Items.Count;

		public T GetItem<T> (nuint index) where T : NSObject => (T) Items [(int) index];

		public IntPtr ValueAt (nuint index) => Items [(int) index]?.Handle ?? IntPtr.Zero;
	}

	public class NSMutableArray : NSArray
	{
		public void Add (NSObject item) => Items.Add (item);
	}

	public class NSData : NSObject
	{
		internal readonly byte [] Content;
		IntPtr bytes;

		NSData (byte [] content)
		{
			Content = content;
		}

		public static NSData FromArray (byte [] buffer) => new NSData ((byte []) buffer.Clone ());

		public static NSData FromString (string s) => new NSData (System.Text.Encoding.UTF8.GetBytes (s));

		public static NSData FromStream (System.IO.Stream stream)
		{
			var memory = new System.IO.MemoryStream ();
			stream.CopyTo (memory);
			return new NSData (memory.ToArray ());
		}

		public nuint Length => (nuint) Content.Length;

		// The content copied to unmanaged memory on first use, freed on Dispose.
		public IntPtr Bytes {
			get {
				if (bytes == IntPtr.Zero) {
					bytes = System.Runtime.InteropServices.Marshal.AllocHGlobal (Math.Max (Content.Length, 1));
					System.Runtime.InteropServices.Marshal.Copy (Content, 0, bytes, Content.Length);
				}
				return bytes;
			}
		}

		protected override void Dispose (bool disposing)
		{
			System.Runtime.InteropServices.Marshal.FreeHGlobal (bytes);
			bytes = IntPtr.Zero;
			base.Dispose (disposing);
		}
	}

	public class NSLocale : NSObject
	{
		public NSLocale (string identifier)
		{
			LocaleIdentifier = identifier;
		}

		public string LocaleIdentifier { get; }

		public static NSLocale SystemLocale { get; } = new NSLocale ("");

		public static string [] AvailableLocaleIdentifiers {
			get {
				var cultures = System.Globalization.CultureInfo.GetCultures (System.Globalization.CultureTypes.AllCultures);
				return Array.ConvertAll (Array.FindAll (cultures, c => c.Name != ""), c => c.Name.Replace ('-', '_'));
			}
		}

		public string GetIdentifierDisplayName (string identifier)
		{
			// The name is always the English one from .NET's culture data, whereas Foundation
			// gives it in the language of the receiving locale.
			return System.Globalization.CultureInfo.GetCultureInfo (identifier.Replace ('_', '-')).EnglishName;
		}
	}

	public class NSTimeZone : NSObject
	{
		readonly string name;

		/// <summary>
		/// The data is ignored, so this zone holds only its name, unlike Foundation, which builds
		/// the zone's rules from the data.
		/// </summary>
		public NSTimeZone (string name, NSData data)
		{
			this.name = name;
		}
	}

	public class NSAttributedString : NSObject
	{
		internal string Value;
		internal NSDictionary Attributes;

		public NSAttributedString ()
		{
		}

		public NSAttributedString (string text, NSDictionary attributes)
		{
			Value = text;
			Attributes = attributes;
		}

		public override string Description => Value;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString ()
		{
			Value = "";
		}

		public void Append (NSAttributedString other)
		{
			// Only the text is appended and the other string's attributes are dropped, which
			// Foundation would keep.
			Value += other.Value;
		}
	}
}
