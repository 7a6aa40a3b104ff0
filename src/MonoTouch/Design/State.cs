/*
 * Holds one UIButton control state's title, attributed title, colors and images, so they can be
 * read from a button and written back. FromButton snapshots a button for one state, or for each of
 * the four states in ButtonStates. ApplyTo replays a snapshot onto a button under its
 * ControlState.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Foundation;
using UIKit;
using System.Linq;

namespace MonoTouch.Design
{
	public class State
	{
		/// <summary>
		/// Sets which states the multi-state FromButton yields, and in what order.
		/// </summary>
		public static readonly UIControlState[] ButtonStates = {
			UIControlState.Normal,
			UIControlState.Highlighted,
			UIControlState.Disabled,
			UIControlState.Selected
		};

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private UIControlState _state;

		public UIControlState ControlState {
			get { return _state; }
			set { _state = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private NSAttributedString _attributedTitle;

		public NSAttributedString AttributedTitle {
			get { return _attributedTitle; }
			set { _attributedTitle = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string _title;

		public string Title {
			get { return _title; }
			set { _title = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private UIColor _titleColor;

		public UIColor TitleColor {
			get { return _titleColor; }
			set { _titleColor = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private UIColor _titleShadowColor;

		public UIColor TitleShadowColor {
			get { return _titleShadowColor; }
			set { _titleShadowColor = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private UIImage _image;

		public UIImage Image {
			get { return _image; }
			set { _image = value; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private UIImage _backgroundImage;

		public UIImage BackgroundImage {
			get { return _backgroundImage; }
			set { _backgroundImage = value; }
		}

		public void ApplyTo (UIButton btn)
		{
			// Null properties are skipped, so the button keeps its existing value for that state
			// instead of having it cleared.
			if (AttributedTitle != null)
				btn.SetAttributedTitle (AttributedTitle, ControlState);
			if (Title != null)
				btn.SetTitle (Title, ControlState);
			if (TitleColor != null)
				btn.SetTitleColor (TitleColor, ControlState);
			if (TitleShadowColor != null)
				btn.SetTitleShadowColor (TitleShadowColor, ControlState);
			if (Image != null)
				btn.SetImage (Image, ControlState);
			if (BackgroundImage != null)
				btn.SetBackgroundImage (BackgroundImage, ControlState);
		}

		/// <summary>
		/// Captures all six values for one state, so passing the result to ApplyTo on another
		/// button copies that state's look.
		/// </summary>
		public static State FromButton (UIButton btn, UIControlState state)
		{
			var v = new State ();
			v.ControlState = state;
			v.AttributedTitle = btn.GetAttributedTitle (state);
			v.Title = btn.Title (state);
			v.TitleColor = btn.TitleColor (state);
			v.TitleShadowColor = btn.TitleShadowColor (state);
			v.Image = btn.ImageForState (state);
			v.BackgroundImage = btn.BackgroundImageForState (state);
			return v;
		}

		public static IEnumerable<State> FromButton (UIButton btn)
		{
			// Select is deferred, so the button is read each time the result is enumerated, not
			// when this method is called.
			return ButtonStates.Select (state => FromButton (btn, state));
		}
	}
}
