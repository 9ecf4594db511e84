/*
 * Playlist with an id, a notifying name and a nested Data object holding its contents. Both data
 * and its contents collection are created up front, so a new playlist starts empty rather than
 * null.
 */
using System;
using System.Collections.ObjectModel;

namespace PelriMex.data
{
	/**
	 * プレイリスト
	 */
	public class PlaylistData : NotifyData
	{
		public class Data
		{
			public ObservableCollection<ContentData> contents { get; set; } = new ObservableCollection<ContentData>();
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public UInt64 id { get; set; }

		protected string mName;
		public string name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
				OnPropertyChanged("name");
			}
		}

		public Data data { get; set; } = new Data();

		public PlaylistData() : base()
		{

		}
	}
}
