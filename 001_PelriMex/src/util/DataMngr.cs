/*
 * Holds the package list fetched from the server or from a saved copy, and turns package contents
 * into play entries. LoadPackages fills mPackages and reorders it by a saved sort. The lookups,
 * expiry checks and playlist updates all search that list, so they find nothing until it has run.
 * LoadContentDetail caches fetched details for GetContentDetail, and ParsePlayData calls it when a
 * content has no file list. Both loaders fall back to a saved response and show a warning alert
 * when the server status is not OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelriMex.data;
using PelriMex.util;
using Xamarin.Essentials;

namespace PelriMex.util
{
	public class DataMngr
	{
		/// <summary>
		/// LoadPackages replaces this with a new collection, so a caller still holding the
		/// collection from an earlier GetPackages does not see the reload.
		/// </summary>
		private ObservableCollection<PackageData> mPackages = new ObservableCollection<PackageData>();
		/// <summary>
		/// Only ever appended to here, so a uuid loaded twice has two entries and GetContentDetail
		/// returns the earlier one.
		/// </summary>
		private ObservableCollection<ContentData> mContentDetails = new ObservableCollection<ContentData>();
		/// <summary>
		/// Keyed by content uuid; GetMetaData also requires the stored value's exact runtime type.
		/// </summary>
		private Dictionary<string, NotifyData> mMetas = new Dictionary<string, NotifyData>();

		public DataMngr()
		{
		}

		public ObservableCollection<PackageData> GetPackages()
		{
			return this.mPackages;
		}

		/// <summary>
		/// Flattens every package's contents in package order. MOVIE and AUDIO count as movies and
		/// IMAGE as images; any other type is left out whatever the flags are. Each call returns a
		/// new collection.
		/// </summary>
		public ObservableCollection<ContentData> GetContents(bool isMovie = true, bool isImage = true)
		{
			ObservableCollection<ContentData> rets = new ObservableCollection<ContentData>();
			if (this.mPackages != null) {
				foreach (PackageData package in this.mPackages) {
					foreach (ContentData content in package.contents) {
						if (content.type == "MOVIE" || content.type == "AUDIO") {
							if (isMovie) {
								rets.Add(content);
							}
						}
						else if (content.type == "IMAGE") {
							if (isImage) {
								rets.Add(content);
							}
						}
					}
				}
			}
			return rets;
		}

		/// <summary>
		/// Linear search over every package; returns the first content with that uuid, or null when
		/// none matches.
		/// </summary>
		public ContentData GetContent(string content_uuid)
		{
			if (this.mPackages != null) {
				foreach (PackageData package in this.mPackages) {
					foreach (ContentData content in package.contents) {
						if (content_uuid == content.uuid) {
							return content;
						}
					}
				}
			}
			return null;
		}

		public ContentData GetContentDetail(string content_uuid)
		{
			try {
				// First throws when nothing matches, and the catch turns that into null.
				return mContentDetails.First(c => c.uuid == content_uuid);
			}
			catch {
				return null;
			}
		}

		public T GetMetaData<T>(string content_uuid) where T : NotifyData
		{
			try {
				// The type check is exact, so a value whose type derives from T is not returned.
				// First throws on no match, and the empty catch then falls through to default,
				// which is null.
				var entry = mMetas.First(_data => _data.Key == content_uuid && _data.Value.GetType() == typeof(T));
				if (entry.Key != null) {
					return entry.Value as T;
				}
			}
			catch {
			}
			return default(T);
		}

		public async Task<ObservableCollection<PackageData>> LoadPackages()
		{
			APackagesResponse res;
			// When offline, the saved response is used as is and may be null, which leads to the
			// empty list below.
			if (App.Self.IsOffline) {
                res = APackagesResponse.Load();
			}
			else {
				res = await AApi.Self.Packages();
				// Only an OK response is saved here, so a failed fetch never overwrites the stored
				// list.
				if (res.status == "OK") {
					res.Save();
				}
				else {
					var msg = "パッケージ一覧を取得できませんでした。" + res.message;
					// The failed server response is replaced by the saved one, and the alert text
					// tells which of the two cases occurred.
					res = APackagesResponse.Load();
					if (res == null) {
						msg += "ネットワーク環境をご確認ください。";
					}
					else {
						msg += "オフラインデータを使用します。";
					}
					await PopupControl.WarningAlert("パッケージ一覧", msg);
				}
			}
			this.mPackages = new ObservableCollection<PackageData>();
			// Without a list from the server or a saved copy, home shows no packages.
			var packageList = res?.data?.packages?.ToList() ?? new List<PackageData>();
			//保存された並び替えがあれば、これでソート
			ObservableCollection<PackageData> sortData = App.Self.DataMngr.LoadSort();
			if (sortData != null) {
				foreach (var sort in sortData)
				{
                    var pkg = packageList.FirstOrDefault(i => i.uuid == sort.uuid);
                    if (pkg != null) {
						mPackages.Add(pkg);
						// Removing each matched package leaves only unsorted ones for the append
						// loop below, so no package is added twice.
						packageList.Remove(pkg);
					}
				}
			}
			//無いものは最後に追加
			foreach (var pkg in packageList)
			{
				mPackages.Add(pkg);
			}
			return mPackages;
		}

		/// <summary>
		/// Like LoadPackages, reads the app-wide offline flag.
		/// </summary>
		public async Task<ContentData> LoadContentDetail(string content_uuid)
		{
			AContentResponse res;
			if (App.Self.IsOffline) {
				res = AContentResponse.Load(content_uuid);
			}
			else {
				res = await AApi.Self.Content(content_uuid);
				if (res.status == "OK") {
					res.Save();
				}
				else {
					var msg = "コンテンツ詳細取得に失敗しました。" + res.message;
					res = AContentResponse.Load(content_uuid);
					if (res == null) {
						msg += "ネットワーク環境をご確認ください。";
					}
					else {
						msg += "オフラインデータを使用します。";
					}
					await PopupControl.WarningAlert("コンテンツ詳細取得", msg);
				}
			}
			// When neither the server nor a saved copy gives a response, nothing is cached and
			// null is returned.
			if (res != null) {
				mContentDetails.Add(res.data);
			}
			return res != null ? res.data : null;
		}

		/// <summary>
		/// Special packages always pass. Otherwise the package and the content must both be
		/// enabled, and neither end_at may be earlier than local time; each end_at is parsed from a
		/// string, and null means no limit. An unknown uuid returns false with no alert, and every
		/// other refusal shows one alert when isShowAlert is set.
		/// </summary>
		public async Task<bool> IsDownloadAndPlay(string content_uuid, bool isShowAlert = true)
		{
			PackageData package;
			ContentData content;
			if (GetPackageFromContent(content_uuid, out package, out content)) {
				var now = DateTime.Now;
				if (package.is_special) { //特番の場合は無視
					return true;
				}
				if (package.is_enabled && content.is_enabled) {
					if (package.end_at == null || now <= DateTime.Parse(package.end_at)) {
						if (content.end_at == null || now <= DateTime.Parse(content.end_at)) {
							return true;
						}
						else {
							if (isShowAlert) {
								await PopupControl.WarningAlert("コンテンツ", "コンテンツ有効期限切れです。");
							}
						}
					}
					else {
						if (isShowAlert) {
							await PopupControl.WarningAlert("パッケージ", "パッケージ有効期限切れです。");
						}
					}
				}
				else {
					if (isShowAlert) {
						await PopupControl.WarningAlert("無効です", "パッケージまたはコンテンツ有効期限切れです。");
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches only mPackages; both out values are null when it returns false.
		/// </summary>
		public bool GetPackageFromContent(string content_uuid, out PackageData package, out ContentData content)
		{
			foreach (var PackageData in mPackages) {
				foreach (var ContentData in PackageData.contents) {
					if (ContentData.uuid == content_uuid) {
						package = PackageData;
						content = ContentData;
						return true;
					}
				}
			}
			package = null;
			content = null;
			return false;
		}

		public void UpdatePlaylist(PlaylistData playlist)
		{
			// A copy is iterated because the loop removes entries from playlist.data.contents.
			// Entries that are still found are swapped for the object from the current package
			// list.
			var ContentDatas = playlist.data.contents.ToArray();
			for (int i = 0; i < ContentDatas.Count(); i++) {
				var content = App.Self.DataMngr.GetContent(ContentDatas[i].uuid);
				if (content != null) {
					//playlistに含まれるコンテンツデータが最新のパッケージに含まれている場合、差し替え
					for (int j = 0; j < playlist.data.contents.Count; j++) {
						if (playlist.data.contents[j].uuid == content.uuid) {
							// Only the first playlist entry with that uuid is replaced.
							playlist.data.contents[j] = content;
							break;
						}
					}
				}
				else {
					//もうない場合はプレイリストから外す
					playlist.data.contents.Remove(ContentDatas[i]);
				}
			}
		}

		/// <summary>
		/// Contents are checked one after another and order is kept. Any content that fails the
		/// play check or cannot be resolved is dropped, so the result can be shorter than the
		/// playlist.
		/// </summary>
		public async Task<List<PlayData> > ParsePlaylist(PlaylistData playlist)
		{
			var rets = new List<PlayData>();
			foreach (var content in playlist.data.contents) {
				var playData = await ParsePlayData(content);
				if (playData != null) {
					rets.Add(playData);
				}
			}
			return rets;
		}

		public async Task<PlayData> ParsePlayData(ContentData content)
		{
			// isShowAlert defaults to true, so each refused content shows its own alert.
			if (await IsDownloadAndPlay(content.uuid) == false) {
				return null;
			}

			var _content = content;
			if (_content.files == null) {//キャッシュしてないか、リフレッシュしてるのでキャッシュロード
				// Only _content is swapped, so IsCast, Type and Thumbnail below still come from
				// the content that was passed in. The loaded detail is also cached in
				// mContentDetails.
				_content = await LoadContentDetail(content.uuid);
				if (_content == null) {
					return null;
				}
			}
			// MOVIE and AUDIO need meta. A local file is used when both meta and content allow
			// download; otherwise a stream URL is used when meta allows streaming. Only files[0]
			// is ever used.
			if (_content.type == "MOVIE" || _content.type == "AUDIO") {
				var meta = _content.meta;
				if (meta != null) {
					if (meta.is_download
					    && _content.is_download) {
						var file = _content.files.Count > 0 ? _content.files[0] : null;
						if (file != null) {
							// The path is base_path plus the file uuid and extension: uuid f1 with
							// extension mp4 gives base_path/f1.mp4.
							var path = Path.Combine(_content.base_path, (file.uuid + "." + file.extension));
							return new PlayData {
								Filename = path,
								Title = string.IsNullOrEmpty(_content.name_short) ? _content.name : _content.name_short,
								IsVr = meta.is_vr,
								IsCast = content.is_cast,
								Type = content.type,
								Thumbnail = content.thumbnail_url,
							};
						}
					}
					else if (meta.is_streaming) {
						var file = _content.files.Count > 0 ? _content.files[0] : null;
						if (file != null) {
							// The base URL is joined straight onto the endpoint path, so it has to
							// end with a separator. The device, user and file uuids go into the
							// query.
							var url = AEnv.Self.getString("env_key_base_url", "")
								+ "api/streaming3?"
								+ "device_uuid=" + AEnv.Self.getString("env_key_uuid", "")
								+ "&user_uuid=" + App.Self.UserUuid
								+ "&content_file_uuid=" + file.uuid;

							return new PlayData {
								Filename = url,
								Title = string.IsNullOrEmpty(_content.name_short) ? _content.name : _content.name_short,
								IsVr = meta.is_vr,
								IsCast = content.is_cast,
								Type = content.type,
								Thumbnail = content.thumbnail_url,
							};
						}
					}
				}
			}
			else {
				// Any other type, IMAGE included, depends only on the content's own is_download
				// flag and gets either a local path or the same stream URL; IsVr is false in both
				// cases.
				if (_content.is_download) {
					var file = _content.files.Count > 0 ? _content.files[0] : null;
					if (file != null) {
						var path = Path.Combine(_content.base_path, (file.uuid + "." + file.extension));
						return new PlayData {
							Filename = path,
							Title = _content.name_short,
							IsVr = false,
							IsCast = content.is_cast,
							Type = content.type,
						};
					}
				}
				else {
					var file = _content.files.Count > 0 ? _content.files[0] : null;
					if (file != null) {
						var url = AEnv.Self.getString("env_key_base_url", "")
								+ "api/streaming3?"
								+ "device_uuid=" + AEnv.Self.getString("env_key_uuid", "")
								+ "&user_uuid=" + App.Self.UserUuid
								+ "&content_file_uuid=" + file.uuid;

						return new PlayData {
							Filename = url,
							Title = string.IsNullOrEmpty(_content.name_short) ? _content.name : _content.name_short,
							IsVr = false,
							IsCast = content.is_cast,
							Type = content.type,
							Thumbnail = content.thumbnail_url,
						};
					}
				}
			}
			// Reached when meta is null, when neither download nor streaming is allowed, or when
			// files is empty.
			return null;
		}

		/// <summary>
		/// Writes sort.xml as a package response. It lists the given uuids first, in the given
		/// order, and skips any that are not loaded. The remaining loaded packages follow in their
		/// current order.
		/// </summary>
		public void SaveSort(List<string> uuids)
		{
			var response = new APackagesResponse();
			response.data = new APackagesResponse.Data();
			response.data.packages = new ObservableCollection<PackageData>();
			uuids.ToList();
			foreach (var uuid in uuids) {
				var pkg = mPackages.FirstOrDefault(p => p.uuid == uuid);
				if (pkg != null) {
					response.data.packages.Add(pkg);
				}
			}
			foreach (var pkg in mPackages) {
				if (response.data.packages.FirstOrDefault(data => data.uuid == pkg.uuid) == null) {
					response.data.packages.Add(pkg);
				}
			}
			AUtil.WriteXml("sort.xml", response);
		}

		public ObservableCollection<PackageData> LoadSort()
		{
            // Returns null when sort.xml cannot be loaded, and LoadPackages then keeps the server
            // order.
            var response = AUtil.LoadXml<APackagesResponse>("sort.xml");
            if (response != null)
            {
                return response.data.packages;
            }
            return null;
        }
	}
}
