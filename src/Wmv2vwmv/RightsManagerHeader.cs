/*
 * Parses a Windows Media DRM rights header, an XML document stored as UTF-16 text, into typed
 * properties. CanHandle checks whether a byte buffer begins with the header's opening tag. The
 * constructors take raw bytes or a string, and both run Parse after the parameterless constructor
 * has set empty defaults. Parse first collects the text of each element by name into a dictionary,
 * then copies the known elements into properties. Key, content and domain IDs are base64-encoded
 * GUIDs, and one that fails to decode keeps its empty default.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Wmv2vwmv
{
	/// <summary>
	/// Rights Manager Headerを表します
	/// </summary>
	public class RightsManagerHeader
	{
		#region 定数

		/// <summary>
		/// AES暗号化アルゴリズムを表します
		/// </summary>
		public const string AlgoIdAes = "AESCTR" ;

		/// <summary>
		/// DRMで使用するワイド文字1文字分のバイト数。
		/// </summary>
		public const int SizeOfDrmWchar = 2 ;

		#endregion

		#region 静的メソッド

		/// <summary>
		/// Windows Media DRMのヘッダーであると判断できるかどうかを調べます
		/// </summary>
		/// <param name="buffer">チェックするデータを含むバッファー</param>
		/// <returns>Windows Media DRMのヘッダーであると判断できる場合はtrue, それ以外の場合はfalse。</returns>
		public static bool CanHandle( byte[] buffer )
		{
			const string WindowsMediaDrmMessageHeaderString = "<WRMHEADER" ;
			// The tag has 10 characters at 2 bytes each, so the buffer needs at least 20 bytes. A
			// shorter buffer cannot match.
			if ( buffer.Length < WindowsMediaDrmMessageHeaderString.Length * SizeOfDrmWchar )
			{
				return false ;
			}

			// Unicode文字のため、16bit文字数で検査する必要がある
			try
			{
				// Only the first 20 bytes are decoded as little-endian UTF-16, so a match needs
				// the tag at the very start of the buffer.
				string bufferString = System.Text.Encoding.Unicode.GetString( buffer, 0, WindowsMediaDrmMessageHeaderString.Length * SizeOfDrmWchar ) ;
				return bufferString == WindowsMediaDrmMessageHeaderString ;
			}
			catch ( Exception )
			{
				/* Unicode文字に変換できなければそのまま戻る */
			}
			// This line is reached only when decoding throws.
			return false ;
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// XML文字列を取得または設定する
		/// </summary>
		public string XmlString
		{
			get ; protected set ;
		}

		/// <summary>
		/// バージョンを取得または設定する
		/// </summary>
		public Version Version
		{
			get ; protected set ;
		}

		/// <summary>
		/// XML要素名とデータを取得または設定する
		/// </summary>
		public Dictionary<string, string> Hash
		{
			get ; protected set ;
		}

		/// <summary>
		/// ContentKeyのビット長を取得または設定する
		/// </summary>
		public uint ContentKeyLength
		{
			get ; protected set ;
		}

		/// <summary>
		/// 暗号化に使用したアルゴリズムを取得または設定する
		/// </summary>
		public string Algorithm
		{
			get ; protected set ;
		}

		/// <summary>
		/// 実際にライセンス取得を行うLicenseServerへのURLを取得または設定する
		/// </summary>
		public string LicenseUrl
		{
			get ; protected set ;
		}

		/// <summary>
		/// DomainServiceIDを取得または設定する
		/// </summary>
		public Guid DomainServiceId
		{
			get ; protected set ;
		}

		/// <summary>
		/// コンテンツ暗号化キーIDを取得または設定する
		/// </summary>
		public Guid KeyId
		{
			get ; protected set ;
		}

		/// <summary>
		/// ContentIDを取得または設定する
		/// </summary>
		public Guid ContentId
		{
			get ; protected set ;
		}

		/// <summary>
		/// チェックサムを取得または設定する
		/// </summary>
		public string CheckSum
		{
			get ; protected set ;
		}

		#endregion

		#region 初期化

		/// <summary>
		/// 初期化を行う
		/// </summary>
		public RightsManagerHeader()
		{
			// Version, Algorithm, CheckSum and ContentKeyLength get no default here, so they stay
			// null or zero when their elements are absent.
			this.LicenseUrl = string.Empty ;
			this.KeyId = Guid.Empty ;
			this.ContentId = Guid.Empty ;
			this.DomainServiceId = Guid.Empty ;
		}

		/// <summary>
		/// バッファを指定して初期化を行う
		/// </summary>
		/// <param name="buffer">Rights Manager Headerが格納されたバッファ</param>
		public RightsManagerHeader( byte[] buffer )
			: this()
		{
			// The whole buffer is decoded as UTF-16 text before parsing.
			this.Parse( Encoding.Unicode.GetString( buffer, 0, buffer.Length ) ) ;
		}

		/// <summary>
		/// XML文字列を指定して初期化を行い、XMLを解析する
		/// </summary>
		/// <param name="xmlString">xml文字列</param>
		public RightsManagerHeader( string xmlString )
			: this()
		{
			this.Parse( xmlString ) ;
		}

		#endregion

		#region 解析

		/// <summary>
		/// 指定された文字列を解析する
		/// </summary>
		/// <param name="xmlString">解析する文字列</param>
		private void Parse( string xmlString )
		{
			this.XmlString = xmlString ;

			var data = new Dictionary<string, string>() ;
			StringReader reader = new StringReader( xmlString ) ;
			using ( XmlReader xml = XmlReader.Create( reader ) )
			{
				// Text is keyed by the most recent start tag. An end tag resets the key to empty,
				// so text after it is stored under the empty key.
				string currentElementName = string.Empty ;
				while ( xml.Read() )
				{
					switch ( xml.NodeType )
					{
						case XmlNodeType.Element :
							// Nesting is flattened: only the innermost element name is used, so
							// text in a KID element is stored under KID whatever its parent.
							currentElementName = xml.Name ;
							if ( currentElementName == "WRMHEADER" )
							{
								// The version attribute must be present and in a form Version
								// accepts. Otherwise the constructor throws.
								this.Version = new Version( xml.GetAttribute( "version" ) ) ;
							}
							break ;
						case XmlNodeType.EndElement :
							currentElementName = string.Empty ;
							break ;
						case XmlNodeType.Text :
							// A repeated element name overwrites the earlier value, so the last
							// occurrence wins.
							data[currentElementName] = xml.Value ;
							break ;
					}
				}
			}

			if ( data.ContainsKey( "KEYLEN" ) )
			{
				// uint.Parse throws on a non-numeric or negative KEYLEN, and that exception
				// escapes the constructor.
				this.ContentKeyLength = uint.Parse( data["KEYLEN"] ) ;
			}

			if ( data.ContainsKey( "ALGID" ) )
			{
				this.Algorithm = data["ALGID"] ;
			}

			if ( data.ContainsKey( "LA_URL" ) )
			{
				this.LicenseUrl = data["LA_URL"] ;
			}

			// LAINFO is read after LA_URL, so when both exist LicenseUrl ends up holding LAINFO.
			if ( data.ContainsKey( "LAINFO" ) )
			{
				this.LicenseUrl = data["LAINFO"] ;
			}

			if ( data.ContainsKey( "KID" ) )
			{
				try
				{
					// The decoded bytes must number exactly 16 to form a Guid. Bad base64 or any
					// other length is swallowed, and KeyId stays Guid.Empty.
					this.KeyId = new Guid( Convert.FromBase64String( data["KID"] ) ) ;
				}
				catch ( Exception /* ignore exception */)
				{
				}
			}

			if ( data.ContainsKey( "CID" ) )
			{
				try
				{
					// ContentId follows the same rule as KeyId.
					this.ContentId = new Guid( Convert.FromBase64String( data["CID"] ) ) ;
				}
				catch ( Exception /* ignore exception */)
				{
				}
			}

			if ( data.ContainsKey( "DS_ID" ) )
			{
				try
				{
					this.DomainServiceId = new Guid( Convert.FromBase64String( data["DS_ID"] ) ) ;
				}
				catch ( Exception /* ignore exception */)
				{
				}
			}

			if ( data.ContainsKey( "CHECKSUM" ) )
			{
				this.CheckSum = data["CHECKSUM"] ;
			}

			// Hash is assigned last and holds every collected element's text, including elements
			// that have no property of their own.
			this.Hash = data ;
		}

		#endregion
	}
}
