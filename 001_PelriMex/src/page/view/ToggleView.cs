/*
 * Shows one of two images and flips a bool each time it is tapped. Checked, CheckedSource and
 * UnCheckedSource are bindable properties that share one change callback, OnStateChanged, which
 * recomputes Source. The shown image therefore follows whichever of the three changes, whether it
 * is set by a binding, the layout or code. A tap runs TappedCallback, which flips Checked and only
 * then raises Clicked. Checked binds two-way by default, so a tap writes the new state back to a
 * bound source.
 */
using System;
using Xamarin.Forms;

namespace PelriMex.page.view
{
    /// <summary>
    /// ON/OFF機能を持たせたImage
    /// 
    /// ・このコントロールをクリックするとCheckedプロパティが切り替わる（初期値はfalse）
    /// ・CheckedがtrueのときはCheckedSourceのアイコンを表示
    /// ・CheckedがfalseのときはUnCheckedSourceのアイコンを表示
    /// ・グレーアウトのアイコンは現状用意していないので非対応
    /// </summary>
    public class ToggleView : Image
    {
        /// <summary>
        /// Checkedのバインディングを行うためのやつ
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create("Checked", typeof(bool), typeof(ToggleView), false, BindingMode.TwoWay, propertyChanged: OnStateChanged);

        /// <summary>
        /// CheckedのSourceのバインディングを行うためのやつ
        /// </summary>
        public static readonly BindableProperty CheckedSourceProperty =
            BindableProperty.Create("CheckedSource", typeof(ImageSource), typeof(ToggleView), null, BindingMode.TwoWay, propertyChanged: OnStateChanged);

        /// <summary>
        /// UnCheckedのSourceのバインディングを行うためのやつ
        /// </summary>
        public static readonly BindableProperty UnCheckedSourceProperty =
            BindableProperty.Create("UnCheckedSource", typeof(ImageSource), typeof(ToggleView), null, BindingMode.TwoWay, propertyChanged: OnStateChanged);

        /// <summary>
        /// オン/オフ切り替わり時のイベント
        /// </summary>
        public event EventHandler Clicked;

        /// <summary>
        /// コントル追加時の初期設定
        /// </summary>
        public ToggleView()
        {
            // 初期表示はオフ状態
            this.Source = UnCheckedSource;

            // クリック時のイベントハンドラ追加
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Source starts as the default UnCheckedSource, which is null, so no image shows until
            // a source is set and OnStateChanged picks it up.
            tapGestureRecognizer.Tapped += this.TappedCallback;
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Clickで発火して、オン&オフの切り替えを行う
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TappedCallback(object sender, EventArgs e)
        {
            // The current state is read from Checked.
            if (!this.Checked)
            {
                // Offの時のタップだったとき（Onに変更する）
                this.Source = this.CheckedSource;
                // Setting Checked sets Source again through both the setter and OnStateChanged, so
                // the assignment just above only makes the new image explicit.
                this.Checked = true;
            }
            else
            {
                // Onの時のタップだったとき（Offに変更する）
                this.Source = this.UnCheckedSource;
                this.Checked = false;
            }

            // Clicked fires after Checked has flipped, so handlers read the new state. It carries
            // plain EventArgs, not the value.
            if (this.Clicked != null)
            {
                // ハンドラがあったら、ClickedのECBを呼び出す
                this.Clicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// オン/オフ状態を設定
        /// </summary>
        public bool Checked
        {
            get { return (bool)this.GetValue(CheckedProperty); }
            set
            {
                this.SetValue(CheckedProperty, value);
                // Bindings and XAML set the value through SetValue and skip this setter, which is
                // why OnStateChanged recomputes Source as well.
                this.Source = (true == value ? this.CheckedSource : this.UnCheckedSource);
            }
        }

        /// <summary>
        /// Source follows Checked and the two sources however they are set (a binding or the layout).
        /// </summary>
        private static void OnStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ToggleView)bindable;
            // Picks the image from the current Checked rather than from newValue, because all
            // three properties share this callback. With Checked false and UnCheckedSource null,
            // Source becomes null and nothing shows.
            view.Source = (true == view.Checked ? view.CheckedSource : view.UnCheckedSource);
        }

       
        /// <summary>
        /// オン状態であることを示す画像を設定する
        /// </summary>
        public ImageSource CheckedSource
        {
            get { return (ImageSource)this.GetValue(CheckedSourceProperty); }
            set { this.SetValue(CheckedSourceProperty, value); }
        }

        /// <summary>
        /// オフ状態で非グレーであることを示す画像を設定する
        /// </summary>
        public ImageSource UnCheckedSource
        {
            get { return (ImageSource)this.GetValue(UnCheckedSourceProperty); }
            set { this.SetValue(UnCheckedSourceProperty, value); }
        }
    }
}
