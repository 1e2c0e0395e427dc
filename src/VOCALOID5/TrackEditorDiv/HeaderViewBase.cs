/*
 * Base for header views. It makes the control focusable and lets a mouse press give it focus. It
 * declares an abstract UpdateView that two public methods hook to and unhook from the view model's
 * UpdateViewEvent. It also offers a hit test that tells whether a point lies near the bottom edge
 * of a Border inside a panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// HeaderViewの基底クラス
    /// </summary>
    public abstract class HeaderViewBase : UserControl
    {
        #region const variable

        /// <summary>
        /// 領域下辺との差分値のヒット判定幅
        /// </summary>
        private const double _rangeNearBottom = 5D;

        #endregion

        protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null, object addition = null);

        public HeaderViewBase()
        {
            Focusable = true;
            MouseDown += OnTrackViewMouseDown;
        }

        #region protected method

        /// <summary>
        /// 下部領域にマウスカーソルがあるか判定する
        /// </summary>
        /// <param name="pt">HeaderView上のマウスカーソル座標</param>
        /// <param name="panel">対象領域</param>
        /// <returns></returns>
        protected bool CheckPanelBottomEdge(Point pt, Visual panel)
        {
            bool result = false;
            var exaTrack = DataContext as TrackEditorViewModel;
            if (exaTrack == null) return result;

            // The panel's offset from this view in screen coordinates, multiplied by
            // App.DpiScaleFactor before it is subtracted from pt.
            Point panelPoint = (Point)
                (panel.PointToScreen(new Point(0, 0)) - PointToScreen(new Point(0, 0)));
            Point dpi = App.DpiScaleFactor;
            panelPoint.X = panelPoint.X * dpi.X;
            panelPoint.Y = panelPoint.Y * dpi.Y;

            Point mousePointInPanel = new Point(pt.X - panelPoint.X, pt.Y - panelPoint.Y);
            Border hit = null;
            // The filter reports Border elements but not their children, and searches past any
            // other element into its children; the first Border hit stops the test.
            VisualTreeHelper.HitTest(panel, o =>
            {
                //Border以外はスキップ
                if (o.GetType() != typeof(Border)) return HitTestFilterBehavior.ContinueSkipSelf;
                //子供のオブジェクトは判定を行わない
                return HitTestFilterBehavior.ContinueSkipChildren;
            }, r => {
                hit = r.VisualHit as Border;
                if (hit != null)
                {
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(mousePointInPanel));
            if (hit != null)
            {
                Point borderPoint = (Point)
                    (hit.PointToScreen(new Point(0, 0)) - PointToScreen(new Point(0, 0)));
                double borderY = borderPoint.Y * dpi.Y;

                // True when pt.Y lies within 5 of the Border's bottom. A top at 40 and height 20
                // give a bottom of 60, so 57 is a hit and 54 is not.
                result = Math.Abs(pt.Y - (borderY + hit.ActualHeight)) < _rangeNearBottom;
            }
            return result;
        }

        #endregion

        private void OnTrackViewMouseDown(object sender, MouseButtonEventArgs args)
        {
            // The press is marked handled only when focus was actually taken.
            if (Focus())
                args.Handled = true;
        }

        /// <summary>
        /// Does nothing when DataContext is not a TrackEditorViewModel. Each call adds one more
        /// subscription, so repeated calls make UpdateView run several times per event.
        /// </summary>
        public void AddUpdateViewEvent()
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null) return;
            vm.UpdateViewEvent += UpdateView;
        }

        public void RemoveUpdateViewEvent()
        {
            var vm = DataContext as TrackEditorViewModel;
            if (vm == null) return;
            // Removal works only while DataContext is still the view model that was subscribed to.
            vm.UpdateViewEvent -= UpdateView;
        }
    }
}
