using System;
using System.Windows;
using Ralleria.VOCALOID.VOCALOID5.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// 歌詞挿入のダイアログ
    /// </summary>
    public partial class InsertLyricsDlg : DialogBase
    {
        /// <summary>
        /// 歌詞のプロパティーを表現する DependencyProperty
        /// </summary>
        public static readonly DependencyProperty LyricsProperty =
            DependencyProperty.Register(nameof(Lyrics), typeof(string), typeof(InsertLyricsDlg));

        /// <summary>
        /// Lyrics プロパティ
        /// </summary>
        public string Lyrics
        {
            get => (string)GetValue(LyricsProperty);
            set => SetValue(LyricsProperty, value);
        }

        /// <summary>
        /// 歌詞挿入ダイアログのコンストラクタ
        /// </summary>
        public InsertLyricsDlg()
        {
            InitializeComponent();
            // The icon comes from a pack URI, so the Assets/Icon.ico resource must stay in the
            // VOCALOID5 assembly or construction throws.
            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico"));

            // Focus is requested in the constructor so typing can start at once when the dialog
            // opens.
            this.xLyricsTextBox.Focus();
        }

        /// <summary>
        /// OK（歌詞挿入ダイアログの OK ボタン押下）のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">ルーティングイベントの引数</param>
        private void OnOkButtonClick(object sender, RoutedEventArgs args)
        {
            // Setting DialogResult closes a modal dialog; the caller reads Lyrics afterwards,
            // which the PropertyChanged binding keeps current with every keystroke.
            this.DialogResult = true;
        }

        /// <summary>
        /// Cancel（歌詞挿入ダイアログの Cancel ボタン押下）のイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">ルーティングイベントの引数</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs args)
        {
            this.DialogResult = false;
        }
    }
}
