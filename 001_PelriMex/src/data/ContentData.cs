/*
 * Models one content item of a package and derives display and file-system values from its raw
 * fields. The start_at and end_at setters store the raw strings and raise change notifications for
 * their derived labels as well, so bindings refresh both. Local paths are built from AUtil's base
 * path plus uuid, and the content file is the first entry of files, named uuid.extension;
 * is_download checks that file on disk. Size and type labels are recomputed on each read from
 * files and type.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Serialization;
using PelriMex.util;

namespace PelriMex.data
{
	/**
	 * 独立パッケージのコンテンツ
	 */
	public class ContentData : NotifyData
	{
		/// <summary>
		/// These values are compared against type in type_label; any other value, including a
		/// different letter case, gives the unknown-content label.
		/// </summary>
		public const string TYPE_IMAGE = "IMAGE";
		public const string TYPE_MOVIE = "MOVIE";
		public const string TYPE_AUDIO = "AUDIO";

		// protected
		protected string mStartAt = "";
		protected string mEndAt = "";
		protected bool mIsDownload;
		protected bool mIsNoItem = false;


		/// <summary>
		/// UUID
		/// </summary>
		public string uuid { get; set; }

		/// <summary>
		/// 名前
		/// </summary>
		public string name { get; set; }

		/// <summary>
		/// 短い名前
		/// </summary>
		public string name_short { get; set; }

		/// <summary>
		/// サムネイル画像
		/// </summary>
		public string thumbnail { get; set; }

		/// <summary>
		/// 説明
		/// </summary>
		public string description { get; set; }

		/// <summary>
		/// コンテンツの種類
		/// IMAGE:静止画
		/// MOVIE:動画
		/// AUDIO:音楽
		/// </summary>
		public string type { get; set; }

		/// <summary>
		/// 有効
		/// </summary>
		public bool is_enabled { get; set; }
		public bool is_share { get; set; }
		public bool is_cast { get; set; }

		/// <summary>
		/// メタ情報
		/// </summary>
		[JsonConverter(typeof(AJson.ObjectOrNullArrayConverter<MetaMovieData>))]
		public MetaMovieData meta { get; set; }


		/// <summary>
		/// 公開開始日
		/// </summary>
		public string start_at
		{
			get
			{
				return mStartAt;
			}
			set
			{
				mStartAt = value;
				// Both names are raised because start_at_label is computed from the same field.
				OnPropertyChanged("start_at");
				OnPropertyChanged("start_at_label");
			}
		}

		/// <summary>
		/// 公開開始日
		/// </summary>
		public string start_at_label
		{
			get
			{
				if (mStartAt != null
					&& mStartAt.Length > 0)
				{
					// DateTime.Parse uses the current culture and throws FormatException on text
					// it cannot read, so start_at must hold a parseable date or be null or empty.
					DateTime dateTime = DateTime.Parse(mStartAt);
					// Characters after the minutes are not format specifiers and are copied
					// literally into the label.
					return dateTime.ToString("yyyy/MM/dd HH:mmから");
				}
				return "";
			}
		}

		/// <summary>
		/// 公開開始があるかどうか
		/// </summary>
		public bool is_start_at
		{
			get
			{
				// Uses the same emptiness test as start_at_label, so it is true exactly when that
				// label is non-empty.
				return (mStartAt != null && mStartAt.Length > 0);
			}
		}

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
				if (mEndAt != null && mEndAt.Length > 0)
				{
					// As with start_at_label, a non-empty end_at that cannot be parsed throws here
					// instead of falling back.
					DateTime dateTime = DateTime.Parse(mEndAt);
					return dateTime.ToString("yyyy/MM/dd HH:mmまで");
				}
				// A null or empty end date shows the unlimited text rather than an empty string.
				return "無制限";
			}
		}

		/// <summary>
		/// コンテンツファイル
		/// </summary>
		public ObservableCollection<ContentFileData> files { get; set; }

		/// <summary>
		/// サムネイルのURL
		/// </summary>
		public string thumbnail_url
		{
			get
			{
				return AUtil.UriCombine(thumbnail, true);
			}
		}

		/// <summary>
		/// ファイルのベースパス
		/// </summary>
		public string base_path
		{
			get
			{
				if (uuid != null)
				{
					// Gives one folder per content item under the common base folder.
					string path = Path.Combine(AUtil.GetBasePath(), uuid);
					return path;
				}
				// Without a uuid the base is empty, so content_filename reduces to the bare file
				// name.
				return "";
			}
		}

		/// <summary>
		/// ダウンロード済み
		/// </summary>
		public bool is_download
		{
			get
			{
				// Only the first file's path is checked; an empty name counts as not downloaded.
				string filename = content_filename;
				if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
				{
					return true;
				}
				return false;
			}
			set
			{
				// The getter ignores mIsDownload and always checks the disk, so setting this
				// mainly raises a change that makes bindings re-check.
				mIsDownload = value;
				OnPropertyChanged("is_download");
			}
		}

		/// <summary>
		/// 総容量
		/// </summary>
		public string size_label
		{
			get
			{
				if (files != null
					&& files.Count > 0)
				{
					// The division is on integers and truncates before the cast; for example
					// 1,572,864 bytes gives 1 and shows 1MB, and only the first file is counted.
					double mb = (double)(files[0].size / (1024 * 1024));
					if (mb < 1.0)
					{
						// Reached when the size is under one megabyte; for example 524,288 bytes
						// gives 512KB, and anything under 1024 bytes shows 0KB.
						mb = (double)(files[0].size / (1024));
						return mb.ToString("F0") + "KB";
					}
					else
					{
						return mb.ToString("F0") + "MB";
					}
				}
				// No files gives this placeholder.
				return "---B";
			}
		}

		/// <summary>
		/// コンテンツ種別
		/// </summary>
		public string type_label
		{
			get
			{
				if (type == TYPE_MOVIE)
				{
					return "動画";
				}
				else if (type == TYPE_AUDIO)
				{
					return "音楽";
				}
				else if (type == TYPE_IMAGE)
				{
					return "写真、静止画";
				}
				else
				{
					return "不明なコンテンツ";
				}
			}
		}

		/// <summary>
		/// コンテンツファイル名
		/// </summary>
		public string content_filename
		{
			get
			{
				// A missing or empty files list gives "".
				ContentFileData file = (files != null && files.Count > 0) ? files[0] : null;
				if (file != null)
				{
					// For example, a base path ending in item uuid abc with file uuid f1 and
					// extension mp4 gives that folder plus f1.mp4.
					string path = Path.Combine(base_path, file.uuid + "." + file.extension);
					return path;
				}
				return "";
			}
		}

		/// <summary>
		/// 説明があるかどうか
		/// </summary>
		public bool is_description
		{
			get
			{
				return (description != null && description.Length > 0);
			}
		}

		public bool IsNoItem
		{
			get
			{
				return mIsNoItem;
			}
			set
			{
				// A change is raised only when the value actually differs.
				if (mIsNoItem != value)
				{
					mIsNoItem = value;
					OnPropertyChanged("IsNoItem");
				}
			}
		}

	}
}
