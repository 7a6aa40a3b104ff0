/*
 * Declares delegate shapes for native method implementations that take an id, a selector and zero,
 * one or three pointer-sized arguments, plus a set of placeholder style flags.
 */
using CoreGraphics;
using System;

namespace MonoTouch.Design
{
	public delegate void IMP0 (nint id, nint sel);
	public delegate nint IMP1 (nint id, nint sel, nint arg1);
	public delegate void IMP3 (nint id, nint sel, nint arg1, nint arg2, nint arg3);
	public delegate CGSize IMP0CGSize (nint id, nint sel);
	/// <summary>
	/// Each replacement shape takes the matching original delegate as its first argument, so a
	/// replacement can call through to it.
	/// </summary>
	public delegate void ReplacementMethod0 (IMP0 original, nint id, nint sel);
	public delegate nint ReplacementMethod1 (IMP1 original, nint id, nint sel, nint arg1);
	public delegate void ReplacementMethod3 (IMP3 original, nint id, nint sel, nint arg1, nint arg2, nint arg3);
	public delegate CGSize ReplacementMethod0CGSize (IMP0CGSize original, nint id, nint sel);

	[Flags]
	public enum PlaceholderStyle
	{
		Default = 0,
		Error = 1 << 0,
		Inset = 1 << 1,
		CenterView = 1 << 2,
		CenterSuperview = 1 << 3,
		CenterViewController = 1 << 4,
		View = CenterView,
		/// <summary>
		/// Composite styles OR single bits together: TableView is 2 | 8 = 10, and ViewController is
		/// 2 | 16 = 18.
		/// </summary>
		TableView = Inset | CenterSuperview,
		ViewController = Inset | CenterViewController,
	}
}
