/*
 * Builds minimal ASF files in memory, writes each one to a temporary file and reads it back
 * through GetHeaderObjects and FindHeaderObject. The tests then check what RightsManagerHeader
 * extracts from the WRMHEADER XML. AsfHeader makes a header with exactly one child object.
 * LicenseUrlOf returns null when that child is not an encryption object.
 */
using System;
using System.IO;
using System.Text;
using Luna.AsfFileUtility;
using Xunit;

namespace Wmv2vwmv.Tests
{
	/// <summary>
	/// 変換の判定 (ASFヘッダーの読み取りと Rights Manager Header の解析) を検査します
	/// </summary>
	public class ConvertTests
	{
		private const string Header = "<WRMHEADER version=\"2.0.0.0\"><DATA><LA_URL>http://license.shop.example/get</LA_URL></DATA></WRMHEADER>" ;

		/// <summary>
		/// 1つのオブジェクトを持つ ASF ヘッダーを作る
		/// </summary>
		private static byte[] AsfHeader( string objectId, byte[] body )
		{
			var ms = new MemoryStream() ;
			var w = new BinaryWriter( ms ) ;
			w.Write( new Guid( "75B22630-668E-11CF-A6D9-00AA0062CE6C" ).ToByteArray() ) ;
			// The header object's size is its own 30 bytes (GUID 16, size 8, count 4, reserved 2)
			// plus the child's 24-byte header and its body, so an 80-byte body gives 134.
			w.Write( (ulong)( 30 + 24 + body.Length ) ) ;
			w.Write( 1u ) ;
			// These are the two reserved bytes, which the reader skips without checking their
			// values.
			w.Write( new byte[] { 1, 2 } ) ;
			w.Write( new Guid( objectId ).ToByteArray() ) ;
			// The child's size includes its 24-byte header, which GetHeaderObjects subtracts to
			// know how many body bytes to read.
			w.Write( (ulong)( 24 + body.Length ) ) ;
			w.Write( body ) ;
			return ms.ToArray() ;
		}

		/// <summary>
		/// WorkerWindow と同じ手順でファイルを読み、ライセンスURLを得る
		/// </summary>
		private static string LicenseUrlOf( byte[] file )
		{
			string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".wmv" ) ;
			File.WriteAllBytes( path, file ) ;
			try
			{
				using ( FileStream fs = File.Open( path, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				{
					// With throwOnError false, bad data returns the objects read so far instead of
					// throwing. With leaveOpen false, GetHeaderObjects disposes the stream itself.
					HeaderObjects hds = HeaderObject.GetHeaderObjects( fs, false, false ) ;
					var encryptionObject = hds.FindHeaderObject( typeof( ExtendedContentEncryptionObject ) ) ;
					return encryptionObject == null ? null : new RightsManagerHeader( encryptionObject["data"] as string ).LicenseUrl ;
				}
			}
			finally
			{
				// This runs in finally, so the temporary file is removed even when reading or
				// parsing throws.
				File.Delete( path ) ;
			}
		}

		[Fact]
		public void ShopHeaderGivesLicenseUrlOnShopDomain()
		{
			// The body layout the encryption object constructor reads is a 32-bit byte count, then
			// the UTF-16 text. The trailing NUL is counted here and trimmed there.
			byte[] xml = Encoding.Unicode.GetBytes( Header + "\0" ) ;
			var body = new byte[4 + xml.Length] ;
			BitConverter.GetBytes( xml.Length ).CopyTo( body, 0 ) ;
			xml.CopyTo( body, 4 ) ;

			Assert.Contains( "shop.example", LicenseUrlOf( AsfHeader( "298AE614-2622-4C17-B935-DAE07EE9289C", body ) ) ) ;
			// Any other GUID is stored as a plain HeaderObject, so no encryption object is found
			// and the URL is null.
			Assert.Null( LicenseUrlOf( AsfHeader( "8CABDCA1-A947-11CF-8EE4-00C00C205365", new byte[80] ) ) ) ;
		}

		[Fact]
		public void HeaderFieldsAreParsedAndLaInfoWinsOverLaUrl()
		{
			// KID is the Base64 of the GUID's byte-array form, so the header must decode it back
			// to the same GUID.
			string kid = Convert.ToBase64String( Guid.Parse( "11111111-2222-3333-4444-555555555555" ).ToByteArray() ) ;
			var h = new RightsManagerHeader(
				"<WRMHEADER version=\"4.0.0.0\"><DATA><KEYLEN>7</KEYLEN><ALGID>AESCTR</ALGID>" +
				"<LA_URL>http://other.example/</LA_URL><LAINFO>http://shop.example/la</LAINFO>" +
				"<KID>" + kid + "</KID><CID>" + Convert.ToBase64String( new byte[8] ) + "</CID><DS_ID>" + kid + "</DS_ID>" +
				"<CHECKSUM>abc=</CHECKSUM></DATA></WRMHEADER>" ) ;

			// LA_URL and LAINFO are both present, and the LAINFO value is the one expected.
			Assert.Equal( "http://shop.example/la", h.LicenseUrl ) ;
			Assert.Equal( new Version( 4, 0, 0, 0 ), h.Version ) ;
			Assert.Equal( 7u, h.ContentKeyLength ) ;
			Assert.Equal( RightsManagerHeader.AlgoIdAes, h.Algorithm ) ;
			Assert.Equal( "abc=", h.CheckSum ) ;
			Assert.Equal( Guid.Parse( "11111111-2222-3333-4444-555555555555" ), h.KeyId ) ;
			Assert.Equal( h.KeyId, h.DomainServiceId ) ;
			Assert.Equal( Guid.Empty, h.ContentId ) ;
		}

		[Fact]
		public void CanHandleAndByteConstructorReadUtf16Header()
		{
			byte[] utf16 = Encoding.Unicode.GetBytes( Header ) ;

			// The same text encoded as UTF-8 is rejected, and so is a 19-byte zero array; only the
			// UTF-16 form passes.
			Assert.True( RightsManagerHeader.CanHandle( utf16 ) ) ;
			Assert.Equal( "http://license.shop.example/get", new RightsManagerHeader( utf16 ).LicenseUrl ) ;
			Assert.False( RightsManagerHeader.CanHandle( Encoding.UTF8.GetBytes( Header ) ) ) ;
			Assert.False( RightsManagerHeader.CanHandle( new byte[19] ) ) ;
		}
	}
}
