/*
 * Presents one PackageData as an expandable list group whose rows are the package's ContentData
 * items. Expanding clears the collection and refills it from package.contents, or with one
 * placeholder item marked IsNoItem when there are none; collapsing empties it. IsExpanded and
 * IsChecked each raise their own property change so the list can react. The parameterless
 * constructor gives JSON deserialization an instance with an empty PackageData in place.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Net.Http;
using Xamarin.Forms;
using PelriMex.data;
using System;

namespace PelriMex.page.viewModel
{
    /// <summary>
    /// パッケージリスト画面用の情報
    /// パッケージグループを表現する
    /// ViewModel
    /// </summary>
    public class PackageViewModel : System.Collections.ObjectModel.ObservableCollection<ContentData>, INotifyPropertyChanged
    {
		//----------------------------------------------------------
		#region プロパティ
		//----------------------------------------------------------

		/// <summary>
		/// パッケージデータを返す
		/// </summary>
		[IgnoreDataMember]
		public PackageData package { get; set; }

        /// <summary>
        /// パッケージ名を返す
        /// </summary>
        public string name
        {
            get
            {
                // The null-conditional returns null instead of throwing when no package is set.
                return package?.name;
            }
        }

		/// <summary>
		/// パッケージUUIDを返す
		/// </summary>
		public String uuid
		{
			get
			{
				return package?.uuid;
			}
		}
        
		#endregion
		//----------------------------------------------------------

		#region インスタンス化

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_package">パッケージ</param>
		public PackageViewModel(PackageData _package)
        {
            package = _package;
        }
        #endregion
        //----------------------------------------------------------
        
        #region リストアイテム関連

        /// <summary>
        /// 展開状態を変更した時の動作
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.mIsExpanded;
            }
            set
            {
                this.mIsExpanded = value;
                if (this.mIsExpanded)
                {
                    // Expanding again replaces the rows. package.contents must not be null here, or
                    // expanding throws.
                    this.Clear();
                    // Three contents give three rows, and zero give the single placeholder row, so
                    // an expanded group always has at least one row.
                    if (package.contents.Count > 0)
                    {
                        // コンテンツを展開表示
                        foreach (ContentData data in package.contents)
                            this.Add(data);
                    }
                    else
                    {
                        // アイテムなし表示
                        mContent.IsNoItem = true;
                        // The same mContent object is reused on every expand, so IsNoItem stays
                        // true on it once set.
                        this.Add(mContent);
                    }
                }
                else
                {
                    // Collapsing removes them all.
                    this.Clear();
                }
                // Raised on every assignment, even if IsExpanded did not change.
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        //このListViewItemが選択された時に行う処理
        public bool IsChecked
        {
            set
            {
                if (mIsChecked != value)
                {
                    mIsChecked = value;
                    // Raised only when the flag actually changes.
                    OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
                }
            }
            get { return mIsChecked; }
        }

        #endregion

        //----------------------------------------------------------

        #region JSON変換用

        /// <summary>
        /// JSONから変換時に利用するダミーパッカー
        /// </summary>
        public PackageViewModel()
        {
            package = new PackageData();
        }

		#endregion

		//----------------------------------------------------------
		#region データメンバ
		//----------------------------------------------------------

		[IgnoreDataMember]
        bool mIsExpanded;

        /// <summary>
        /// Placeholder row for an empty package; unlike the flags, it carries no IgnoreDataMember
        /// attribute.
        /// </summary>
        ContentData mContent = new ContentData();

        [IgnoreDataMember]
        bool mIsChecked;

		#endregion
	}
}
