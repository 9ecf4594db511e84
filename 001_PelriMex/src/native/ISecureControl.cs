namespace PelriMex.native
{
	public interface ISecureControl
	{
		/// <summary>
		/// キャプチャー拒否
		/// </summary>
		void SetCaptureEnabled(bool enabled);

		/// <summary>
		/// A null result is allowed, presumably for a platform that cannot report this.
		/// </summary>
		bool? GetCaptureEnabled();

		/// <summary>
		/// 動画中かどうか
		/// </summary>
		bool? IsCapture();
	}
}
