/*
 * Package record for listing and detail views, holding contents and tags plus derived labels. The
 * end_at and sale_end_at setters raise notifications for their matching labels as well. Each date
 * label shows the unlimited text when the date is null or empty, a formatted date when it parses,
 * and the raw text otherwise. genre_label turns the comma-joined genre into a path joined by >
 * separators.
 */
using System;
using System.Collections.ObjectModel;
using PelriMex.util;

namespace PelriMex.data
{
	public class PackageData : NotifyData
	{
		// protected
		protected string mEndAt = "";
		protected string mSaleEndAt = "";
		/// <summary>
		/// 名前
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// 販売中
		/// </summary>
		public bool is_sales { get; set; }

		/// <summary>
		/// ポイント
		/// </summary>
		public int points { get; set; }

		/// <summary>
		/// UUID
		/// </summary>
		public string uuid { get; set; }

		/// <summary>
		/// 有効
		/// </summary>
		public bool is_enabled { get; set; }

		/// <summary>
		/// ライセンス
		/// </summary>
		public bool is_license { get; set; }

		/// <summary>
		/// ジャンル
		/// </summary>
		public string genre { get; set; }

		/// <summary>
		/// サムネイル画像
		/// </summary>
		public string thumbnail { get; set; }

		/// <summary>
		/// 説明
		/// </summary>
		public string description { get; set; }

		/// <summary>
		/// 公開終了日
		/// </summary>
		public string end_at
		{
			get
			{
				return mEndAt;
			}
			set
			{
				mEndAt = value;
				OnPropertyChanged("end_at");
				OnPropertyChanged("end_at_label");
			}
		}

		/// <summary>
		/// 公開終了日
		/// </summary>
		public string end_at_label
		{
			get
			{
				// Null and empty are both treated as having no end date.
				if (mEndAt == null || mEndAt.Length == 0)
				{
					return "無制限";
				}
				// Unlike ContentData, a parse failure is swallowed and the raw string is returned
				// below; for example, an end_at of "soon" is shown as "soon".
				try
				{
					DateTime dateTime = DateTime.Parse(mEndAt);
					return dateTime.ToString("yyyy/MM/dd HH:mmまで");
				}
				catch
				{
				}
				return mEndAt;
			}
		}

		/// <summary>
		/// 販売終了日
		/// </summary>
		public string sale_end_at
		{
			get
			{
				return mSaleEndAt;
			}
			set
			{
				mSaleEndAt = value;
				OnPropertyChanged("sale_end_at");
				OnPropertyChanged("sale_end_at_label");
			}
		}

		/// <summary>
		/// 販売終了日
		/// </summary>
		public string sale_end_at_label
		{
			get
			{
				// Same fallback order as end_at_label: unlimited text, then parsed date, then raw
				// text.
				if (mSaleEndAt == null || mSaleEndAt.Length == 0)
				{
					return "無制限";
				}
				try
				{
					DateTime dateTime = DateTime.Parse(mSaleEndAt);
					return dateTime.ToString("yyyy/MM/dd HH:mmまで");
				}
				catch
				{
				}
				return mSaleEndAt;
			}
		}
		
		public string genre_label
		{
			get
			{
				if (genre == null)
				{
					return "";
				}
				// For example, "Music,Rock" becomes "Music > Rock".
				return genre.Replace(",", " > ");
			}
		}
		public bool is_genre
		{
			get
			{
				return (genre != null && genre.Length > 0);
			}
		}
		public bool is_description
		{
			get
			{
				return (description != null && description.Length > 0);
			}
		}

		public string thumbnail_url
		{
			get
			{
				return AUtil.UriCombine(thumbnail, true);
			}
		}

		public bool is_special { get; set; }

		public ObservableCollection<ContentData> contents { get; set; }

		public ObservableCollection<TagData> tags { get; set; }

	}
}
