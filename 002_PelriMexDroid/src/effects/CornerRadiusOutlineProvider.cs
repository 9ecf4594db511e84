/*
 * Gives an Android view an outline shaped as a rounded rectangle whose corner radius is half the
 * shorter side of the Forms element, so a square element becomes a circle.
 */
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;

namespace PelriMex.Droid.effects
{
    class CornerRadiusOutlineProvider : ViewOutlineProvider
    {
        public CornerRadiusOutlineProvider(Element formsElement)
        {
            element = formsElement;
        }

        public override void GetOutline(global::Android.Views.View view, Outline outline)
        {
            // Forms sizes are in device-independent units and are multiplied by density to get
            // pixels. For example, 40×40 at density 2.5 becomes 100×100 px, with a radius of 50.
            var density = (view.Resources.DisplayMetrics.Density);
            var width = (double)element.GetValue(VisualElement.WidthProperty) * density;
            var height = (double)element.GetValue(VisualElement.HeightProperty) * density;
            var radius = (float)System.Math.Min(height, width) / 2;
            var rect = new global::Android.Graphics.Rect(0, 0, (int)width, (int)height);
            outline.SetRoundRect(rect, radius);
        }

        /// <summary>
        /// The size is read from this element on every GetOutline call, not from the native view.
        /// </summary>
        Element element;
    }
}
