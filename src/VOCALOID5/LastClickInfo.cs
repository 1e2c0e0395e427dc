/*
 * Decides whether a click completes a double click by comparing it with the stored previous click
 * against the system double-click time and area. A detected double click clears the stored click,
 * so a third quick click starts a new pair instead of counting again.
 */
using System;
using System.Windows;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public class LastClickInfo
    {
        #region 変数定義
        // ダブルクリックと判定するクリック操作の時間間隔
        private int _doubleClickDureationMilliSeconds = System.Windows.Forms.SystemInformation.DoubleClickTime;

        // ダブルクリックと判定するx座標差分
        private double _doubleClickDeltaX = System.Windows.Forms.SystemInformation.DoubleClickSize.Width;

        // ダブルクリックと判定するy座標差分
        private double _doubleClickDeltaY = System.Windows.Forms.SystemInformation.DoubleClickSize.Height;

        private int _timeStamp = Int32.MinValue;
        private Point _clickPoint = new Point(0, 0);
        #endregion

        public bool IsDoubleClick(Point pt, int timeStamp)
        {
            // The long cast keeps the subtraction from overflowing. On the first click, 1000 -
            // Int32.MinValue is 2147484648, far above any double-click time, so the first click
            // cannot count.
            if (Math.Abs(pt.X - _clickPoint.X) < _doubleClickDeltaX
                && Math.Abs(pt.Y - _clickPoint.Y) < _doubleClickDeltaY
                && ((long)timeStamp - _timeStamp) < _doubleClickDureationMilliSeconds)
            {
                _timeStamp = Int32.MinValue;
                _clickPoint = new Point(0, 0);
                return true;
            }
            else
            {
                _timeStamp = timeStamp;
                _clickPoint = pt;
                return false;
            }
        }
    }
}
