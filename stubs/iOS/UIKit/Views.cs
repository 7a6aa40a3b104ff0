// Stand-in for the iOS platform: the UIKit views and controls the program creates or recognises. They
// hold what they are set to; a segmented control lays its segments out side by side.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	[Register ("UILabel")]
	public class UILabel : UIView
	{
		public UILabel ()
		{
		}

		protected internal UILabel (IntPtr handle) : base (handle)
		{
		}

		public string Text { get; set; }

		public UIFont Font { get; set; }

		public UITextAlignment TextAlignment { get; set; }

		public bool AdjustsFontSizeToFitWidth { get; set; }

		public UIColor TextColor { get; set; }
	}

	[Register ("UIImageView")]
	public unsafe class UIImageView : UIView
	{
		// An image view's intrinsic size is its image's; "image" is in the table for RemoveOverride.
		static readonly IntPtr intrinsicContentSize = MethodTable.Register (typeof (UIImageView), "intrinsicContentSize",
			(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, CGSize>) &ImageSize);
		static readonly IntPtr image = MethodTable.Register (typeof (UIImageView), "image",
			(IntPtr) (delegate* unmanaged<IntPtr, IntPtr, IntPtr>) &GetImage);

		public UIImageView ()
		{
		}

		protected internal UIImageView (IntPtr handle) : base (handle)
		{
		}

		[Export ("image")]
		public virtual UIImage Image { get; set; }

		public virtual UIImage [] AnimationImages { get; set; }

		[UnmanagedCallersOnly]
		static CGSize ImageSize (IntPtr id, IntPtr sel)
		{
			var image = ((UIImageView) Runtime.GetNSObject (id)).Image;
			return image?.Size ?? new CGSize (NoIntrinsicMetric, NoIntrinsicMetric);
		}

		[UnmanagedCallersOnly]
		static IntPtr GetImage (IntPtr id, IntPtr sel) => ((UIImageView) Runtime.GetNSObject (id)).Image?.Handle ?? IntPtr.Zero;
	}

	[Register ("UIScrollView")]
	public class UIScrollView : UIView
	{
		public UIScrollView ()
		{
		}

		protected internal UIScrollView (IntPtr handle) : base (handle)
		{
		}

		public bool ShowsHorizontalScrollIndicator { get; set; } = true;

		public bool ShowsVerticalScrollIndicator { get; set; } = true;

		public CGSize ContentSize { get; set; }

		public UIEdgeInsets ContentInset { get; set; }
	}

	[Register ("UIStackView")]
	public class UIStackView : UIView
	{
		public void AddArrangedSubview (UIView view)
		{
			// Unlike UIKit, where the view also joins ArrangedSubviews and is laid out along the
			// stack's axis, this stub only adds the view as a plain subview.
			AddSubview (view);
		}
	}

	[Register ("UIControl")]
	public class UIControl : UIView
	{
		public UIControl ()
		{
		}

		protected internal UIControl (IntPtr handle) : base (handle)
		{
		}
	}

	[Register ("UIButton")]
	public class UIButton : UIControl
	{
		// Per kind of value (title, colour, image ...) and state; a state without its own value shows Normal's.
		readonly Dictionary<(string, UIControlState), object> values = new Dictionary<(string, UIControlState), object> ();

		public UIButton ()
		{
		}

		protected internal UIButton (IntPtr handle) : base (handle)
		{
		}

		[Export ("buttonWithType:")]
		public static UIButton FromType (UIButtonType type)
		{
			// The type argument is ignored and a plain UIButton is returned, whereas UIKit's
			// buttonWithType: builds a button of the requested type.
			return new UIButton ();
		}

		void Set (string kind, object value, UIControlState state) => values [(kind, state)] = value;

		T Get<T> (string kind, UIControlState state) where T : class
		{
			return (values.TryGetValue ((kind, state), out var value) || values.TryGetValue ((kind, UIControlState.Normal), out value)) ? (T) value : null;
		}

		public void SetTitle (string title, UIControlState state) => Set ("title", title, state);

		public void SetAttributedTitle (NSAttributedString title, UIControlState state) => Set ("attributedTitle", title, state);

		public void SetTitleColor (UIColor color, UIControlState state) => Set ("titleColor", color, state);

		public void SetTitleShadowColor (UIColor color, UIControlState state) => Set ("titleShadowColor", color, state);

		public void SetImage (UIImage image, UIControlState state) => Set ("image", image, state);

		public void SetBackgroundImage (UIImage image, UIControlState state) => Set ("backgroundImage", image, state);

		public string Title (UIControlState state) => Get<string> ("title", state);

		public NSAttributedString GetAttributedTitle (UIControlState state) => Get<NSAttributedString> ("attributedTitle", state);

		public UIColor TitleColor (UIControlState state) => Get<UIColor> ("titleColor", state);

		public UIColor TitleShadowColor (UIControlState state) => Get<UIColor> ("titleShadowColor", state);

		public UIImage ImageForState (UIControlState state) => Get<UIImage> ("image", state);

		public UIImage BackgroundImageForState (UIControlState state) => Get<UIImage> ("backgroundImage", state);
	}

	[Register ("UITextField")]
	public class UITextField : UIControl
	{
		public UITextAutocapitalizationType AutocapitalizationType { get; set; }

		public bool AdjustsFontSizeToFitWidth { get; set; }
	}

	[Register ("UITextView")]
	public class UITextView : UIScrollView
	{
		public UIFont Font { get; set; }
	}

	[Register ("UISlider")]
	public class UISlider : UIControl
	{
		public float MaxValue { get; set; } = 1;

		public float MinValue { get; set; }

		public float Value { get; set; }
	}

	[Register ("UISwitch")]
	public class UISwitch : UIControl
	{
	}

	[Register ("UIStepper")]
	public class UIStepper : UIControl
	{
	}

	[Register ("UIProgressView")]
	public class UIProgressView : UIView
	{
	}

	[Register ("UIDatePicker")]
	public class UIDatePicker : UIControl
	{
		public UIDatePickerMode Mode { get; set; } = UIDatePickerMode.DateAndTime;
	}

	// Each segment is a subview holding a label or an image view (its info view).
	[Register ("UISegmentedControl")]
	public class UISegmentedControl : UIControl
	{
		readonly List<UIView> segments = new List<UIView> ();
		readonly List<nfloat> widths = new List<nfloat> ();

		public nint SelectedSegment { get; set; } = -1;

		void Insert (UIView info, nint pos)
		{
			var segment = new UIView ();
			segment.AddSubview (info);
			segments.Insert ((int) pos, segment);
			widths.Insert ((int) pos, 0);
			AddSubview (segment);
			SetNeedsLayout ();
		}

		public void InsertSegment (string title, nint pos, bool animated) => Insert (new UILabel { Text = title }, pos);

		public void InsertSegment (UIImage image, nint pos, bool animated) => Insert (new UIImageView { Image = image }, pos);

		// Zero means automatic: the segments without a width share what the others leave.
		public void SetWidth (nfloat width, nint segment)
		{
			widths [(int) segment] = width;
			SetNeedsLayout ();
		}

		public void SetContentOffset (CGSize offset, nint segment)
		{
			var info = segments [(int) segment].Subviews [0];
			info.Frame = new CGRect (offset.Width, offset.Height, info.Frame.Width, info.Frame.Height);
		}

		[Export ("infoViewForSegment:")]
		UIView InfoViewForSegment (int index) => index < segments.Count ? segments [index].Subviews [0] : null;

		public override void LayoutSubviews ()
		{
			var automatic = widths.Count (w => w == 0);
			var share = automatic == 0 ? 0 : (Frame.Width - widths.Aggregate ((nfloat) 0, (a, b) => a + b)) / automatic;
			nfloat x = 0;
			for (int i = 0; i < segments.Count; i++) {
				var width = widths [i] == 0 ? share : widths [i];
				segments [i].Frame = new CGRect (x, 0, width, Frame.Height);
				var info = segments [i].Subviews [0];
				info.Frame = new CGRect (info.Frame.X, info.Frame.Y, width, Frame.Height);
				x += width;
			}
		}
	}

	[Register ("UIActivityIndicatorView")]
	public class UIActivityIndicatorView : UIView
	{
		public bool HidesWhenStopped { get; set; } = true;

		/// <summary>
		/// This stub does nothing here, whereas UIKit starts the spinner and shows it if it was
		/// hidden.
		/// </summary>
		public void StartAnimating ()
		{
		}
	}

	[Register ("UIPageControl")]
	public class UIPageControl : UIControl
	{
		public nint CurrentPage { get; set; }

		public nint Pages { get; set; }
	}

	[Register ("UIPickerView")]
	public class UIPickerView : UIView
	{
		readonly Dictionary<nint, nint> selectedRows = new Dictionary<nint, nint> ();

		public UIPickerViewModel Model { get; set; }

		public bool ShowSelectionIndicator { get; set; }

		public void Select (nint row, nint component, bool animated)
		{
			// This stub only records the row per component; UIKit also turns the picker's wheel to
			// that row.
			selectedRows [component] = row;
		}
	}

	public class UIPickerViewModel : NSObject
	{
		public virtual nint GetComponentCount (UIPickerView pickerView)
		{
			return 0;
		}

		public virtual nint GetRowsInComponent (UIPickerView pickerView, nint component)
		{
			return 0;
		}

		public virtual string GetTitle (UIPickerView pickerView, nint row, nint component)
		{
			return null;
		}
	}

	[Register ("UIVisualEffectView")]
	public class UIVisualEffectView : UIView
	{
		readonly UIBlurEffect effect;

		public UIVisualEffectView ()
		{
		}

		public UIVisualEffectView (UIBlurEffect effect)
		{
			this.effect = effect;
		}
	}

	[Register ("UIBlurEffect")]
	public class UIBlurEffect : NSObject
	{
		UIBlurEffectStyle style;

		public static UIBlurEffect FromStyle (UIBlurEffectStyle style)
		{
			return new UIBlurEffect { style = style };
		}
	}

	[Register ("UIWebView")]
	public class UIWebView : UIView
	{
	}

	[Register ("UIGestureRecognizer")]
	public class UIGestureRecognizer : NSObject
	{
	}

	[Register ("UITapGestureRecognizer")]
	public class UITapGestureRecognizer : UIGestureRecognizer
	{
	}

	[Register ("UILongPressGestureRecognizer")]
	public class UILongPressGestureRecognizer : UIGestureRecognizer
	{
	}

	[Register ("UIPinchGestureRecognizer")]
	public class UIPinchGestureRecognizer : UIGestureRecognizer
	{
	}

	[Register ("UIRotationGestureRecognizer")]
	public class UIRotationGestureRecognizer : UIGestureRecognizer
	{
	}

	[Register ("UIPanGestureRecognizer")]
	public class UIPanGestureRecognizer : UIGestureRecognizer
	{
	}

	[Register ("UIScreenEdgePanGestureRecognizer")]
	public class UIScreenEdgePanGestureRecognizer : UIPanGestureRecognizer
	{
	}

	[Register ("UISwipeGestureRecognizer")]
	public class UISwipeGestureRecognizer : UIGestureRecognizer
	{
	}
}
