using System;

namespace Wmv2vwmv
{
	/// <summary>
	/// ファイルシステムに関する処理を提供します
	/// </summary>
	public static class FileSystem
	{
		/// <summary>
		/// ユーザーのビデオフォルダーのパスを取得する
		/// </summary>
		/// <returns>ビデオフォルダーのパス</returns>
		public static string GetMyVideoFolderPath()
		{
			return Environment.GetFolderPath( Environment.SpecialFolder.MyVideos ) ;
		}
	}
}
