/*
 * A modal page that lets the user pick a genre from a tree loaded from the API each time it
 * appears. Tapping a genre pushes it onto the view model and the back control pops one level.
 * Close clears the selection and Name and sets Result false, while OK keeps them and sets Result
 * true. Result, GetGenre and Name expose the outcome.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PelriMex.util;

namespace PelriMex.page.shop
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : AContentPage
    {
        protected SearchViewModel mViewModel = new SearchViewModel();
        
        public SearchPage()
        {
            InitializeComponent();
            BindingContext = mViewModel;
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The view model is reset before the await. Genres keeps its previous value unless the
            // status is OK and data is non-null.
            mViewModel.Clear();

            // ジャンル情報を取得
            var response = await AApi.Self.Genre();
            if (response.status == "OK" && response.data != null)
            {
                mViewModel.Genres = response.data;
            }
        }

        /// <summary>
        /// Counts tree levels recursively: an empty collection gives 0, and each genre adds one to
        /// its children's depth. For example, a root with one childless child gives 2.
        /// </summary>
        protected int depth(ObservableCollection<data.GenreData> genres)
        {
            int result = 0;

            foreach (var genre in genres)
            {
                int d = depth(genre.children) + 1;

                if (result < d)
                {
                    result = d;
                }
            }

            return result;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void OnTappedGenre(object sender, EventArgs e)
        {
            var grid = sender as VisualElement;
            // Only taps whose sender's BindingContext is a GenreData are pushed; anything else is
            // ignored.
            var genre = grid?.BindingContext as data.GenreData;

            if (genre != null)
            {
                mViewModel.Push(genre);
            }
        }

        private void OnClickPopGenre(object sender, EventArgs e)
        {
            mViewModel.Pop();
        }

        private void OnClickClose(object sender, EventArgs e)
        {
            mViewModel.Clear();
            mViewModel.Name = null;     // デフォルト検索条件に戻す

            Result = false;
            Navigation.PopModalAsync();
        }

        private void OnClickOk(object sender, EventArgs e)
        {
            Result = true;
            Navigation.PopModalAsync();
        }

        public string GetGenre()
        {
            return mViewModel.GetGenre(",");
        }

        public string Name
        {
            get { return mViewModel.Name; }
        }

        public bool Result { get; set; } = false;
    }
}
