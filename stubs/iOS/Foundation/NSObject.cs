// Stand-in for the iOS platform: NSObject, the base of every object the program hands around by handle.
using System;
using System.Runtime.InteropServices;
using CoreGraphics;
using ObjCRuntime;

namespace Foundation
{
	public unsafe class NSObject : INativeObject, IDisposable
	{
		// Every class answers init, inherited from NSObject; it returns the receiver.
		static readonly IntPtr init = MethodTable.Register (typeof (NSObject), "init", (IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr>) &InitImp);

		[UnmanagedCallersOnly]
		static IntPtr InitImp (IntPtr id, IntPtr sel) => id;

		public NSObject ()
		{
			Handle = Runtime.NewHandle ();
			Runtime.Register (this);
		}

		// Adopts a handle from "alloc" (Class.AllocInit); user subclasses chain to it.
		public NSObject (IntPtr handle)
		{
			Handle = handle;
			Runtime.Register (this);
		}

		public IntPtr Handle { get; private set; }

		public Class Class => new Class (GetType ());

		public virtual string Description => "<" + Class.Name + ": 0x" + Handle.ToString ("x") + ">";

		public virtual void AwakeFromNib ()
		{
		}

		public void InvokeOnMainThread (Action action)
		{
			MainThread.Invoke (action);
		}

		public bool IsEqual (NSObject other)
		{
			return Equals (other);
		}

		public nuint GetNativeHash ()
		{
			return (nuint) GetHashCode ();
		}

		public static NSObject FromObject (object value)
		{
			switch (value) {
			case null:
				return null;
			case NSObject obj:
				return obj;
			case string s:
				return new NSString (s);
			case bool b:
				return NSNumber.FromBoolean (b);
			case nfloat f:
				return NSNumber.FromDouble ((double) f);
			// Every int, long, float or double becomes a double-backed NSNumber here, whereas the
			// binding keeps integer values as integer numbers.
			case int or long or float or double:
				return NSNumber.FromDouble (Convert.ToDouble (value));
			case CGSize or CGPoint or CGRect:
				return new NSValue (value);
			default:
				throw new ArgumentException ("Cannot make an NSObject of a " + value.GetType ());
			}
		}

		public override string ToString ()
		{
			return Description;
		}

		public void Dispose ()
		{
			Dispose (true);
		}

		protected virtual void Dispose (bool disposing)
		{
			Runtime.Unregister (this);
			Handle = IntPtr.Zero;
		}
	}

	/// <summary>
	/// This pool drains nothing; on iOS, objects autoreleased inside a pool are released when it is
	/// disposed.
	/// </summary>
	public class NSAutoreleasePool : NSObject
	{
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string value)
		{
			this.value = value;
		}

		public static explicit operator NSString (string value) => value == null ? null : new NSString (value);

		public static explicit operator string (NSString value) => value?.value;

		public static bool operator == (NSString a, NSString b) => a?.value == b?.value;

		public static bool operator != (NSString a, NSString b) => !(a == b);

		public override bool Equals (object obj) => obj is NSString s && s.value == value;

		public override int GetHashCode () => value.GetHashCode ();

		public override string Description => value;
	}

	/// <summary>
	/// NSNumber and NSValue keep reference equality here, so two numbers of equal value are not
	/// IsEqual and do not match as NSDictionary keys; Foundation compares them by value.
	/// </summary>
	public class NSNumber : NSObject
	{
		internal readonly object Value;

		NSNumber (object value)
		{
			Value = value;
		}

		public static NSNumber FromBoolean (bool value) => new NSNumber (value);

		public static NSNumber FromInt32 (int value) => new NSNumber (value);

		public static NSNumber FromFloat (float value) => new NSNumber (value);

		public static NSNumber FromDouble (double value) => new NSNumber (value);

		public static implicit operator NSNumber (int value) => new NSNumber (value);

		/// <summary>
		/// A boolean prints as True or False here, while Foundation prints 1 or 0.
		/// </summary>
		public override string Description => Convert.ToString (Value, System.Globalization.CultureInfo.InvariantCulture);
	}

	public class NSValue : NSObject
	{
		internal readonly object Value;

		internal NSValue (object value)
		{
			Value = value;
		}

		public static NSValue FromCGSize (CGSize size) => new NSValue (size);

		public CGSize CGSizeValue => (CGSize) Value;

		public NSObject NonretainedObjectValue => Value as NSObject;
	}

	public class NSDate : NSObject
	{
		public double SecondsSinceReferenceDate { get; private set; }

		public static NSDate FromTimeIntervalSinceReferenceDate (double seconds) => new NSDate { SecondsSinceReferenceDate = seconds };
	}

	public class NSError : NSObject
	{
		public NSError (string description)
		{
			LocalizedDescription = description;
		}

		public string LocalizedDescription { get; }
	}

	public class NSUserDefaults : NSObject
	{
		readonly NSMutableDictionary defaults = new NSMutableDictionary ();

		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults ();

		public void RegisterDefaults (NSDictionary registration)
		{
			foreach (var pair in registration)
				defaults [(NSString) pair.Key] = pair.Value;
		}
	}

	public class NSIndexPath : NSObject
	{
		public nint Section { get; private set; }

		public nint Row { get; private set; }

		public nint Item => Row;

		public static NSIndexPath FromItemSection (nint item, nint section) => new NSIndexPath { Row = item, Section = section };

		public static NSIndexPath FromRowSection (nint row, nint section) => FromItemSection (row, section);
	}

	public enum NSDateFormatterStyle
	{
		None,
		Short,
		Medium,
		Long,
		Full,
	}
}
