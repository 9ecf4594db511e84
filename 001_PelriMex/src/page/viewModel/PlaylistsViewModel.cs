/*
 * Presents one PlaylistData as an expandable list group whose rows are the ContentData items under
 * playlist.data.contents. Expanding rebuilds the rows from that list, or adds one placeholder
 * marked IsNoItem when the list is empty. Collapsing clears the rows, and each assignment raises
 * IsExpanded.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using PelriMex.data;
using Xamarin.Forms;

namespace PelriMex.page.viewModel
{
    /// <summary>
    /// プレイリスト管理画面用の情報
    /// プレイリストグループを表現する
    /// </summary>
    public class PlaylistsViewModel : ObservableCollection<ContentData>, INotifyPropertyChanged
    {

        //データ----------------------------------------------------------

        public PlaylistData playlist { get; set; }

        [IgnoreDataMember]
        bool mIsExpanded;
        /// <summary>
        /// Placeholder row reused across expansions; once IsNoItem is set, it stays set.
        /// </summary>
        ContentData mContent = new ContentData();


        //関数---------------------------------------------------------

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_playlist">プレイリスト</param>
        public PlaylistsViewModel(PlaylistData _playlist)
        {
            playlist = _playlist;
        }


        /// <summary>
        /// プレイリスト展開を管理
        /// </summary>
        /// <returns></returns>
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
                    // Expanding again replaces the rows. playlist.data and its contents must not be
                    // null.
                    this.Clear();
                    // A playlist with two contents expands to two rows, and one with none expands
                    // to the placeholder alone.
                    if (playlist.data.contents.Count > 0)
                    {
                        foreach (ContentData data in playlist.data.contents)
                            this.Add(data);
                    }
                    else
                    {
                        //アイテムが空だった場合，空アイテムを展開する
                        mContent.IsNoItem = true;
                        this.Add(mContent);
                    }
                }
                else
                {
                    // Collapsing removes the rows.
                    this.Clear();
                }
                // Raised after the rows have been updated, even when IsExpanded is set to its
                // current value.
                this.OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }


    }
}
