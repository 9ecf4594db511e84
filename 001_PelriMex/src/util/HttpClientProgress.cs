/*
 * Downloads an HTTP response body to a file, raising progress events and allowing cancellation.
 * StartDownload sends the request on the thread pool and returns as soon as the headers arrive.
 * DownloadFileFromHttpResponse rejects failing status codes and JSON bodies, and
 * ProcessContentStream copies the stream to disk. Errors are not thrown to the caller; they are
 * recorded in IsError and Message. Cancel and Dispose use the client and token that StartDownload
 * creates, so they must come after it has started.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using PelriMex.data;

namespace PelriMex.util
{
	public class HttpClientProgress : IDisposable
	{
		private HttpRequestMessage mMsg;
		private string mSaveFilename;
		/// <summary>
		/// loaded and total are byte counts; total is null when the response has no Content-Length.
		/// </summary>
		public delegate void ProgressChangedHandler(object sender, double? loaded, double? total);
		public event ProgressChangedHandler ProgressChanged;
		private HttpClient mHttpClient;
		private CancellationTokenSource mCancelToken;
		private string mMessage = "";
		private bool mIsError = false;
		private bool mIsCancel = false;

		public HttpClientProgress(HttpRequestMessage msg, string filename)
		{
			this.mMsg = msg;
			this.mSaveFilename = filename;
		}

		public async Task StartDownload()
		{
			// Any exception from sending, the status check or the copy ends the download without
			// throwing, so the caller must check IsError afterwards.
			await Task.Run(async () => {
				ALog.Info("ダウンロード開始");
				this.mCancelToken = new CancellationTokenSource();
				this.mIsCancel = false;
				// The one-day timeout leaves room for large files. ResponseHeadersRead lets the
				// body be streamed instead of buffered in memory.
				this.mHttpClient = new HttpClient { Timeout = TimeSpan.FromDays(1) };
				try {
					using (var response = await this.mHttpClient.SendAsync(this.mMsg, HttpCompletionOption.ResponseHeadersRead, mCancelToken.Token)) {
						ALog.Info("ヘッダーのロード完了");
						ALog.Info("total =" + response.Content.Headers.ContentLength);
						ALog.Info("type =" + response.Content.Headers.ContentType);
						await DownloadFileFromHttpResponse(response);
					}
				}
				catch(Exception e) {
					ALog.Error(e.Message);
					this.mMessage = e.Message;
					this.mIsError = true;
					return;
				}
			});
			ALog.Info("download finish.");
		}

		private async Task DownloadFileFromHttpResponse(HttpResponseMessage response)
		{
			// A non-success status throws here, and the catch in StartDownload records its
			// message.
			response.EnsureSuccessStatusCode();
			var totalBytes = response.Content.Headers.ContentLength;

			using (var contentStream = await response.Content.ReadAsStreamAsync()) {
				ALog.Info("Content Streamのロード完了");
				// A JSON body is read as a server error object and its message is copied to
				// Message; no file is written.
				if (response.Content.Headers.ContentType.MediaType == "application/json") {
					this.mIsError = true;
					try {
						var serializer = new DataContractJsonSerializer(typeof(AResponse));
						var obj = (AResponse)serializer.ReadObject(contentStream);
						this.mMessage = obj.message;
					}
					catch (Exception e) {
						this.mMessage = e.Message;
					}
					return;
				}
				await ProcessContentStream(totalBytes, contentStream);
			}
		}

		private async Task ProcessContentStream(long? totalBytes, Stream contentStream)
		{
			var totalBytesRead = 0L;
			var readCount = 0L;
			// Progress fires every 100 reads, which is at most 819200 bytes (100 × 8192) between
			// events, and once more at the end.
			var buffer = new byte[8192];
			var isMoreToRead = true;
			int errCnt = 0;

			//ディレクトリが存在しなかったら作る
			var dirname = Path.GetDirectoryName(this.mSaveFilename);
			if (!Directory.Exists(dirname)) {
				Directory.CreateDirectory(dirname);
			}

			// FileMode.Create truncates any existing file at this path.
			using (var fileStream = new FileStream(this.mSaveFilename, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
			{
				// A failed read or write loses its chunk, so it sets IsError; reading goes on, and
				// after more than 10 failures the loop stops.
				do {
					try {
						// Cancel makes a pending ReadAsync throw, which the catch counts as an
						// error; the next pass then sees the token and breaks.
						if (this.mCancelToken.IsCancellationRequested) {
							break;
						}
						var read = await contentStream.ReadAsync(buffer, 0, buffer.Length, this.mCancelToken.Token);
						var bytesRead = read;
						if (bytesRead == 0) {
							isMoreToRead = false;
							TriggerProgressChanged(totalBytes, totalBytesRead);
							continue;
						}

						await fileStream.WriteAsync(buffer, 0, bytesRead);

						totalBytesRead += bytesRead;
						readCount++;

						if (readCount % 100 == 0) {
							TriggerProgressChanged(totalBytes, totalBytesRead);
						}
					}
					catch (Exception e) {
						ALog.Error(e.Message);
						this.mIsError = true;
						if (++errCnt > 10) {
							break;
						}
					}
				}
				while (isMoreToRead);
			}
			// A cancelled download leaves no partial file behind.
			if (this.mCancelToken.IsCancellationRequested) {
				if (File.Exists(this.mSaveFilename)) {
					File.Delete(this.mSaveFilename);
				}
			}
		}

		private void TriggerProgressChanged(long? totalSize, long loadeds)
		{
			if (ProgressChanged == null || this.mCancelToken.IsCancellationRequested) {
				return;
			}

			double? progressPercentage = null;
			if (totalSize.HasValue) {
				// Used only in the log: 409600 of 819200 bytes gives 50. The event itself gets raw
				// byte counts.
				progressPercentage = Math.Round((double)loadeds / (double)totalSize.Value * 100, 2);
			}
			ALog.Info("Progress:" + loadeds + "/" + totalSize + "(" + progressPercentage + ")");
			ProgressChanged(this, loadeds, totalSize);
		}

		/// <summary>
		/// Cancelling the token stops the read loop and leads to the file being deleted.
		/// </summary>
		public void Cancel()
		{
			ALog.Info("ダウンロードキャンセルリクエスト");
			this.mIsCancel = true;
			this.mCancelToken.Cancel();
			this.mHttpClient.CancelPendingRequests();
		}

		public void Dispose()
		{
			if (null != this.mHttpClient) {
				this.mHttpClient.Dispose();
			}

			if (null != this.mCancelToken) {
				this.mCancelToken.Dispose();
			}
		}

		public bool IsError {
			get {
				return this.mIsError;
			}
		}

		public bool IsCancel {
			get {
				return this.mIsCancel;
			}
		}

		public string Message {
			get {
				return this.mMessage;
			}
		}
	}
}
