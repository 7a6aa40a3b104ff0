// Stand-in for the iOS platform: CoreGraphics geometry value types (points, sizes, rectangles in nfloat).
using System;
using System.Drawing;

namespace CoreGraphics
{
	public struct CGPoint
	{
		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }

		public static bool operator == (CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
		public static bool operator != (CGPoint a, CGPoint b) => !(a == b);
		public override bool Equals (object obj) => obj is CGPoint p && p == this;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize
	{
		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public bool IsEmpty => Width == 0 && Height == 0;

		public static implicit operator CGSize (SizeF size) => new CGSize (size.Width, size.Height);

		public static bool operator == (CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGSize a, CGSize b) => !(a == b);
		public override bool Equals (object obj) => obj is CGSize s && s == this;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect
	{
		public static readonly CGRect Empty;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height)
		{
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;

		public CGPoint Location => new CGPoint (X, Y);
		public CGSize Size => new CGSize (Width, Height);

		public bool IsEmpty => Width <= 0 || Height <= 0;

		public void Inflate (nfloat dx, nfloat dy)
		{
			X -= dx;
			Y -= dy;
			Width += dx * 2;
			Height += dy * 2;
		}

		public CGRect Inset (nfloat dx, nfloat dy) => new CGRect (X + dx, Y + dy, Width - dx * 2, Height - dy * 2);

		public static implicit operator CGRect (RectangleF rect) => new CGRect (rect.X, rect.Y, rect.Width, rect.Height);

		public static bool operator == (CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
		public static bool operator != (CGRect a, CGRect b) => !(a == b);
		public override bool Equals (object obj) => obj is CGRect r && r == this;
		public override int GetHashCode () => HashCode.Combine (Location, Size);
		public override string ToString () => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}
}
