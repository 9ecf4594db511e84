// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown above the app's pages by
// PopupNavigation, with its animation settings and appearing-animation hooks.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(
            nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(
            nameof(Animation), typeof(ScaleAnimation), typeof(PopupPage), null,
            defaultValueCreator: b => new ScaleAnimation());

        /// <summary>Whether a tap on the background outside the content pops this popup.</summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public ScaleAnimation Animation
        {
            get => (ScaleAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>Called on the main thread when the popup has been pushed and starts coming in.</summary>
        protected virtual void OnAppearingAnimationBegin()
        {
        }

        /// <summary>Called on the main thread once the popup has finished coming in.</summary>
        protected virtual void OnAppearingAnimationEnd()
        {
        }

        internal void SendAppearingAnimationBegin() => OnAppearingAnimationBegin();

        internal void SendAppearingAnimationEnd() => OnAppearingAnimationEnd();
    }
}
