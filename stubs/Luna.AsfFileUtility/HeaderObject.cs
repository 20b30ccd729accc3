// 外部ライブラリ Luna.AsfFileUtility の代わりとなる小さな実装 (stubs/)。
// Wmv2vwmv の WorkerWindow が呼ぶメンバーだけを持ち、ASF ヘッダーを実際に読み取る。
using System;
using System.Collections.Generic;
using System.IO;

namespace Luna.AsfFileUtility
{
	/// <summary>
	/// ASF Header Object に含まれる1つのオブジェクトを表します
	/// </summary>
	public class HeaderObject
	{
		#region 定数

		/// <summary>
		/// ASF Header Object の GUID
		/// </summary>
		private static readonly Guid AsfHeaderObjectId = new Guid( "75B22630-668E-11CF-A6D9-00AA0062CE6C" ) ;

		/// <summary>
		/// オブジェクトヘッダー (GUID 16バイトとサイズ 8バイト) のバイト数
		/// </summary>
		private const int ObjectHeaderSize = 24 ;

		#endregion

		#region プロパティ

		/// <summary>
		/// 名前ごとの値
		/// </summary>
		protected readonly Dictionary<string, object> Values = new Dictionary<string, object>() ;

		/// <summary>
		/// 指定された名前の値を取得する。持たない名前では null を返す
		/// </summary>
		public object this[string name]
		{
			get
			{
				object value ;
				return this.Values.TryGetValue( name, out value ) ? value : null ;
			}
		}

		#endregion

		#region 静的メソッド

		/// <summary>
		/// ストリームの先頭にある ASF Header Object を読み、含まれるオブジェクトをファイルの順に返す
		/// </summary>
		/// <param name="stream">ASF ファイルのストリーム</param>
		/// <param name="leaveOpen">false の場合、読み終えたストリームを閉じる</param>
		/// <param name="throwOnError">false の場合、読めなかったときは例外を投げずに、それまでに読んだオブジェクトを返す</param>
		/// <returns>ヘッダーオブジェクトの一覧</returns>
		public static HeaderObjects GetHeaderObjects( Stream stream, bool leaveOpen, bool throwOnError )
		{
			var objects = new HeaderObjects() ;
			try
			{
				var reader = new BinaryReader( stream ) ;
				if ( ReadGuid( reader ) != AsfHeaderObjectId )
				{
					throw new InvalidDataException( "ASF Header Object がありません" ) ;
				}
				reader.ReadUInt64() ;
				uint count = reader.ReadUInt32() ;
				reader.ReadBytes( 2 ) ;

				for ( uint i = 0 ; i < count ; i++ )
				{
					Guid id = ReadGuid( reader ) ;
					int bodySize = checked( (int)( reader.ReadUInt64() - ObjectHeaderSize ) ) ;
					byte[] body = reader.ReadBytes( bodySize ) ;
					if ( body.Length != bodySize )
					{
						throw new EndOfStreamException() ;
					}
					objects.Add( id == ExtendedContentEncryptionObject.ObjectId ? new ExtendedContentEncryptionObject( body ) : new HeaderObject() ) ;
				}
			}
			catch ( Exception ) when ( !throwOnError )
			{
			}
			finally
			{
				if ( !leaveOpen )
				{
					stream.Dispose() ;
				}
			}
			return objects ;
		}

		/// <summary>
		/// 16バイトの GUID を読む
		/// </summary>
		private static Guid ReadGuid( BinaryReader reader )
		{
			byte[] bytes = reader.ReadBytes( 16 ) ;
			if ( bytes.Length != 16 )
			{
				throw new EndOfStreamException() ;
			}
			return new Guid( bytes ) ;
		}

		#endregion
	}
}
