/*
 * Lets the user pick a folder and rename the shop's wmv files in it to vwmv. The caller sets
 * ShopName, ShopDomain and HelpUri before the window loads, and the Loaded handler builds the
 * title and description from ShopName. On convert, the folder and domain go to a WorkerWindow that
 * is shown modally, and its counts are then reported in a message box. The folder is held only in
 * the text box, which TargetDirectory reads and writes. The exit, help and version command
 * handlers always report their command as executable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using System.Diagnostics;

namespace Wmv2vwmv
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region -- コントロール変数 --

        #region メニュー

        #region 終了

        private void CanExecuteExit( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true ;
        }

        private void ExecutedExit( object sender, ExecutedRoutedEventArgs e )
        {
            Close() ;
        }

        #endregion

        #region ヘルプ

        private void CanExecuteHelp( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true ;
        }

        private void ExecutedHelp( object sender, ExecutedRoutedEventArgs e )
        {
            // A null HelpUri makes the help command do nothing. Otherwise the absolute URI is
            // handed to Process.Start to open.
            if ( HelpUri != null )
                Process.Start( HelpUri.AbsoluteUri ) ;
        }

        #endregion

        #region バージョン

        private void CanExecuteVersion( object sender, CanExecuteRoutedEventArgs e )
        {
            e.CanExecute = true ;
        }

        private void ExecutedVersion( object sender, ExecutedRoutedEventArgs e )
        {
            var box = new AboutBoxWindow() ;
            // The about box shows this window's title, which Loaded has already built from
            // ShopName.
            box.ApplicationName = Title ;
            box.ShowDialog() ;
        }

        #endregion

        #endregion

        #endregion

        public MainWindow()
        {
            // Both default to empty strings, so the formatting in Loaded and the worker's domain
            // match still get non-null strings when the caller sets nothing.
            ShopName = string.Empty ;
            ShopDomain = string.Empty ;
            ResizeMode = System.Windows.ResizeMode.CanMinimize ;
            InitializeComponent();

            // Text is filled in on Loaded, not here, because the caller's object initializer sets
            // ShopName only after the constructor returns.
            this.Loaded += new RoutedEventHandler( MainWindow_Loaded ) ;
        }

        void MainWindow_Loaded( object sender, RoutedEventArgs e )
        {
            // ウインドウ名の設定
            this.Title = string.Format( "{0}拡張子変換ツール", this.ShopName ) ;
            this.ShortDescriptionTextBlock.Text =
                string.Format( "以下のフォルダーとそのサブフォルダーにあるwmvファイルの拡張子をvwmvに変換します。変換する対象は{0}のファイルのみです。", this.ShopName ) ;

            // 対象ディレクトリの設定
            string directory = FileSystem.GetMyVideoFolderPath() ;
            // The trailing separator is trimmed, so a Videos folder path ending in a backslash is
            // shown ending in Videos.
            this.DirectoryTextBox.Text = directory.TrimEnd( System.IO.Path.DirectorySeparatorChar ) ;

            // イベントハンドラー
            this.FolderButton.Click += new RoutedEventHandler( FolderButton_Click ) ;
            this.ConvertButton.Click += new RoutedEventHandler( ConvertButton_Click ) ;
        }

        void ConvertButton_Click( object sender, RoutedEventArgs e )
        {
            string path = this.DirectoryTextBox.Text ;
            // The box is editable, so the typed path is checked before any work starts. A missing
            // folder ends the click with a message.
            if ( !System.IO.Directory.Exists( path ) )
            {
                MessageBox.Show( "対象のフォルダーが見つかりませんでした。選択したフォルダーを確認してください", this.Title ) ;
                return ;
            }

            // 処理開始
            WorkerWindow wind = new WorkerWindow() { Title = this.Title, TargetDirectory = this.TargetDirectory, TargetDomain = this.ShopDomain } ;
            // ShowDialog blocks until the worker window closes, either on completion or on cancel.
            wind.ShowDialog() ;

            string message = string.Empty ;
            // The not-found message appears only after a run that was not cancelled. A cancelled
            // run with nothing processed shows no message.
            if ( !wind.IsCancelled )
            {
                if ( wind.TotalTargetFile == 0 )
                {
                    message = "対象のwmvファイルが見つかりませんでした";
                }
            }
            // Any processed file replaces that text with a summary, cancelled or not. For example,
            // 3 succeeded and 1 failed give TotalTargetFile 4, so the message reports 3 converted
            // out of 4.
            if ( wind.TotalTargetFile > 0 )
            {
                message = string.Format( @"{2}ファイル中、{0}ファイルの拡張子を変換しました", wind.TotalSucceededFile, wind.TotalFailedFile, wind.TotalTargetFile ) ;
            }

            if ( !string.IsNullOrEmpty( message ) )
            {
                MessageBox.Show( message, this.Title ) ;
            }
        }

        void FolderButton_Click( object sender, RoutedEventArgs e )
        {
            using ( System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog() )
            {
                // The dialog opens at the current folder. Cancelling it leaves the text box
                // unchanged.
                folder.SelectedPath = this.TargetDirectory ;
                System.Windows.Forms.DialogResult dr = folder.ShowDialog() ;
                if ( dr == System.Windows.Forms.DialogResult.OK )
                {
                    this.TargetDirectory = folder.SelectedPath ;
                }
            }
        }

        /// <summary>
        /// ショップ名を取得または設定する
        /// </summary>
        public string ShopName
        {
            get ; set ;
        }

        /// <summary>
        /// 対象処理を行うドメインを取得または設定する
        /// </summary>
        public string ShopDomain
        {
            get ; set ;
        }

        /// <summary>
        /// ヘルプURIを取得または設定する
        /// </summary>
        public Uri HelpUri
        {
            get ; set ;
        }

        /// <summary>
        /// 対象ディレクトリパスを取得または設定する
        /// </summary>
        public string TargetDirectory
        {
            // Typing and the browse dialog both change this value, which ConvertButton_Click then
            // uses.
            get { return this.DirectoryTextBox.Text ; }
            set { this.DirectoryTextBox.Text = value ; }
        }
    }
}
