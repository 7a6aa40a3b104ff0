// Stand-in for the iOS platform: the UIKit enumerations the program names or parses from
// documents by member name (real member names and values).
using System;

namespace UIKit
{
	/// <summary>
	/// UIKit also has the combined names FlexibleMargins, FlexibleDimensions and All; they are
	/// absent here, so parsing one of them by name fails.
	/// </summary>
	[Flags]
	public enum UIViewAutoresizing
	{
		None = 0,
		FlexibleLeftMargin = 1,
		FlexibleWidth = 2,
		FlexibleRightMargin = 4,
		FlexibleTopMargin = 8,
		FlexibleHeight = 16,
		FlexibleBottomMargin = 32,
	}

	[Flags]
	public enum UIRectEdge
	{
		None = 0,
		Top = 1,
		Left = 2,
		Bottom = 4,
		Right = 8,
		All = 15,
	}

	public enum UIViewContentMode
	{
		ScaleToFill, ScaleAspectFit, ScaleAspectFill, Redraw, Center, Top, Bottom, Left, Right,
		TopLeft, TopRight, BottomLeft, BottomRight,
	}

	[Flags]
	public enum UIDataDetectorType : ulong
	{
		None = 0,
		PhoneNumber = 1,
		Link = 2,
		Address = 4,
		CalendarEvent = 8,
		ShipmentTrackingNumber = 16,
		FlightNumber = 32,
		LookupSuggestion = 64,
		All = ulong.MaxValue,
	}

	/// <summary>
	/// UIKit also has the masks Application and Reserved; they are absent here, so parsing them by
	/// name fails.
	/// </summary>
	[Flags]
	public enum UIControlState
	{
		Normal = 0,
		Highlighted = 1,
		Disabled = 2,
		Selected = 4,
		Focused = 8,
	}

	public enum UIButtonType
	{
		Custom = 0,
		RoundedRect = 1,
		System = 1,
		DetailDisclosure = 2,
		InfoLight = 3,
		InfoDark = 4,
		ContactAdd = 5,
	}

	public enum UITextAlignment
	{
		Left, Center, Right, Justified, Natural,
	}

	public enum UITextAutocapitalizationType
	{
		None, Words, Sentences, AllCharacters,
	}

	public enum UILineBreakMode
	{
		WordWrap, CharacterWrap, Clip, HeadTruncation, TailTruncation, MiddleTruncation,
	}

	public enum UIKeyboardType
	{
		Default, ASCIICapable, NumbersAndPunctuation, Url, NumberPad, PhonePad, NamePhonePad,
		EmailAddress, DecimalPad, Twitter, WebSearch, AsciiCapableNumberPad,
	}

	// LightContent and BlackTranslucent share 1 on the device; here every name keeps its own
	// value, because the program maps the names both ways and swaps the two black styles.
	public enum UIStatusBarStyle
	{
		Default = 0,
		LightContent = 1,
		BlackOpaque = 2,
		BlackTranslucent = 3,
	}

	public enum UITableViewCellStyle
	{
		Default, Value1, Value2, Subtitle,
	}

	public enum UITableViewCellSeparatorStyle
	{
		None, SingleLine, SingleLineEtched,
	}

	public enum UITableViewStyle
	{
		Plain, Grouped,
	}

	public enum UICollectionElementKindSection
	{
		Header, Footer,
	}

	public enum UICollectionViewScrollDirection
	{
		Vertical, Horizontal,
	}

	public enum UIBarButtonSystemItem
	{
		Done, Cancel, Edit, Save, Add, FlexibleSpace, FixedSpace, Compose, Reply, Action, Organize,
		Bookmarks, Search, Refresh, Stop, Camera, Trash, Play, Pause, Rewind, FastForward, Undo, Redo,
		PageCurl,
	}

	public enum UITabBarSystemItem
	{
		More, Favorites, Featured, TopRated, Recents, Contacts, History, Bookmarks, Search, Downloads,
		MostRecent, MostViewed,
	}

	public enum UIBlurEffectStyle
	{
		ExtraLight, Light, Dark, ExtraDark, Regular, Prominent,
	}

	public enum UIPageViewControllerTransitionStyle
	{
		PageCurl, Scroll,
	}

	public enum UIPageViewControllerNavigationOrientation
	{
		Horizontal, Vertical,
	}

	public enum UIPageViewControllerSpineLocation
	{
		None, Min, Mid, Max,
	}

	public enum UIPageViewControllerNavigationDirection
	{
		Forward, Reverse,
	}

	public enum UIInterfaceOrientation
	{
		Unknown, Portrait, PortraitUpsideDown, LandscapeRight, LandscapeLeft,
	}

	public enum UISplitViewControllerDisplayMode
	{
		Automatic, PrimaryHidden, AllVisible, PrimaryOverlay,
	}

	public enum UIDatePickerMode
	{
		Time, Date, DateAndTime, CountDownTimer,
	}

	public enum UIUserInterfaceIdiom
	{
		Unspecified = -1,
		Phone = 0,
		Pad = 1,
		TV = 2,
		CarPlay = 3,
	}

	public enum UIDeviceOrientation
	{
		Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown,
	}

	public enum UIFontWeight
	{
		UltraLight, Thin, Light, Regular, Medium, Semibold, Bold, Heavy, Black,
	}

	public enum UILayoutConstraintAxis
	{
		Horizontal, Vertical,
	}
}
