/*
 * Holds the fixed colours used to draw placeholders, shared as read-only tuples. WithAlpha gives
 * any of them with another alpha.
 */
using System;

namespace MonoTouch.Design
{
	// Colours of the placeholders, as red, green, blue and alpha from 0 to 1.
	public static class SharedStyles
	{
		/// <summary>
		/// The controller colours are lighter than the view colours (0.93 against 0.85 grey).
		/// </summary>
		public static readonly Tuple<float, float, float, float> ViewControllerPlaceholderBackground = Tuple.Create (0.93f, 0.93f, 0.93f, 1f);
		/// <summary>
		/// The error variants have red above green and blue, so they tint the normal grey toward
		/// red.
		/// </summary>
		public static readonly Tuple<float, float, float, float> ViewControllerErrorPlaceholderBackground = Tuple.Create (0.98f, 0.85f, 0.85f, 1f);
		public static readonly Tuple<float, float, float, float> ViewControllerPlaceholderText = Tuple.Create (0.55f, 0.55f, 0.55f, 1f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderBackground = Tuple.Create (0.85f, 0.85f, 0.85f, 1f);
		public static readonly Tuple<float, float, float, float> ViewErrorPlaceholderBackground = Tuple.Create (0.95f, 0.7f, 0.7f, 1f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderOuterBorder = Tuple.Create (0.6f, 0.6f, 0.6f, 1f);
		/// <summary>
		/// The inner border is white at 60% alpha, so it lightens whatever lies under it.
		/// </summary>
		public static readonly Tuple<float, float, float, float> ViewPlaceholderInnerBorder = Tuple.Create (1f, 1f, 1f, 0.6f);
		public static readonly Tuple<float, float, float, float> ViewPlaceholderText = Tuple.Create (0.35f, 0.35f, 0.35f, 1f);
		/// <summary>
		/// The mountain gradient runs from a darker green at the start to a lighter one at the end.
		/// </summary>
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainGradientStart = Tuple.Create (0.45f, 0.6f, 0.4f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainGradientEnd = Tuple.Create (0.7f, 0.8f, 0.65f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderMountainStroke = Tuple.Create (0.3f, 0.4f, 0.3f, 1f);
		public static readonly Tuple<float, float, float, float> ImageViewPlaceholderSunColor = Tuple.Create (0.95f, 0.8f, 0.3f, 1f);

		public static Tuple<float, float, float, float> WithAlpha (Tuple<float, float, float, float> color, float alpha)
		{
			// Tuples cannot change, so this builds a new one and the original stays as it was. For
			// example, WithAlpha (ViewPlaceholderText, 0.5f) gives (0.35, 0.35, 0.35, 0.5).
			return Tuple.Create (color.Item1, color.Item2, color.Item3, alpha);
		}
	}
}
