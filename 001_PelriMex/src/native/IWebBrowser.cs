using System;

namespace PelriMex.native
{
	/// <summary>
	/// ブラウザ
	/// </summary>
	public interface IWebBrowser
	{
		/// <summary>
		/// 開く
		/// </summary>
		void Open(Uri uri);
	}
}
