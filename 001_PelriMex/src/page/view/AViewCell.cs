/*
 * ViewCell carrying a bindable SelectedBackgroundColor that defaults to yellow; this class only
 * stores the value and does not apply it to any background itself.
 */
using Xamarin.Forms;

namespace PelriMex.page.view
{
    /// <summary>
    /// 選択された時に背景色を変える機能を持つViewCell
    /// </summary>
    public class AViewCell : Xamarin.Forms.ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create( nameof(SelectedBackgroundColor), typeof( Color ), typeof( AViewCell ), Color.Yellow );

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue( SelectedBackgroundColorProperty ); }
            set { SetValue( SelectedBackgroundColorProperty, value ); }
        }
    }
}
