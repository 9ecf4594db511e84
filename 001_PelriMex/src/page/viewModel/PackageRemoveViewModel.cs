/*
 * Holds one PackageData together with a selection flag for the package-removal list. IsChecked
 * raises a change notification through NotifyData's OnPropertyChanged so bound views see the new
 * value.
 */
using System.Runtime.Serialization;
using System.Net.Http;
using Xamarin.Forms;
using PelriMex.data;

namespace PelriMex.page.viewModel
{
    /// <summary>
    /// パッケージリスト画面用の情報
    /// パッケージ削除の選択に表示する
    /// ViewModel
    /// </summary>
    public class PackageRemoveViewModel : NotifyData
    {
		//----------------------------------------------------------
		#region プロパティ

		/// <summary>
		/// パッケージデータを返す
		/// </summary>
		public PackageData package { get; set; }

		#endregion
		//----------------------------------------------------------
		#region インスタンス化

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_package">パッケージ</param>
		public PackageRemoveViewModel(PackageData _package)
        {
            mIsChecked = false;
            package = _package;
        }
        #endregion
        //----------------------------------------------------------

        #region パッケージ選択フラグ管理

        //"削除するパッケージ"のboolをpublicにしたもの
        public bool IsChecked
        {
            set
            {
                // Notification goes out only on an actual change, so setting true twice raises it
                // once.
                if (mIsChecked != value)
                {
                    mIsChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
            get { return mIsChecked; }
        }

        /// <summary>
        /// Kept out of data-contract serialization, so a deserialized instance starts unchecked.
        /// </summary>
        [IgnoreDataMember]
		private bool mIsChecked;

		#endregion
    }
}
