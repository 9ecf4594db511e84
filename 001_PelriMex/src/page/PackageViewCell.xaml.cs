/*
 * A list cell for a package item that toggles expansion through ExpandItem, shows a play button
 * only when IsPlay is set and at least one MOVIE or AUDIO content passes the download check, and
 * raises PlayPackage with its bound item when that button is clicked. A static field shared by all
 * cells remembers the package left expanded, so expanding another one collapses it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PelriMex.page.viewModel;

namespace PelriMex.page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PackageViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to false, so the play button stays hidden unless a binding sets IsPlay true.
        /// </summary>
        public static readonly BindableProperty IsPlayProperty =
            BindableProperty.Create(
            "IsPlay",
            typeof(bool),
            typeof(PackageViewCell),
            false, BindingMode.OneWay);
        public bool IsPlay
        {
            get { return (bool)GetValue(IsPlayProperty); }
            set { SetValue(IsPlayProperty, value); }
        }


        //--------------------------------------------
        // イベント処理定義
        //--------------------------------------------
        public delegate void PlayPackageHandler(object context);
        public event PlayPackageHandler PlayPackage;
        //--------------------------------------------

        public Command<PackageViewModel> ExpandItem
        {
            get
            {
                // Each read of ExpandItem builds a new command that just forwards its parameter.
                return new Command<PackageViewModel>(package =>
                {
                    OnExpandItem(package);
                });
            }
        }

        /// <summary>
        /// Static, so shared by every cell: holds the package last left expanded, or null when none
        /// is.
        /// </summary>
        private static PackageViewModel mPrevPackageData = null;

        public PackageViewCell()
        {
            InitializeComponent();
        }

        void OnExpandItem(PackageViewModel package)
        {
            // Tapping the same package again only toggles it, so an expanded one collapses and the
            // field is cleared below.
            if(mPrevPackageData == package)
            {
                package.IsExpanded = !package.IsExpanded;
            }
            else
            {
                if (mPrevPackageData != null)
                {
                    mPrevPackageData.IsExpanded = !mPrevPackageData.IsExpanded;
                }

                package.IsExpanded = !package.IsExpanded;
            }

            // Makes bindings re-read EndAtColor, which is black while the bound package is
            // expanded and transparent otherwise.
            OnPropertyChanged("EndAtColor");

            // The package left expanded is collapsed by the next tap on another package.
            mPrevPackageData = package.IsExpanded ? package : null;
        }


        public Color EndAtColor
        {
            get
            {
                PackageViewModel data = BindingContext as PackageViewModel;
                if(data!=null)
                {
                    if (data.IsExpanded == false)
                    {
                        return Color.Transparent;
                    }
                    else
                    {
                        return Color.Black;
                    }
                }
                return Color.Transparent;
            }
        }

        void OnClickPlay(object sender, EventArgs e)
        {
            PlayPackage?.Invoke(BindingContext);
        }

        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            PackageViewModel current = BindingContext as PackageViewModel;
            if(current != null)
            {
                bool ret = false;
                foreach (var item in current.package.contents)
                {
                    if (item.type == "MOVIE" || item.type == "AUDIO")
                    {
                        // Checks run one after another, awaited per item; ret ends true if any
                        // single check returns true.
                        var ret2 = await App.Self.DataMngr.IsDownloadAndPlay(item.uuid, false);

                        if (ret2) ret = true;
                    }
                }
                mButtonPlay.IsVisible = IsPlay && ret;
            }
        }
    }
}
