/*
 * Renders AViewCell rows so that a selected row shows the cell's SelectedBackgroundColor and an
 * unselected row gets back the background it had when built. Selection is tracked with a local
 * flag that flips on every IsSelected notification rather than reading the new value, and
 * GetCellCore seeds that flag from the list's SelectedItem.
 */
using System.ComponentModel;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using PelriMex.page.view;

[assembly: ExportRenderer(typeof(AViewCell), typeof(PelriMex.Droid.native.AViewCellRenderer))]
namespace PelriMex.Droid.native
{
    public class AViewCellRenderer : ViewCellRenderer
    {
        protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);
            // A rebuilt row keeps the selection its list holds, so the next change still toggles it.
            _selected = item.Parent is ListView list && list.SelectedItem != null && list.SelectedItem == item.BindingContext;
            // The background is captured before any selection colour is applied, so it is the one
            // to restore later.
            _unselectedBackground = _cellCore.Background;
            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);
            if (args.PropertyName == "IsSelected")
            {
                // The flag only stays correct if every IsSelected notification is a real change of
                // state.
                _selected = !_selected;
                if (_selected)
                {
                    AViewCell aViewCell = sender as AViewCell;
                    // The sender is expected to be an AViewCell, since this renderer is exported
                    // for that type.
                    _cellCore.SetBackgroundColor(aViewCell.SelectedBackgroundColor.ToAndroid());
                }
                else
                {
                    _cellCore.SetBackground(_unselectedBackground);
                }
            }
        }

        private global::Android.Views.View _cellCore;

        private Drawable _unselectedBackground;
        private bool _selected;
    }
}
