/*
 * Wraps the app's HTTP API. Each public method fills a request object with the device UUID stored
 * in AEnv and the user UUID from App.Self, then hands it to send with an endpoint name. send posts
 * the request as JSON under the stored base URL and parses the reply into the typed response.
 * Every failure send catches, whether a transport error, a non-200 status, a non-JSON body or an
 * unparsable reply, becomes a WARNING response from errJson rather than an exception, so callers
 * learn of it from the status and message fields. DownloadRequest only builds a request, and
 * StreamingRequest returns the body as a stream or null.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using PelriMex.data;
using System.Collections.ObjectModel;

namespace PelriMex.util
{
	public class AApi
	{
        /// <summary>
        /// Holds the first instance constructed, and later constructions leave it unchanged. When
        /// none exists yet, Self creates one, and that constructor stores it.
        /// </summary>
        private static AApi c_self = null;
        public AApi() { if (c_self == null) c_self = this; }

        /// <summary>
        /// Returns a one-entry map from "uuid" to the stored device UUID, or to an empty string
        /// when none is stored. The mode argument does not affect the result.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> createDictionary(string mode)
        {
            var dict = new System.Collections.Generic.Dictionary<string, string>{
                { "uuid", AEnv.Self.getString("env_key_uuid", "") }
            };
            return dict;
        }

        /// <summary>
        /// HTTPクライアント送信メソッド
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="api"></param>
        /// <param name="func"></param>
        /// <param name="sendData"></param>
        /// <returns></returns>
        protected async Task<T> send<T>(string api, HttpMethod func, ARequest sendData)
        {
            // Concatenates the base URL, "api/" and the endpoint name with no separator added, so
            // the stored base URL must end with a slash. For a base B and api "terms_name", the
            // URL is B followed by "api/terms_name".
            var url = AEnv.Self.getString("env_key_base_url", "") + "api/" + api;
            ALog.Debug(url);
            var result = @"{""status"":""ERROR"",""message"":""not setting!""}";
            // The completion source only carries the final value. Each path through the try or the
            // catch sets it once before it is awaited at the end.
            var task = new TaskCompletionSource<T>();
            try
            {
                // The JSON body is built for every method, but the GET branch below does not send
                // it.
                HttpContent content = new StringContent(AJson.JsonSerialize(sendData), Encoding.UTF8, "application/json");
                var client = new HttpClient();
                HttpResponseMessage response = null;
                // Only PUT and GET are mapped explicitly. Any other HttpMethod, Delete included,
                // falls through to PostAsync with the JSON body.
                if (func == HttpMethod.Put)
                    response = await client.PutAsync(url, content);
                else if (func == HttpMethod.Get)
                    response = await client.GetAsync(url);
                else
                    response = await client.PostAsync(url, content);
                // The body is read before the status check, but only a 200 keeps it; every other
                // outcome replaces it with an errJson string.
                result = await response.Content.ReadAsStringAsync();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A 200 passes only when the media type is exactly application/json. A charset
                    // parameter does not change MediaType, but a reply typed text/html becomes a
                    // WARNING.
                    if (response.Content.Headers.ContentType.MediaType != "application/json")
                    {
                        ALog.Error("Not Json Response = " + response.Content.Headers.ContentType?.ToString());
                        result = errJson("WARNING", "Not Json Response = " + response.Content.Headers.ContentType?.ToString());
                    }
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    // A 503 gets a fixed maintenance message, kept apart from the generic status
                    // text used for other codes.
                    result = errJson("WARNING", "メンテナンス中です。");
                }
                else
                {
                    // For example, a 404 becomes a WARNING whose message ends with the enum name
                    // NotFound.
                    result = errJson("WARNING", "Http Response Error = " + response.StatusCode.ToString());
                }
                // The server reply and the substituted error JSON go through the same
                // deserialization. Properties of T that match status and message receive the
                // fallback text, and properties absent from the JSON keep their defaults.
                var ret = AJson.JsonDeserialize<T>(result);
                // Null here means the text did not fit T or was the JSON literal null. A second
                // deserialization of a WARNING object then replaces it, and that can still give
                // null if T cannot take the object.
                if (ret != null)
                    task.SetResult(ret);
                else
                {
                    result = errJson("WARNING", "Http Response Deserialize Error.");
                    task.SetResult(AJson.JsonDeserialize<T>(result));
                }
            }
            catch (Exception e)
            {
                ALog.Error(e.Message);
                // Exceptions from the HTTP calls, such as connection failures or timeouts, arrive
                // here and come back as a WARNING carrying the exception message instead of
                // propagating.
                result = errJson("WARNING", e.Message);
                task.SetResult(AJson.JsonDeserialize<T>(result));
            }
            return await task.Task;
        }

        /// <summary>
        /// terms
        /// </summary>
        /// <returns></returns>
        public async Task<ATermsResponse> Terms()
        {
            // The terms request is sent with no fields assigned here, so neither UUID is set on
            // it.
            var req = new ATermsRequest();
            return await this.send<ATermsResponse>("terms_name", HttpMethod.Post, req);
        }

        /// <summary>
        /// auth
        /// </summary>
        /// <returns></returns>
        public async Task<AAuthResponse> Auth(string deviceUuid, int is_register, bool? is_notify_device = null)
        {
            // Auth takes the device UUID as an argument instead of reading it from AEnv, so it
            // does not depend on that entry being stored. It also reports the OS and app version
            // strings built by AUtil.
            var req = new AAuthRequset
            {
                device_uuid = deviceUuid,
                is_register = is_register,
                os = AUtil.GetOs(),
                app_version = AUtil.GetAppVersion(),
                is_notify_device = is_notify_device
            };
            return await this.send<AAuthResponse>("appauth", HttpMethod.Post, req);
        }

        /// <summary>
        /// player
        /// </summary>
        /// <returns></returns>
        public async Task<AAuthResponse> Player()
        {
            // Reuses the auth request and response types with only the two UUIDs set.
            var req = new AAuthRequset
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<AAuthResponse>("player", HttpMethod.Post, req);
        }

        /// <summary>
        /// fcm token
        /// </summary>
        /// <returns></returns>
        public async Task<AFcmTokenResponse> FcmToken(string token)
        {
            // Sends the given token together with the current device and user UUIDs.
            var req = new AFcmTokenRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                fcm_token = token
            };
            return await this.send<AFcmTokenResponse>("fcm_token", HttpMethod.Post, req);
        }

        /// <summary>
        /// player setting
        /// </summary>
        /// <returns></returns>
        public async Task<APlayerSettingResponse> PlayerSetting(PsettingData settingData)
        {
            // Copies the two notification flags and the nickname from settingData. A null
            // settingData throws here, before send and outside its catch.
            var req = new APlayerSettingRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                is_notify_content = settingData.is_notify_content,
                is_notify_alert = settingData.is_notify_alert,
                nickname = settingData.nickname
            };
            return await this.send<APlayerSettingResponse>("psetting", HttpMethod.Post, req);
        }

        /// <summary>
        /// notifications
        /// </summary>
        /// <returns></returns>
        public async Task<ANotificationsResponse> Notifications()
        {
            // Sends only the two UUIDs; the reply type carries the notification data.
            var req = new ANotificationsRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<ANotificationsResponse>("notifications", HttpMethod.Post, req);
        }

        /// <summary>
        /// register
        /// </summary>
        /// <returns></returns>
        public async Task<AQrcodeResponse> Register(string qrcode)
        {
            // Sends the scanned code string unchanged along with the two UUIDs.
            var req = new AQrcodeRequset
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                qrcode = qrcode
            };
            return await this.send<AQrcodeResponse>("register", HttpMethod.Post, req);
        }

        /// <summary>
        /// package
        /// </summary>
        /// <returns></returns>
        public async Task<APackagesResponse> Packages()
        {
            var req = new APackagesRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<APackagesResponse>("packages", HttpMethod.Post, req);
        }

        /// <summary>
        /// content
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public async Task<AContentResponse> Content(string uuid)
        {
            // Requests one content item, identified by uuid.
            var req = new AContentRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                content_uuid = uuid
            };
            return await this.send<AContentResponse>("content", HttpMethod.Post, req);
        }

        /// <summary>
        /// content meta
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public async Task<AContentMetaImageResponse> MetaImage(string uuid)
        {
            // MetaImage and MetaMovie post the same request to the same content_meta endpoint.
            // They differ only in the type the reply is parsed into, so the caller chooses the
            // shape by choosing the method.
            var req = new AContentMetaRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                content_uuid = uuid
            };
            return await this.send<AContentMetaImageResponse>("content_meta", HttpMethod.Post, req);
        }

        /// <summary>
        /// content meta movie
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public async Task<AContentMetaMovieResponse> MetaMovie(string uuid)
        {
            var req = new AContentMetaRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                content_uuid = uuid
            };
            return await this.send<AContentMetaMovieResponse>("content_meta", HttpMethod.Post, req);
        }

        /// <summary>
        /// qrcode
        /// </summary>
        /// <returns></returns>
        public async Task<AQrcodesResponse> Qrcodes()
        {
            var req = new AQrcodesRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<AQrcodesResponse>("qrcodes", HttpMethod.Post, req);
        }

        /// <summary>
        /// The UUID collection is serialized as a JSON array inside the request.
        /// </summary>
        public async Task<APackageRemoveResponse> Remove(ObservableCollection<string> uuids)
        {
            var req = new APackageRemoveRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                uuids = uuids
            };
            return await this.send<APackageRemoveResponse>("remove", HttpMethod.Post, req);
        }

        /// <summary>
        /// move
        /// </summary>
        /// <returns></returns>
        public async Task<AMoveResponse> Move()
        {
            var req = new AMoveRequset
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<AMoveResponse>("move", HttpMethod.Post, req);
        }

        /// <summary>
        /// move_cancel
        /// </summary>
        /// <returns></returns>
        public async Task<AResponse> MoveCancel()
        {
            var req = new ARequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<AResponse>("move_cancel", HttpMethod.Post, req);
        }

        /// <summary>
        /// Moving
        /// </summary>
        /// <param name="moving_code"></param>
        /// <returns></returns>
        public async Task<AAuthResponse> Moving(string moving_code)
        {
            // Sends the code with the OS and app version, and parses the reply with the same
            // response type as Auth.
            var req = new AMovingRequset
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                moving_code = moving_code,
                os = AUtil.GetOs(),
                app_version = AUtil.GetAppVersion()
            };
            return await this.send<AAuthResponse>("moving", HttpMethod.Post, req);
        }

        /// <summary>
        /// contacts
        /// </summary>
        /// <returns></returns>
        public async Task<AContactsResponse> Contacts()
        {
            var req = new AContactsRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            return await this.send<AContactsResponse>("contacts", HttpMethod.Post, req);
        }

        /// <summary>
        /// contact
        /// </summary>
        /// <param name="type"></param>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="contact_id"></param>
        /// <returns></returns>
        public async Task<AResponse> Contact(string type, string title, string message, ulong ? contact_id)
        {
            // contact_id is nullable, and passing null leaves the request's contact_id null.
            var req = new AContactRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                os = AUtil.GetOs(),
                app_version = AUtil.GetAppVersion(),
                title = title,
                type = type,
                message = message,
                contact_id = contact_id,
            };
            return await this.send<AResponse>("contact", HttpMethod.Post, req);
        }

        /// <summary>
        /// contact read
        /// </summary>
        /// <param name="contact_id"></param>
        /// <returns></returns>
        public async Task<AResponse> ContactRead(ulong contact_id)
        {
            var req = new ARequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
            };
            // The id becomes part of the path, so contact_id 42 posts to contacts/42 with a body
            // that holds only the two UUIDs.
            return await this.send<AResponse>("contacts/" + contact_id, HttpMethod.Post, req);
        }

        /// <summary>
        /// genre
        /// </summary>
        /// <returns></returns>
        public async Task<AGenreResponse> Genre()
        {
            var req = new AGenreRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid
            };
            return await this.send<AGenreResponse>("genre", HttpMethod.Post, req);
        }

        /// <summary>
        /// products
        /// </summary>
        /// <returns></returns>
        public async Task<AProductsResponse> Products()
        {
            // Uses the base ARequest, since only the two UUIDs are needed.
            var req = new ARequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid
            };
            return await this.send<AProductsResponse>("products", HttpMethod.Post, req);
        }

        /// <summary>
        /// Verify
        /// </summary>
        /// <returns></returns>
        public async Task<AAuthResponse> Verify(string code, string price, string token, string signature, string type)
        {
            // Forwards the five strings unchanged; nothing is validated before sending.
            var req = new AVerifyRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                code = code,
                price = price,
                token = token,
                signature = signature,
                type = type,
            };
            return await this.send<AAuthResponse>("verify", HttpMethod.Post, req);
        }

        /// <summary>
        /// Sales
        /// </summary>
        /// <returns></returns>
        public async Task<ASalesResponse> Sales(int page = -1, TagData tag = null, SortData sort = null, string genre = null, string name = null)
        {
            // With no sort, sortBy stays null and sortDesc false. With a sort, the statements
            // below leave sortBy as sort.sortBy, replacing the sort.name set in this initializer.
            // page defaults to -1 and is sent as given.
            var req = new ASalesRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                sortBy = sort?.name,
                sortDesc = sort != null ? sort.sortDesc : false,
                genre = genre,
                name = name,
                tag = tag?.name,
                page = page
            };
            if (tag != null)
                req.tag = tag.name;
            if (sort != null)
            {
                req.sortBy = sort.sortBy;
                req.sortDesc = sort.sortDesc;
            }
            return await this.send<ASalesResponse>("sales", HttpMethod.Post, req);
        }

        /// <summary>
        /// Buy
        /// </summary>
        /// <param name="packageUuid"></param>
        /// <returns></returns>
        public async Task<AAuthResponse> Buy(string packageUuid)
        {
            // Sends the package UUID and parses the reply with the same response type as Auth.
            var req = new ABuyRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                package_uuid = packageUuid
            };
            return await this.send<AAuthResponse>("buy", HttpMethod.Post, req);
        }

        /// <summary>
        /// Download
        /// </summary>
        public HttpRequestMessage DownloadRequest(ContentFileData contentFile)
        {
            // Builds the request without sending it, so the caller sends it and owns the returned
            // message. Any exception while building, such as a null contentFile, is logged and the
            // method returns null.
            try
            {
                HttpContent content = new StringContent(AJson.JsonSerialize(new AContentFileRequest
                {
                    device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                    user_uuid = App.Self.UserUuid,
                    content_file_uuid = contentFile.uuid
                }), Encoding.UTF8, "application/json");
                var url = AEnv.Self.getString("env_key_base_url", "") + "api/download";
                var md = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
                return md;
            }
            catch (Exception e)
            {
                ALog.Error(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Streaming
        /// </summary>
        /// <param name="contentFile"></param>
        /// <returns></returns>
        public async Task<Stream> StreamingRequest(ContentFileData contentFile)
        {
            // Posts directly rather than through send, so no WARNING wrapping applies. Any
            // exception, including the one EnsureSuccessStatusCode raises, is logged and turns
            // into a null return, so callers must check for null.
            try
            {
                HttpContent content = new StringContent(AJson.JsonSerialize(new AContentFileRequest
                {
                    device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                    user_uuid = App.Self.UserUuid,
                    content_file_uuid = contentFile.uuid
                }), Encoding.UTF8, "application/json");
                var client = new HttpClient();
                var url = AEnv.Self.getString("env_key_base_url", "") + "api/streaming";
                var res = await client.PostAsync(url, content);
                // An error status gives no stream rather than its error body.
                res.EnsureSuccessStatusCode();
                return await res.Content.ReadAsStreamAsync();
            }
            catch (Exception e)
            {
                ALog.Error(e.Message);
            }
            return null;
        }

        /// <summary>
        /// Serializes an AResponse with the given status and message, the shape send deserializes
        /// into T on its fallback paths.
        /// </summary>
        protected string errJson(string status, string msg)
        {
            var res = new AResponse();
            res.status = status;
            res.message = msg;
            return AJson.JsonSerialize(res);
        }

        /// セルフアクセス
        public static AApi Self => c_self ?? new AApi();

        /// <summary>
        /// Playlists
        /// </summary>
        /// <returns></returns>
        public async Task<APlaylistsResponse> Playlists()
        {
            var req = new ARequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid
            };
            return await this.send<APlaylistsResponse>("playlists", HttpMethod.Post, req);
        }

        /// <summary>
        /// Playlist
        /// </summary>
        /// <returns></returns>
        public async Task<APlaylistResponse> PlaylistCreate(PlaylistData data)
        {
            // The whole playlist object travels in the request's data field.
            var req = new APlaylistRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                data = data
            };
            return await this.send<APlaylistResponse>("playlists/store", HttpMethod.Post, req);
        }

        /// <summary>
        /// Playlist
        /// </summary>
        /// <returns></returns>
        public async Task<APlaylistResponse> PlaylistUpdate(PlaylistData data)
        {
            var req = new APlaylistRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                data = data
            };
            // The playlist id is appended to the path, so data must not be null; id 7, for
            // example, posts to playlists/update/7.
            return await this.send<APlaylistResponse>("playlists/update/" + data.id, HttpMethod.Post, req);
        }

        /// <summary>
        /// Playlists
        /// </summary>
        /// <returns></returns>
        public async Task<AResponse> PlaylistUpdateBatch(ObservableCollection<PlaylistData> playlists)
        {
            // Sends the full collection in a single request rather than one call per playlist.
            var req = new APlaylistsRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                playlists = playlists
            };
            return await this.send<AResponse>("playlists/update_batch", HttpMethod.Post, req);
        }


        /// <summary>
        /// Playlist DELETE
        /// </summary>
        /// <returns></returns>
        public async Task<AResponse> PlaylistDelete(PlaylistData data)
        {
            var req = new APlaylistRequest
            {
                device_uuid = AEnv.Self.getString("env_key_uuid", ""),
                user_uuid = App.Self.UserUuid,
                data = data
            };
            // send handles Delete in its POST branch, so this goes out as a POST to
            // playlists/delete/ plus the id, carrying the playlist in its body.
            return await this.send<AResponse>("playlists/delete/" + data.id, HttpMethod.Delete, req);
        }

    }
}
