using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using System.Threading;

namespace Wmv2vwmv
{
	/// <summary>
	/// WorkerWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class WorkerWindow : Window
	{
		#region プロパティ

		/// <summary>
		/// 処理対象ディレクトリを取得または設定する
		/// </summary>
		public string TargetDirectory
		{
			get ; set ;
		}

		/// <summary>
		/// 処理対象のドメイン名を取得または設定する
		/// </summary>
		public string TargetDomain
		{
			get ; set ;
		}

		/// <summary>
		/// 見つかったファイルの総数を取得する
		/// </summary>
		public int TotalFoundFile
		{
			get ;
			protected set ;
		}

		/// <summary>
		/// 見つかったファイルのうち、対象となるファイルの総数を取得する
		/// </summary>
		public int TotalTargetFile
		{
			// Derived rather than stored. Found files that are not the shop's are in neither
			// count, but a file that cannot be opened counts as failed.
			get { return this.TotalSucceededFile + this.TotalFailedFile ; }
		}

		/// <summary>
		/// 処理を終了した件数を取得する
		/// </summary>
		public int TotalSucceededFile
		{
			get ;
			protected set ;
		}

		/// <summary>
		/// 処理に失敗した件数を取得する
		/// </summary>
		public int TotalFailedFile
		{
			get ;
			protected set ;
		}

		/// <summary>
		/// 処理がキャンセルされたかどうかを取得する
		/// </summary>
		public bool IsCancelled
		{
			get ;
			protected set ;
		}

		#endregion

		#region プロパティ - プライベート

		/// <summary>
		/// バックグラウンドワーカー
		/// </summary>
		private BackgroundWorker worker ;

		/// <summary>
		/// 状態変更のメッセージを取得または設定する
		/// </summary>
		protected string ProgressMessage
		{
			set
			{
				// Callable from the worker thread. BeginInvoke posts the text change to the UI
				// thread without waiting.
				this.Dispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( delegate
				{
					ProgressText.Text = value ;
				} ) ) ;
			}
		}

		#endregion

		#region メソッド

		/// <summary>
		/// デバッグ用メッセージの表示
		/// </summary>
		/// <param name="message">表示するメッセージ</param>
		private static void ShowWindowsMessage( string message )
		{
			MessageBox.Show( message ) ;
		}

		#endregion

		#region 初期化

		/// <summary>
		/// 初期化を行う
		/// </summary>
		public WorkerWindow()
		{
			this.Title = string.Empty ;
			this.ResizeMode = System.Windows.ResizeMode.CanMinimize ;
			this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner ;
			InitializeComponent();

			this.Loaded += new RoutedEventHandler( WorkerWindow_Loaded ) ;
			this.Closing += new CancelEventHandler( WorkerWindow_Closing ) ;
			this.CancelButton.Click += new RoutedEventHandler( CancelButton_Click ) ;

			this.TargetDirectory = string.Empty ;
			this.TargetDomain = string.Empty ;
			// Zeroed so the caller reads 0 if the window closes before any work runs.
			this.TotalFoundFile = this.TotalSucceededFile = this.TotalFailedFile = 0 ;
			this.IsCancelled = false ;

			this.ProgressMessage = string.Empty ;
		}

		#endregion

		#region コントロールイベントハンドラー

		void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			Close() ;
		}

		/// <summary>
		/// Every close, including the cancel button, goes through Cancel.
		/// </summary>
		void WorkerWindow_Closing( object sender, CancelEventArgs e )
		{
			this.Cancel() ;
		}

		#endregion

		void WorkerWindow_Loaded( object sender, RoutedEventArgs e )
		{
			Execute() ;
		}

		/// <summary>
		/// バックグラウンド処理を実行する
		/// </summary>
		private void Execute()
		{
			this.worker = new BackgroundWorker() ;
			this.worker.WorkerReportsProgress = true ;
			this.worker.WorkerSupportsCancellation = true ;
			this.worker.DoWork += new DoWorkEventHandler( worker_DoWork ) ;
			this.worker.ProgressChanged += new ProgressChangedEventHandler( worker_ProgressChanged ) ;
			this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( worker_RunWorkerCompleted ) ;
			this.worker.RunWorkerAsync() ;
		}

		void worker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
		{
			// Cleared before DialogResult is set. Setting it closes the window and runs Closing,
			// and a null worker keeps that close from marking the run cancelled.
			this.worker = null ;
			try
			{
				if ( !this.IsCancelled )
				{
					// Setting DialogResult closes the dialog. It can throw if the window is
					// already closing, and that exception is swallowed.
					this.DialogResult = true ;
				}
			}
			catch ( Exception /* ignore exception */)
			{
			}
		}

		void worker_ProgressChanged( object sender, ProgressChangedEventArgs e )
		{
			this.ProgressBar.Value = e.ProgressPercentage ;
		}

		private void FindFile( string directory, List<string> files )
		{
			// Cancellation is checked between each directory listing, so a cancelled search
			// returns a partial list.
			if ( this.worker.CancellationPending )
			{
				return ;
			}

			// Only this folder's files are listed here. Subfolders are covered by the recursion
			// below.
			// A folder that cannot be listed, such as one without read permission, is skipped and
			// the search goes on with the other folders.
			try
			{
				string[] fns = Directory.GetFiles( directory, "*.wmv", SearchOption.TopDirectoryOnly ) ;
				files.AddRange( fns ) ;
			}
			catch ( Exception /* ignore exception */ )
			{
				return ;
			}

			if ( this.worker.CancellationPending )
			{
				return ;
			}

			string[] directories = Directory.GetDirectories( directory, "*", SearchOption.TopDirectoryOnly ) ;
			foreach ( string d in directories )
			{
				if ( this.worker.CancellationPending )
				{
					break ;
				}

				this.FindFile( d, files ) ;
			}
		}

		/// <summary>
		/// バックグラウンドワーカーで処理する
		/// </summary>
		private void worker_DoWork( object sender, DoWorkEventArgs e )
		{
			this.TotalFoundFile = this.TotalSucceededFile = this.TotalFailedFile = 0 ;

			// ウインドウを表示した後しばらくは、進捗するように見せるための演出
			this.ProgressMessage = "ファイルを検索する準備をしています..." ;
			// These pauses only keep each status text visible for a moment.
			Thread.Sleep( 400 ) ;

			this.ProgressMessage = "ファイルを検索しています..." ;
			Thread.Sleep( 400 ) ;
			List<string> targetFiles = new List<string>() ;
			this.FindFile( this.TargetDirectory, targetFiles ) ;

			this.TotalFoundFile = targetFiles.Count ;

			this.ProgressMessage = "対象ファイルの拡張子を変換しています..." ;
			int current = 0 ;
			foreach ( string file in targetFiles )
			{
				if ( this.worker.CancellationPending )
				{
					break ;
				}

				bool converted = false ;
				// ファイルストリームはここでしか使わないため、usingブロック内だけで使う
				// A file that cannot be opened, such as one locked by another process, counts as failed
				// and the loop goes on with the next file.
				try
				{
					using ( FileStream fs = File.Open( file, FileMode.Open, FileAccess.Read, FileShare.Read ) )
					{
						try
						{
							Luna.AsfFileUtility.HeaderObjects hds = Luna.AsfFileUtility.HeaderObject.GetHeaderObjects( fs, false, false ) ;
							var encryptionObject = hds.FindHeaderObject( typeof( Luna.AsfFileUtility.ExtendedContentEncryptionObject ) ) ;
							if ( encryptionObject != null )
							{
								string data = encryptionObject["data"] as string ;
								var header = new RightsManagerHeader( data ) ;

								// A plain substring test. Any license URL containing TargetDomain
								// anywhere qualifies.
								if ( header.LicenseUrl != null && header.LicenseUrl.Contains( this.TargetDomain ) )
								{
									converted = true ;
								}
							}
						}
						catch ( Exception /* ignore exception */ )
						{
						}
					}
				}
				catch ( Exception /* ignore exception */ )
				{
					this.TotalFailedFile++ ;
				}

				// 拡張子変換の対象となるファイル
				if ( converted )
				{
					try
					{
						// Keeps the folder and base name, e.g. "C:\V\a.wmv" becomes "C:\V\a.vwmv".
						// If that name already exists, Move throws and the file counts as failed.
						string to = Path.GetDirectoryName( file ) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension( file ) + ".vwmv" ;
						File.Move( file, to ) ;

						this.TotalSucceededFile++ ;
					}
					catch ( Exception /* ignore exception */)
					{
						this.TotalFailedFile++ ;
					}
				}

				current++ ;
				// Scales to 0–90 and leaves the last 10 for the final report. For example, 3 of 10
				// files gives 27. The loop only runs when the count is positive, so there is no
				// division by zero.
				this.worker.ReportProgress( (int)(90 * ((double)current / this.TotalFoundFile)) ) ;
			}
			this.worker.ReportProgress( 100 ) ;

			// 処理対象が0件であっても、進捗するように見せるための演出
			Thread.Sleep( 400 ) ;
		}

		/// <summary>
		/// キャンセルする
		/// </summary>
		private void Cancel()
		{
			// The worker is null before Execute and after completion, so closing then does not set
			// IsCancelled.
			if ( this.worker != null )
			{
				this.worker.CancelAsync() ;
				this.IsCancelled = true ;
			}
		}
	}
}
