/*
 * Starts the application by creating the shop-configured main window when Startup fires, then
 * showing it.
 */
using System;
using System.Windows;
using Wmv2vwmv;

namespace BelriNo
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		public App()
		{
			Startup += new StartupEventHandler( App_Startup );
		}

		void App_Startup(object sender, StartupEventArgs e)
		{
			// メインウインドウの設定と表示
			MainWindow = new Wmv2vwmv.MainWindow() { ShopName = "サンプルショップ", ShopDomain = "shop.example", HelpUri = new Uri( "http://www.shop.example/info/wmv2vwmv.php" ) } ;
			// Assigning MainWindow before Show makes this window the application's main window.
			MainWindow.Show() ;
		}
	}
}
