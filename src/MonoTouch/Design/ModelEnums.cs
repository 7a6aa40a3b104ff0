using System;
using System.Drawing;

namespace MonoTouch.Design
{
	public enum DeviceFamily
	{
		iPhone,
		iPad,
		iPhoneAndIPad,
		AppleTV,
		WatchKit,
		AppleWatch,
	}

	// Width class, then height class, each any / compact / regular: the value is width * 3 + height.
	public enum SizeClass
	{
		Any,
		AnyCompact,
		AnyRegular,
		CompactAny,
		CompactCompact,
		CompactRegular,
		RegularAny,
		RegularCompact,
		RegularRegular,
	}

	public static class SizeClassExtensions
	{
		// The canvas Xcode shows for a size class: 600 points for any, 400 for compact, 800 for regular.
		static readonly float[] lengths = { 600, 400, 800 };

		public static SizeF ToSizeF (this SizeClass sizeClass, bool isWatchKit)
		{
			if (isWatchKit)
				return new SizeF (136, 170);
			return new SizeF (lengths [(int)sizeClass / 3], lengths [(int)sizeClass % 3]);
		}
	}

	// Values follow NSLayoutAttribute.
	public enum LayoutAttribute
	{
		NotAnAttribute,
		Left,
		Right,
		Top,
		Bottom,
		Leading,
		Trailing,
		Width,
		Height,
		CenterX,
		CenterY,
		Baseline,
		FirstBaseline,
		LeftMargin,
		RightMargin,
		TopMargin,
		BottomMargin,
		LeadingMargin,
		TrailingMargin,
		CenterXWithinMargins,
		CenterYWithinMargins,
	}

	[Flags]
	public enum ConstraintTypeFlags
	{
		None = 0,
		XPosition = 1,
		YPosition = 2,
		WidthConstant = 4,
		HeightConstant = 8,
		Width = 16,
		Height = 32,
	}

	public enum ViewAs
	{
		Default,
		iPhone5,
		Watch,
	}

	// The lower-cased name is the suffix of the plist the watch view generator is given.
	public enum WKControllerType
	{
		None,
		View,
		Glance,
		Notification,
	}

	[Serializable]
	public class ScreenResolution
	{
		public ScreenResolution (float width, float height)
		{
			PointSize = new SizeF (width, height);
		}

		public SizeF PointSize { get; private set; }
	}

	[Serializable]
	public class FormFactor
	{
		public static readonly FormFactor IPhone35 = new FormFactor (320, 480);
		public static readonly FormFactor IPhoneRetina4 = new FormFactor (320, 568);
		public static readonly FormFactor IPhoneRetina47 = new FormFactor (375, 667);
		public static readonly FormFactor IPhoneRetina55 = new FormFactor (414, 736);
		public static readonly FormFactor IPadOriginal = new FormFactor (768, 1024);
		public static readonly FormFactor AppleTV1080p = new FormFactor (1920, 1080);

		FormFactor (float width, float height)
		{
			Resolution = new ScreenResolution (width, height);
		}

		public ScreenResolution Resolution { get; private set; }
	}
}
