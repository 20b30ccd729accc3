// 外部ライブラリ Luna.AsfFileUtility の代わりとなる小さな実装 (stubs/)。
using System;
using System.Collections.Generic;

namespace Luna.AsfFileUtility
{
	/// <summary>
	/// ヘッダーオブジェクトをファイルの順に保持します
	/// </summary>
	public class HeaderObjects : List<HeaderObject>
	{
		/// <summary>
		/// 指定された型と同じ型の最初のオブジェクトを探す
		/// </summary>
		/// <param name="type">探すオブジェクトの型</param>
		/// <returns>見つかったオブジェクト。見つからない場合は null</returns>
		public HeaderObject FindHeaderObject( Type type )
		{
			return this.Find( o => o.GetType() == type ) ;
		}
	}
}
