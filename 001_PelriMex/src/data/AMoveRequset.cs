namespace PelriMex.data
{
    /// <summary>
	/// 端末引越しリクエスト
	/// 
	/// [POST] /move
	/// </summary>
    public class AMoveRequset : ARequest
    {
    }
}
