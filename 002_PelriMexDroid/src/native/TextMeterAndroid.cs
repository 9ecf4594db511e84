/*
 * Measures how tall a block of text will be when wrapped to a given pixel width, by laying it out
 * in a new off-screen TextView. Only one non-default typeface is cached at a time, keyed by the
 * last font name.
 */
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using PelriMex.native;

[assembly: Xamarin.Forms.Dependency(typeof(PelriMex.Droid.native.TextMeterAndroid))]
namespace PelriMex.Droid.native
{
    public class TextMeterAndroid : ITextMeter
    {
        private Typeface textTypeface;
        private string textFontName;

        public double MeasureTextSize(string text, double width, double fontSize, string fontName = null)
        {
            var textView = new TextView(global::Android.App.Application.Context)
            {
                Typeface = GetTypeface(fontName)
            };
            textView.SetText(text, TextView.BufferType.Normal);
            // The font size is applied in raw pixels, not sp, so callers pass pixel values.
            textView.SetTextSize(ComplexUnitType.Px, (float)fontSize);
            // AtMost lets lines wrap at the width limit, and Unspecified lets the height grow to
            // fit. For example, with a width of 300, lines break at 300 px or less and the result
            // is the total height of all lines.
            int widthMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec((int)width, MeasureSpecMode.AtMost);
            int heightMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasureSpec, heightMeasureSpec);
            return textView.MeasuredHeight;
        }

        /// <summary>
        /// Get a typeface for a given font name
        /// </summary>
        /// <param name="fontName">Font name</param>
        /// <returns>The default typeface when <b>fontName</b> is <b>null</b></returns>
        private Typeface GetTypeface(string fontName)
        {
            // Default Font
            if (fontName == null)
            {
                return Typeface.Default;
            }

            // First time loading, or another font: create font
            if (this.textTypeface == null || this.textFontName != fontName)
            {
                // Because only one font is cached, alternating between two font names creates a
                // new typeface on every switch.
                this.textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
                this.textFontName = fontName;
            }

            return this.textTypeface;
        }
    }
}
