// 外部ライブラリ Luna.AsfFileUtility の代わりとなる小さな実装 (stubs/)。
using System;
using System.Text;

namespace Luna.AsfFileUtility
{
	/// <summary>
	/// Windows Media DRM のヘッダーを持つ Extended Content Encryption Object を表します
	/// </summary>
	public class ExtendedContentEncryptionObject : HeaderObject
	{
		/// <summary>
		/// Extended Content Encryption Object の GUID
		/// </summary>
		internal static readonly Guid ObjectId = new Guid( "298AE614-2622-4C17-B935-DAE07EE9289C" ) ;

		/// <summary>
		/// オブジェクトの本体から初期化を行う
		/// </summary>
		/// <param name="body">データサイズ (32bit) と UTF-16LE の WRMHEADER</param>
		internal ExtendedContentEncryptionObject( byte[] body )
		{
			int size = BitConverter.ToInt32( body, 0 ) ;
			this.Values["data"] = Encoding.Unicode.GetString( body, 4, size ).TrimEnd( '\0' ) ;
		}
	}
}
