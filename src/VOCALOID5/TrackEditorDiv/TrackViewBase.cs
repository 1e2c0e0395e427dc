/*
 * Base for the track view's user controls: it holds scroll and viewport values as dependency
 * properties, takes keyboard focus on a mouse press, and passes view-model refresh notifications
 * to the subclass's UpdateView override. Each of the four scroll and viewport properties, when
 * changed, rebuilds ContextMenuPlacementRectangle from the new value and the other three current
 * values, so that rectangle follows the visible area. AddUpdateViewEvent and RemoveUpdateViewEvent
 * subscribe and unsubscribe UpdateView on the TrackEditorViewModel held in DataContext, and must
 * be called in pairs while DataContext holds the same view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
    /// <summary>
    /// TrackViewControlで使用されるUserControlの基底クラスです。
    /// </summary>
	public abstract class TrackViewBase : UserControl
	{
        /// <summary>
        /// UI上で表示する単位数値の表示の最小幅
        /// </summary>
	    protected const double _minWidthToDisplayUIMeasure = 30;

        /// <summary>
        /// ビューの更新（ViewModelからの通知を受けて更新）
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="typeFlags">更新のタイプ</param>
        /// <param name="observer">更新した場所の識別子</param>
        /// <param name="addition">追加情報</param>
        protected abstract void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null);

        //**********************************************************************
        #region Public Properties

        #region ScrollViewer System

        /// <summary>
        /// 水平スクロール位置
        /// </summary>
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// 垂直スクロール位置
        /// </summary>
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        /// 表示域の幅
        /// </summary>
        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        /// <summary>
        /// 表示域の高さ
        /// </summary>
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// コンテキストメニュー表示時の配置の基準となる矩形です。与えられる座標はコンテナ要素のX, Y座標ではなく、親コントロールに対する相対座標となることに注意してください。
        /// </summary>
        public Rect ContextMenuPlacementRectangle
        {
            // Write-only: no getter is exposed, so the value can be read back only through the
            // dependency property, for example by a binding; the scroll callbacks below set it.
            set { SetValue(ContextMenuPlacementRectangleProperty, value); }
        }

        /// <summary>
        /// 直接指定による水平方向スクロールの位置
        /// </summary>
        public double HorizontalDirectScroll
        {
            // Write-only like ContextMenuPlacementRectangle; setting a dependency property to the
            // value it already holds raises no change, so a binding sees nothing when the same
            // position is set twice.
            set { SetValue(HorizontalDirectScrollProperty, value); }
        }

        /// <summary>
        /// 直接指定による垂直方向スクロールの位置
        /// </summary>
        public double VerticalDirectScroll
        {
            set { SetValue(VerticalDirectScrollProperty, value); }
        }
        #endregion ScrollViewer System

        #endregion Public Properties

        #region Dependency Properties

        #region ScrollViewer System

        /// <summary>
        /// 水平スクロール位置のDependency Property
		/// </summary>
		public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(TrackViewBase),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    // Change callback: rebuilds the placement rectangle from the new horizontal
                    // offset and the current vertical offset and viewport size. Example: an offset
                    // of 120 with VerticalOffset 40 and an 800 by 300 viewport gives Rect(120, 40,
                    // 800, 300).
                    TrackViewBase control = (TrackViewBase)d;
                    control.ContextMenuPlacementRectangle = new Rect((double)e.NewValue, control.VerticalOffset, control.ViewportWidth, control.ViewportHeight);
                }));

        /// <summary>
        /// 垂直スクロール位置のDependency Property
		/// </summary>
		public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register("VerticalOffset", typeof(double), typeof(TrackViewBase),
                new PropertyMetadata(0.0, (d, e) =>
                {
                    TrackViewBase control = (TrackViewBase)d;
                    // Same rebuild, with the new vertical offset as the Y position.
                    control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, (double)e.NewValue, control.ViewportWidth, control.ViewportHeight);
                }));

        /// <summary>
        /// 表示域の幅のDependency Property
        /// </summary>
        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register("ViewportWidth", typeof(double), typeof(TrackViewBase), 
                new PropertyMetadata(0.0, (d, e) =>
                {
                    TrackViewBase control = (TrackViewBase)d;
                    // Rect throws ArgumentException for a negative width, so ViewportWidth must
                    // not go below zero; the default of 0.0 gives a rectangle with no width.
                    control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, control.VerticalOffset, (double)e.NewValue, control.ViewportHeight);
                }));

        /// <summary>
        /// 表示域の高さのDependency Property
        /// </summary>
        public static readonly DependencyProperty ViewportHeightProperty =
            DependencyProperty.Register("ViewportHeight", typeof(double), typeof(TrackViewBase), 
                new PropertyMetadata(0.0, (d, e) =>
                {
                    TrackViewBase control = (TrackViewBase)d;
                    // The same rule holds for height: a negative ViewportHeight makes the Rect
                    // constructor throw.
                    control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, control.VerticalOffset, control.ViewportWidth, (double)e.NewValue);
                }));

        /// <summary>
        /// コンテキストメニュー表示時の配置の基準となる矩形のDependency Property
        /// </summary>
        public static readonly DependencyProperty ContextMenuPlacementRectangleProperty =
            DependencyProperty.Register("ContextMenuPlacementRectangle", typeof(Rect), typeof(TrackViewBase));

        /// <summary>
        /// 直接指定による水平方向スクロールの位置
        /// </summary>
        public static readonly DependencyProperty HorizontalDirectScrollProperty =
            DependencyProperty.Register("HorizontalDirectScroll", typeof(double), typeof(TrackViewBase));

        /// <summary>
        /// 直接指定による垂直方向スクロールの位置
        /// </summary>
        public static readonly DependencyProperty VerticalDirectScrollProperty =
            DependencyProperty.Register("VerticalDirectScroll", typeof(double), typeof(TrackViewBase));

        #endregion ScrollViewer System

        #endregion Dependency Properties

        //**********************************************************************
        #region Constructors

        /// <summary>
        /// コンストラクター
        /// </summary>
        public TrackViewBase()
        {
            //キーイベントを得るためにTrackViewControlと同じFocusableを設定している
            Focusable = true;

            // MouseDown bubbles, so a press on a child element also reaches this handler unless
            // the child has already handled it.
            MouseDown += OnTrackViewMouseDown;
        }

        #endregion Constructors

        //**********************************************************************
        #region Event Handlers

        /// <summary>
        /// TVマウスダウン処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="args">オリジナルイベント引数</param>
        private void OnTrackViewMouseDown(Object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            //テキストボックス内でダブルクリック等行った場合に以下handleがしない状態だと
            //googleIMEに対してフォーカスが残っており、その状態でIMEを呼ぶと
            //パネルは空でEnterするとクラッシュする問題があるので、必ず処理して必要があれば
            //個別にfalseを返すようにする対策を行うために以下追加。
            if (Focus())
            {
                // Marked handled only when focus was actually taken; this stops ancestors'
                // MouseDown handlers that do not listen for handled events.
                args.Handled = true;
            }
        }

        #endregion Event Handlers

        //**********************************************************************
        #region Public Methods

        /// <summary>
        /// ビューの更新イベント付加
        /// </summary>
        public void AddUpdateViewEvent()
        {
            // Nothing is subscribed when DataContext is not a TrackEditorViewModel, including when
            // it has not been set yet.
            if (DataContext is TrackEditorViewModel vm)
            {
                // Each call adds another subscription, so calling this twice makes UpdateView run
                // twice per notification.
                vm.UpdateViewEvent += UpdateView;
            }
        }

        /// <summary>
        /// ビューの更新イベント削除
        /// </summary>
        public void RemoveUpdateViewEvent()
        {
            // Unsubscribes from whatever view model DataContext holds now, so this has to run
            // before DataContext changes; otherwise the earlier view model keeps this control's
            // handler.
            if (DataContext is TrackEditorViewModel vm)
            {
                vm.UpdateViewEvent -= UpdateView;
            }
        }

        #endregion Public Methods
    }
}
