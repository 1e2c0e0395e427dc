/*
 * Creates five custom cursors in the static constructor, from .cur files embedded as application
 * resources, when any member of the class is first used. If a resource is missing, the static
 * constructor throws, and every later use of the class fails with TypeInitializationException.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// VocaRoによるカーソル（マウスポインタ）の管理
    /// </summary>
    public static class VocCursors
    {
        #region 静的メンバ変数

        /// <summary>
        /// Pack URI prefix for the Assets/Cursors folder inside the VOCALOID5 assembly. Each
        /// cursor's file name is appended to it.
        /// </summary>
        private const string _uriPathResources = "pack://application:,,,/VOCALOID5;component/Assets/Cursors/";

        /// <summary>
        /// The setters are private, so these cursors are created only once, by the static
        /// constructor, and are shared by every caller.
        /// </summary>
        public static Cursor Arrow { get; private set; }
        public static Cursor Pencil { get; private set; }
        public static Cursor Scissors { get; private set; }
        public static Cursor TimeStretch { get; private set; }
        public static Cursor Duplicate { get; private set; }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static VocCursors()
        {
            //通常時
            Arrow = new Cursor(Application.GetResourceStream(new Uri(_uriPathResources + "T7_icons_pointercursor.cur")).Stream, true);
            //鉛筆（書込ツール・トーン記号操作）
            Pencil = new Cursor(Application.GetResourceStream(new Uri(_uriPathResources + "T7_icons_drawingcursor_neutral.cur")).Stream, true);
            //ハサミ（分割ツール）
            Scissors = new Cursor(Application.GetResourceStream(new Uri(_uriPathResources + "T7_icons_cutcursor.cur")).Stream, true);
            //TIME STRETCH（TransientStretch）
            TimeStretch = new Cursor(Application.GetResourceStream(new Uri(_uriPathResources + "T7_icons_timestretch_neutral.cur")).Stream, true);
            //DUPLICATE（パーツ複写操作）
            Duplicate = new Cursor(Application.GetResourceStream(new Uri(_uriPathResources + "T7_icons_dragduplicate_dragging.cur")).Stream, true);
        }

        #endregion
    }
}
