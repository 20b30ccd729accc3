/*
 * Returns the current user's video folder path, as Environment.GetFolderPath gives it for the
 * MyVideos special folder.
 */
using System;

namespace Wmv2vwmv
{
	/// <summary>
	/// ファイルシステムに関する処理を提供します
	/// </summary>
	public static class FileSystem
	{
		#region 静的メソッド

		/// <summary>
		/// ユーザーのビデオフォルダーのパスを取得する
		/// </summary>
		/// <returns>ビデオフォルダーのパス</returns>
		public static string GetMyVideoFolderPath()
		{
			return Environment.GetFolderPath( Environment.SpecialFolder.MyVideos ) ;
		}

		#endregion
	}
}
