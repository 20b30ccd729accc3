/*
 * Shows the about box. The constructor builds the XAML content and then fills in the version from
 * the entry assembly. ApplicationName reads and writes the name text block directly.
 */
using System.Reflection;
using System.Windows;

namespace Wmv2vwmv
{
	/// <summary>
	/// AboutBoxWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class AboutBoxWindow : Window
	{
		#region プロパティ

		/// <summary>
		/// アプリケーション名を取得または設定する
		/// </summary>
		public string ApplicationName
		{
			get { return this.ApplicationNameText.Text ; }
			set { this.ApplicationNameText.Text = value ; }
		}

		#endregion

		#region 初期化

		/// <summary>
		/// 初期化を行い、実行中のプログラムのバージョンを表示する
		/// </summary>
		public AboutBoxWindow()
		{
			// This must come first, because the named text elements exist only after
			// InitializeComponent loads the XAML.
			InitializeComponent();

			this.VersionText.Text = string.Format( "バージョン {0}", Assembly.GetEntryAssembly().GetName().Version ) ;
		}

		#endregion
	}
}
