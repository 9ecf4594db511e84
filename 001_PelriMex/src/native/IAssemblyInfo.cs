using System.Threading.Tasks;

namespace PelriMex.native
{
	public interface IAssemblyInfo
	{
		/// <summary>
		/// バージョンを取得
		/// </summary>
		string GetVersion();

		/// <summary>
		/// ビルド番号を取得
		/// </summary>
		int GetBuild();

		/// <summary>
		/// プレイをＩＤを取得
		/// </summary>
		string GetId();

		/// <summary>
		/// リソースファイルparh取得
		/// </summary>
		string GetHtmlFilePath();

		Task<string> GetFcmToken();

		Task<bool> IsCameraPermission();
		void RequestCameraPermission();

		double GetUsableSpace(string path);

		Task<bool?> GetNotificationSetting();

		/// <summary>
		/// アプリを終了
		/// </summary>
		void Quit();

	}
}
