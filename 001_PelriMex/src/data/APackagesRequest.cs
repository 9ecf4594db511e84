namespace PelriMex.data
{
    /// <summary>
	/// パッケージ一覧
	/// 
	/// [POST] /packeges
	/// </summary>
    public class APackagesRequest : ARequest
    {
    }
}
