namespace PelriMex.native
{
	/// <summary>
	/// トースト
	/// </summary>
	public interface IToast
	{
		/// <summary>
		/// 表示
		/// </summary>
		void Show(string message, bool isLong = false);
	}
}
