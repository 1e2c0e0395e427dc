/*
 * Shared behaviour of a per-track header in the track editor. Derived headers supply their panels
 * and child controls through abstract properties, and the base connects them to the
 * TrackEditorViewModel held in DataContext. Lane fold checkboxes write the fold state into Track
 * and then ask the view model to broadcast a LaneFold update. AddUpdateViewEvent and
 * RemoveUpdateViewEvent attach and detach the derived UpdateView on the view model's
 * UpdateViewEvent, so both need DataContext to be set. The bottom-edge checks move a point into a
 * panel's coordinates, hit-test for a Border and report whether the point lies near that Border's
 * bottom.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VOCALOID5.MixerDiv;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// Derived headers must return live elements from the abstract members. TrackPanelBackground
    /// casts TrackPanel to Border, so TrackPanel has to be a Border.
    /// </summary>
    public abstract class HeaderControlBase : UserControl
    {
        /// <summary>
        /// Tolerance used by CheckPanelBottomEdge, and the test is strict. For a Border whose
        /// bottom is at 120, only Y values strictly between 115 and 125 count as on the edge.
        /// </summary>
        protected const Double _rangeNearBottom = 5d;

        // トラック単位で扱う必要のあるプロパティ
        public static readonly DependencyProperty TrackNumberProperty = DependencyProperty.Register(
            "TrackNumber",
            typeof(UInt64),
            typeof(HeaderControlBase)
        );

        /// <summary>
        /// Registered without metadata, so it holds null until a brush is set. MIDIHeaderControl
        /// sets it when the track colour changes.
        /// </summary>
        public static readonly DependencyProperty TrackColorBrushProperty = DependencyProperty.Register(
            "TrackColorBrush",
            typeof(System.Windows.Media.Brush),
            typeof(HeaderControlBase)
        );

        #region properties
        protected abstract Visual TrackPanel { get; }
        protected abstract Visual VolumePanel { get; }
        protected abstract Visual PanpotPanel { get; }
        protected abstract TrackColorSelectPopup TrackColorSelectPopup { get; }
        public abstract TrackNameEditControl TrackNameEditControl { get; }
        public abstract TrackVolumeControl TrackVolumeControl { get; }
        public abstract TrackPanpotControl TrackPanpotControl { get; }
        public abstract StereoLevelMeter StereoLevelMeter { get; }

        /// <summary>
        /// A plain CLR property, so assigning it raises no change notification.
        /// OnHeaderControlLoaded copies it into the name editor, so it should be set before Loaded.
        /// </summary>
        public WIVSMTrack Track { get; set; }

        /// <summary>
        /// 音量・パンのレーンの折りたたみ: チェックが入るとレーンを畳む
        /// </summary>
        protected void OnLaneFoldClick(object sender, RoutedEventArgs args)
        {
            // The handler does nothing unless DataContext is a TrackEditorViewModel, Track is set
            // and the sender is a CheckBox.
            var vm = DataContext as TrackEditorViewModel;
            var box = sender as CheckBox;
            if (vm == null || Track == null || box == null) return;
            // Any checkbox not named xVolumeLaneFold is treated as the panpot fold box. A null
            // (indeterminate) IsChecked counts as unfolded.
            if (box.Name == "xVolumeLaneFold") Track.IsFoldedVolumeLane = box.IsChecked == true;
            else Track.IsFoldedPanpotLane = box.IsChecked == true;
            // The track is passed as the addition, so receivers can compare it with their own
            // track before resizing.
            vm.DoUpdateView(this, UpdateViewTypeFlag.LaneFold, null, Track);
        }

        /// <summary>
        /// Write-only wrappers. Reads go through GetValue or bindings on the registered properties.
        /// </summary>
        public UInt64 TrackNumber
        {
            set => SetValue(TrackNumberProperty, value);
        }

        public System.Windows.Media.Brush TrackColorBrush
        {
            set => SetValue(TrackColorBrushProperty, value);
        }

        /// <summary>
        /// Throws InvalidCastException if the derived TrackPanel is not a Border.
        /// </summary>
        public System.Windows.Media.Brush TrackPanelBackground
        {
            set => ((Border)TrackPanel).Background = value;
        }
        #endregion

        #region publicメソッド
        // このメソッドはステレオメータが新しいレベル値を得たタイミングに呼び出される。
        // TrackクラスのIndexで値を引き、それぞれのステレオメータの表示を更新する。
        public abstract void OnTrackStereoLevelChanged(Dictionary<WIVSMTrack, MixerLevelMeterInfo> trackMeterInfos);
        #endregion

        #region event handler
        /// <summary>
        /// Runs once per subscription. The handler removes the base method's own delegate from
        /// Loaded after copying Track into the name editor.
        /// </summary>
        protected void OnHeaderControlLoaded(object sender, RoutedEventArgs args)
        {
            TrackNameEditControl.Track = Track;
            this.Loaded -= OnHeaderControlLoaded;
        }

        protected void OnHeaderControlMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            // The point is relative to this control. FindTrackNameEditControl converts it into
            // TrackPanel's coordinates.
            Point eventPoint = args.GetPosition(this);
            TrackNameEditControl hit = FindTrackNameEditControl(eventPoint);
            if (hit != null)
            {
                // The name editor is enabled first. Focus is then queued on the dispatcher, so it
                // runs after the current double-click has been processed.
                TrackNameEditControl.IsEnabled = true;
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    TrackNameEditControl.xTextBox.Focus();
                }));
            }
        }

        protected void OnTrackLabelMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            // The popup receives the track before it opens. Marking the event handled stops the
            // mouse-down from routing further up.
            TrackColorSelectPopup.Track = Track;
            TrackColorSelectPopup.IsOpen = true;
            args.Handled = true;
        }

        protected void OnVolumeTextBoxMouseDoubleClick(object sender, MouseButtonEventArgs args)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // SelectAll is queued on the dispatcher so that it runs after the text box has
                // finished handling the double click.
                this.Dispatcher.InvokeAsync(new Action(delegate ()
                {
                    System.Threading.Tasks.Task.Delay(0);
                    textBox.SelectAll();
                }));
            }
        }
        #endregion

        #region protectedメソッド
        // TrackPanelのbottom端かどうかを調べて返す
        public bool CheckTrackBottomEdge(Point pt)
        {
            // The three edge checks differ only in the panel they pass. pt must be in this
            // control's coordinates in the same scaled space as the DPI-corrected offsets below.
            return CheckPanelBottomEdge(pt, TrackPanel);
        }

        // VolumePanelのbottom端かどうかを調べて返す
        public bool CheckVolumeBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, VolumePanel);
        }

        // PanpotPanelのbottom端かどうかを調べて返す
        public bool CheckPanpotBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, PanpotPanel);
        }

        /// <summary>
        /// Receives the view model's UpdateViewEvent once AddUpdateViewEvent has run.
        /// </summary>
        protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);

        public void AddUpdateViewEvent()
        {
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }
            // Each call adds another subscription. Calling it twice without RemoveUpdateViewEvent
            // makes UpdateView run twice per event.
            vm.UpdateViewEvent += UpdateView;
        }

        public void RemoveUpdateViewEvent()
        {
            TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }
            // Must run while DataContext is still the same view model. If DataContext has changed
            // or been cleared, the earlier subscription stays attached.
            vm.UpdateViewEvent -= UpdateView;
        }

        public abstract void UpdateHeader();

        /// <summary>
        /// Resolved anew on each access. It yields null when there is no application, the main
        /// window is not a MainWindow, or the mixer's DataContext is not a MixerViewModel.
        /// </summary>
        protected MixerViewModel MixerVM => ((Application.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext) as MixerViewModel;

        #endregion

        #region privateメソッド
        private Boolean CheckPanelBottomEdge(Point pt, Visual panel)
        {
            Boolean result = false;
            // The view model itself is not used here. This check only makes the method return
            // false when no TrackEditorViewModel is attached.
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                // 得られないようならfalse
                return false;
            }

            // panelの位置を取得
            Point panelPos = (Point)(panel.PointToScreen(new Point(0, 0)) - this.PointToScreen(new Point(0, 0)));
            // mousepointは画面解像度150%などだと実座標とずれるので実座標に補正
            Point scaleFactor = App.DpiScaleFactor;
            // The panel's offset is scaled to match pt. With a factor of 1.5, an offset of 40
            // becomes 60.
            panelPos.X *= scaleFactor.X;
            panelPos.Y *= scaleFactor.Y;

            // The point relative to the panel's top-left corner, which is the space
            // PointHitTestParameters uses when testing the panel.
            Point panelHitPoint = new Point(pt.X - panelPos.X, pt.Y - panelPos.Y);

            Border hit = null;
            VisualTreeHelper.HitTest(panel
            , new HitTestFilterCallback(
                     delegate (DependencyObject o) {
                         // A Border is tested but its children are skipped. Every other element is
                         // skipped while its children are still tested, so only Borders reach the
                         // result callback.
                         if (o.GetType() == typeof(Border))
                         {
                             return HitTestFilterBehavior.ContinueSkipChildren;
                         }
                         else
                         {
                             return HitTestFilterBehavior.ContinueSkipSelf;
                         }
                     }
                 )
            , new HitTestResultCallback(
                     delegate (HitTestResult r)
                     {
                         // The first Border reported ends the walk. WPF reports hit-test results
                         // topmost first.
                         hit = r.VisualHit as Border;
                         if (hit != null)
                         {
                             return HitTestResultBehavior.Stop;
                         }
                         return HitTestResultBehavior.Continue;
                     }
                 )
            , new PointHitTestParameters(panelHitPoint)
             );
            if (hit != null)
            {
                // hitがnullでないということはpanel直下のborder
                Point hitPos = (Point)(hit.PointToScreen(new Point(0, 0)) - this.PointToScreen(new Point(0, 0)));
                // Only Y matters. With a scaled top of 100 and an ActualHeight of 30, the bottom
                // is 130, so pt.Y 127 gives true and 136 gives false.
                Double hitPosY = hitPos.Y * scaleFactor.Y;
                result = Math.Abs(pt.Y - (hitPosY + hit.ActualHeight)) < _rangeNearBottom;
            }
            return result;
        }

        /// <summary>
        /// Returns the TrackNameEditControl found under pt inside TrackPanel, or null when none is
        /// found or no TrackEditorViewModel is attached.
        /// </summary>
        private TrackNameEditControl FindTrackNameEditControl(Point pt)
        {
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return null;
            }

            // panelの位置を取得
            Point trackPanelPos = (Point)(TrackPanel.PointToScreen(new Point(0, 0)) - this.PointToScreen(new Point(0, 0)));
            // mousepointは画面解像度150%などだと実座標とずれるので実座標に補正
            Point sclFactor = App.DpiScaleFactor;
            trackPanelPos.X *= sclFactor.X;
            trackPanelPos.Y *= sclFactor.Y;

            Point panelHitPoint = new Point(pt.X - trackPanelPos.X, pt.Y - trackPanelPos.Y);

            TrackNameEditControl texteditHit = null;
            VisualTreeHelper.HitTest(TrackPanel
            , new HitTestFilterCallback(
                     delegate (DependencyObject o) {
                         // Grids and Borders are passed through so their children are visited. A
                         // TrackNameEditControl is recorded inside the filter itself, and it and
                         // every other element are then excluded together with their subtrees.
                         if ((o.GetType() == typeof(Grid))
                         || (o.GetType() == typeof(Border))
                         )
                         {
                             return HitTestFilterBehavior.ContinueSkipSelf;
                         }
                         else if (o.GetType() == typeof(TrackNameEditControl))
                         {
                             texteditHit = o as TrackNameEditControl;
                         }
                         return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                     }
                 )
            , new HitTestResultCallback(
                     delegate (HitTestResult r)
                     {
                         return HitTestResultBehavior.Stop;
                     }
                 )
            , new PointHitTestParameters(panelHitPoint)
             );
            // The result comes from the filter's capture, not from the result callback.
            return texteditHit;
        }
        #endregion
    }
}
