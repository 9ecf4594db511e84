namespace PelriMex.native
{
	/// <summary>
	/// オーディオ
	/// </summary>
	public interface IAudio
	{
		/// <summary>
		/// 再生
		/// </summary>
		bool Play(string filename);
	}
}
