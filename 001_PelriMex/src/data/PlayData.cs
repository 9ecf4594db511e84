/*
 * Describes one item to play: a file name, title, type, thumbnail, and VR and cast flags. Each
 * setter stores the value and raises PropertyChanged under the property's own name only when the
 * value differs, so assigning the same value again fires nothing.
 */
using System;

namespace PelriMex.data
{
	/**
	 * 再生予約
	 */
	public class PlayData : NotifyData
	{
		public PlayData() : base()
		{
		}


		// protected変数
		protected string mFilename;
		protected bool mIsVr;
		protected string mTitle;
		protected string mType;
		protected string mThumbnail;
		protected bool mIsCast;

		/// <summary>
		/// プロパティ
		/// </summary>
		public string Filename
		{
			get
			{
				return mFilename;
			}
			set
			{
				// Strings compare by value here, so an equal string from another source raises no
				// event.
				if (mFilename != value)
				{
					mFilename = value;
					OnPropertyChanged("Filename");
				}
			}
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public string Title
		{
			get
			{
				return mTitle;
			}
			set
			{
				if (mTitle != value)
				{
					mTitle = value;
					OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public bool IsVr
		{
			get
			{
				return mIsVr;
			}
			set
			{
				if (mIsVr != value)
				{
					mIsVr = value;
					OnPropertyChanged("IsVr");
				}
			}
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public string Type
		{
			get
			{
				return mType;
			}
			set
			{
				if (mType != value)
				{
					mType = value;
					OnPropertyChanged("Type");
				}
			}
		}

		/// <summary>
		/// プロパティ
		/// </summary>
		public string Thumbnail
		{
			get
			{
				return mThumbnail;
			}
			set
			{
				if (mThumbnail != value)
				{
					mThumbnail = value;
					OnPropertyChanged("Thumbnail");
				}
			}
		}

		public bool IsCast
		{
			get
			{
				return mIsCast;
			}
			set
			{
				if (mIsCast != value)
				{
					mIsCast = value;
					OnPropertyChanged("IsCast");
				}
			}
		}

	}
}
