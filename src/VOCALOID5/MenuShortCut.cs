/*
 * Data holder that pairs a menu item's name with its display-only shortcut text and the command it
 * runs; it binds no keys itself.
 */
namespace Ralleria.VOCALOID.VOCALOID5
{    
    public class MenuShortCut
    {
        #region Public Property
        /// <summary>
        /// ショートカットが設定されているメニュー項目名
        /// </summary>
        public string MenuItem { get; set; }

        /// <summary>
        /// 上記メニュー脚に設定されているショートカットキー（表示用）
        /// </summary>
        public string KeyText { get; set; }

        /// <summary>
        /// 上記メニュー脚に設定されているコマンド
        /// </summary>
        public DelegateCommand Command { get; set; }
        #endregion

    }
}
