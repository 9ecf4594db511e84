namespace PelriMex.data
{
    /// <summary>
	/// ジャンルリクエスト
	/// 
	/// [POST] /genres
	/// </summary>
    public class AGenreRequest : ARequest
    {
    }
}
