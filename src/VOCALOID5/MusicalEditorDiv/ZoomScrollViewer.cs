/*
 * A templated scroll viewer that ties zoom sliders and zoom buttons to a MusicalEditorViewModel,
 * which is read from DataContext. OnApplyTemplate must run first: it finds the six named template
 * parts, hooks their events, copies the zoom ranges from the view model and sets up the
 * auto-scroll timers. Each zoom change rescrolls so that a chosen point keeps its place on screen.
 * Drag positions outside the viewport start a short timer that scrolls to them afterwards.
 * Playback positions scroll straight to themselves when they leave the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	// ズーム機能付きのスクロールビュー。
	// ズームコントロール用Sliderは、PropertyPathを持ったインスタンス宛のバインディングソースにしないと
	// 値が変化してもバインディングターゲットを更新しないため、ミニマム表示想定でコントロール取得を実装。
	[TemplatePart(Name = _namePartHorizontalZoomSlider, Type = typeof(Slider))]
	[TemplatePart(Name = _namePartHorizontalZoomSliderZoomInButton, Type = typeof(RepeatButton))]
	[TemplatePart(Name = _namePartHorizontalZoomSliderZoomOutButton, Type = typeof(RepeatButton))]
	[TemplatePart(Name = _namePartVerticalZoomSlider, Type = typeof(Slider))]
	[TemplatePart(Name = _namePartVerticalZoomSliderZoomInButton, Type = typeof(RepeatButton))]
	[TemplatePart(Name = _namePartVerticalZoomSliderZoomOutButton, Type = typeof(RepeatButton))]
	public class ZoomScrollViewer : ScrollViewerBase
	{
		#region privateフィールド

		/// <summary>
		/// One timer interval; a drag position must wait this long before the view scrolls to it.
		/// </summary>
		private const Double _delayAutoScroll = 100.0; // オートスクロールの判定に使うウエイト時間のミリ秒
		
		private Slider _horizontalZoomSlider;
		private RepeatButton _horizontalZoomSliderZoomInButton;
		private RepeatButton _horizontalZoomSliderZoomOutButton;
		private Slider _verticalZoomSlider;
		private RepeatButton _verticalZoomSliderZoomInButton;
		private RepeatButton _verticalZoomSliderZoomOutButton;

		/// <summary>
		/// These names must match the x:Name of the template parts, because the parts are looked up
		/// by them and the button handler also compares them against button.Name.
		/// </summary>
		private const String _namePartHorizontalZoomSlider = "PART_HorizontalZoomSlider";
		private const String _namePartHorizontalZoomSliderZoomInButton = "PART_HorizontalZoomSliderZoomInButton";
		private const String _namePartHorizontalZoomSliderZoomOutButton = "PART_HorizontalZoomSliderZoomOutButton";
		private const String _namePartVerticalZoomSlider = "PART_VerticalZoomSlider";
		private const String _namePartVerticalZoomSliderZoomInButton = "PART_VerticalZoomSliderZoomInButton";
		private const String _namePartVerticalZoomSliderZoomOutButton = "PART_VerticalZoomSliderZoomOutButton";

		/// <summary>
		/// Taken from DataContext when the template is applied; the zoom and scroll handlers use it
		/// without a null check.
		/// </summary>
		protected MusicalEditorViewModel _vm;

		// オートスクロールのウエイトに使うタイマーとスクロールポジション
		private DispatcherTimer _timerHorizontalAutoScrollWait = new DispatcherTimer();
		private DispatcherTimer _timerVerticalAutoScrollWait = new DispatcherTimer();
		/// <summary>
		/// Target offsets written by the drag-scroll callbacks and read when the timers tick, so
		/// only the latest target is used.
		/// </summary>
		private Double _posHorizontalAutoScroll;
		private Double _posVerticalAutoScroll;
		#endregion

		#region 依存プロパティ

		/// <summary>
		/// ズームスライダへのバインディング用
		/// </summary>
		public static readonly DependencyProperty SliderHorizontalZoomProperty = DependencyProperty.Register(
			"SliderHorizontalZoom",
			typeof(Double),
			typeof(ZoomScrollViewer),
			new PropertyMetadata(0.0D));
		
		public static readonly DependencyProperty SliderVerticalZoomProperty = DependencyProperty.Register(
			"SliderVerticalZoom",
			typeof(Double),
			typeof(ZoomScrollViewer), 
			new PropertyMetadata(0.0D));

		/// <summary>
		/// 任意位置オートスクロール機能（Editorと連動）のターゲットとなるプロパティ
		/// </summary>
		public static readonly DependencyProperty HorizontalDragScrollProperty = MusicalEditorViewModel.
			HorizontalDragScrollProperty.AddOwner(
			typeof(ZoomScrollViewer), new PropertyMetadata(0D,
				(d, e) => (d as ZoomScrollViewer)?.HorizontalDragScrollPropertyChanged(e)));
		
		/// <summary>
		/// The drag-scroll and song-position properties are added owners of view model properties.
		/// Each callback casts the sender with as and ?., so it runs only for a ZoomScrollViewer.
		/// </summary>
		public static readonly DependencyProperty VerticalDragScrollProperty = MusicalEditorViewModel.
			VerticalDragScrollProperty.AddOwner(
			typeof(ZoomScrollViewer), new PropertyMetadata(0D,
				(d, e) => (d as ZoomScrollViewer)?.VerticalDragScrollPropertyChanged(e)));

		/// <summary>
		/// 再生オートスクロール機能
		/// </summary>
		public static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.
			AddOwner(
			typeof(ZoomScrollViewer), new PropertyMetadata((VSMAbsTick)(-1),
				(d, e) => (d as ZoomScrollViewer)?.SongPositionPropertyChanged(e)));

		#endregion

		#region プロパティラッパー

		/// <summary>
		/// Exposed as Object although the registered type is Double.
		/// </summary>
		public Object SliderHorizontalZoom
		{
			get { return GetValue(SliderHorizontalZoomProperty); }
			set { SetValue(SliderHorizontalZoomProperty, value); }
	}

		public Object SliderVerticalZoom
		{
			get { return GetValue(SliderVerticalZoomProperty); }
			set { SetValue(SliderVerticalZoomProperty, value); }
		}

		/// <summary>
		/// Set-only wrappers; values come in through binding or these setters and are handled by
		/// the changed callbacks.
		/// </summary>
		public Double HorizontalDragScroll { set { SetValue(HorizontalDragScrollProperty, value); } }

		public Double VerticalDragScroll { set { SetValue(VerticalDragScrollProperty, value); } }
		
		public VSMAbsTick SongPosition { set { SetValue(SongPositionProperty, value); } }	
		
		#endregion

		#region コンストラクタ/デストラクタ

		/// <summary>
		/// 静的コンストラクタ
		/// </summary>
		static ZoomScrollViewer()
		{
			// Points the default style key at this type, so the theme style supplies the template
			// with the PART_ elements.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
		}

		#endregion

		#region メソッド

		/// <summary>
		/// Templateの適用
		/// </summary>
		public override void OnApplyTemplate()
		{
			// When a template is applied again, handlers are first removed from the old parts so
			// they do not keep calling into this control.
			base.OnApplyTemplate();

			// コントロールが再適用されていた場合対策
			if ( _horizontalZoomSliderZoomInButton != null )
			{
				_horizontalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
			}

			if ( _horizontalZoomSliderZoomOutButton != null )
			{
				_horizontalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
			}

			if ( _verticalZoomSliderZoomInButton != null )
			{
				_verticalZoomSliderZoomInButton.Click -= ZoomSliderZoomInOutButtonClick;
			}

			if ( _verticalZoomSliderZoomOutButton != null )
			{
				_verticalZoomSliderZoomOutButton.Click -= ZoomSliderZoomInOutButtonClick;
			}

			if ( _horizontalZoomSlider != null )
			{
				_horizontalZoomSlider.ValueChanged -= HorizontalZoomSliderValueChanged;
			}

			if ( _verticalZoomSlider != null )
			{
				_verticalZoomSlider.ValueChanged -= VerticalZoomSliderValueChanged;
			}

			// Templateから、各種コントロールの取得
			String exceptionMessage = "Templateにコントロールが定義されていない";
			// Each part is fetched by its PART_ name and cast to the type declared in the
			// TemplatePart attributes.
			_horizontalZoomSlider =
				Convenient.CastWithNullCheck<Slider>(
					GetTemplateChild(_namePartHorizontalZoomSlider),
					exceptionMessage);
			_horizontalZoomSliderZoomInButton =
				Convenient.CastWithNullCheck<RepeatButton>(
					GetTemplateChild(_namePartHorizontalZoomSliderZoomInButton),
					exceptionMessage);
			_horizontalZoomSliderZoomOutButton =
				Convenient.CastWithNullCheck<RepeatButton>(
					GetTemplateChild(_namePartHorizontalZoomSliderZoomOutButton),
					exceptionMessage);
			_verticalZoomSlider =
				Convenient.CastWithNullCheck<Slider>(
					GetTemplateChild(_namePartVerticalZoomSlider),
					exceptionMessage);
			_verticalZoomSliderZoomInButton =
				Convenient.CastWithNullCheck<RepeatButton>(
					GetTemplateChild(_namePartVerticalZoomSliderZoomInButton),
					exceptionMessage);
			_verticalZoomSliderZoomOutButton =
				Convenient.CastWithNullCheck<RepeatButton>(
					GetTemplateChild(_namePartVerticalZoomSliderZoomOutButton),
					exceptionMessage);
			
			// All four buttons share one handler, which tells them apart by Name.
			_horizontalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
			_horizontalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
			_verticalZoomSliderZoomInButton.Click += ZoomSliderZoomInOutButtonClick;
			_verticalZoomSliderZoomOutButton.Click += ZoomSliderZoomInOutButtonClick;
			_horizontalZoomSlider.ValueChanged += HorizontalZoomSliderValueChanged;
			_verticalZoomSlider.ValueChanged += VerticalZoomSliderValueChanged;

			_vm = DataContext as MusicalEditorViewModel;
			// The sliders take their ranges from the view model, so the button clamping below
			// stays within those limits.
			_horizontalZoomSlider.Minimum = _vm.HorizontalZoomMinimum;
			_horizontalZoomSlider.Maximum = _vm.HorizontalZoomMaximum;
			_verticalZoomSlider.Minimum = _vm.VerticalZoomMinimum;
			_verticalZoomSlider.Maximum = _vm.VerticalZoomMaximum;

			_timerHorizontalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(_delayAutoScroll);
			// The Tick handler stops its own timer, so each wait results in exactly one scroll.
			// These lambdas are added on every call to OnApplyTemplate.
			_timerHorizontalAutoScrollWait.Tick += (s, e) =>
			{
				_timerHorizontalAutoScrollWait.Stop();
				ScrollToHorizontalOffset(_posHorizontalAutoScroll);
			};

			_timerVerticalAutoScrollWait.Interval = TimeSpan.FromMilliseconds(_delayAutoScroll);
			_timerVerticalAutoScrollWait.Tick += (s, e) =>
			{
				_timerVerticalAutoScrollWait.Stop();
				ScrollToVerticalOffset(_posVerticalAutoScroll);
			};
		}

		// ズーム用ボタン押下処理
		private void ZoomSliderZoomInOutButtonClick(Object sender, RoutedEventArgs args)
		{
			RepeatButton button = sender as RepeatButton;
			if ( button == null )
			{
				return;
			}
			// Zooming re-enables auto-scroll before the slider value changes.
			IsEnableAutoScroll = true;

			if ( button.Name == _namePartHorizontalZoomSliderZoomInButton )
			{
				Double zoom = _horizontalZoomSlider.Value;
				Double maximum = _horizontalZoomSlider.Maximum;
				zoom += _vm.HorizontalZoomOffset;
				// Clamped to the slider range, for example value 5, step 2, maximum 6 gives 6
				// rather than 7.
				zoom = (zoom > maximum) ? maximum : zoom;
				_horizontalZoomSlider.Value = zoom;
			}
			else if ( button.Name == _namePartHorizontalZoomSliderZoomOutButton )
			{
				Double zoom = _horizontalZoomSlider.Value;
				Double minimum = _horizontalZoomSlider.Minimum;
				zoom -= _vm.HorizontalZoomOffset;
				zoom = (zoom < minimum) ? minimum : zoom;
				_horizontalZoomSlider.Value = zoom;
			}
			else if ( button.Name == _namePartVerticalZoomSliderZoomInButton )
			{
				Double zoom = _verticalZoomSlider.Value;
				Double maximum = _verticalZoomSlider.Maximum;
				zoom += _vm.VerticalZoomOffset;
				zoom = (zoom > maximum) ? maximum : zoom;
				_verticalZoomSlider.Value = zoom;
			}
			else if ( button.Name == _namePartVerticalZoomSliderZoomOutButton )
			{
				Double zoom = _verticalZoomSlider.Value;
				Double minimum = _verticalZoomSlider.Minimum;
				zoom -= _vm.VerticalZoomOffset;
				zoom = (zoom < minimum) ? minimum : zoom;
				_verticalZoomSlider.Value = zoom;
			}
		}

		// ズーム用スライダバーの値が変更された場合
		private void HorizontalZoomSliderValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> args)
		{
			IsEnableAutoScroll = true;

			// ズーム中心が定義されていない場合、横スクロールビューの中間をズーム時の中心とする
			Double offset = (_vm.HorizontalZoomCenter == null) ? ViewportWidth / 2.0 : (Double) _vm.HorizontalZoomCenter - HorizontalOffset;
			// An old value of 0 would divide by zero, so the first change from 0 moves no scroll
			// position. Here the zoom center is an absolute content position, so HorizontalOffset
			// is subtracted to get its distance within the viewport.
			if ( args.OldValue != 0.0 )
			{
				// ズーム時のスクロールビューの表示補正(メソッドのひとまとめ化しない)
				Double scroll = ((HorizontalOffset + offset) / args.OldValue * args.NewValue) - ViewportWidth / 2.0;
				// Scales the anchor's content position by new/old and centres it. Example: offset
				// 1000, viewport 400, no center, old 1, new 2 gives (1200 / 1 * 2) - 200 = 2200,
				// so the old middle point, now at 2400, is centred again.
				ScrollToHorizontalOffset(scroll);
			}
			// The center is used once; the next zoom falls back to the viewport middle unless it
			// is set again.
			_vm.HorizontalZoomCenter = null;
		}

		private void VerticalZoomSliderValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> args)
		{
			IsEnableAutoScroll = true;

			// ズーム中心が定義されていない場合、縦スクロールビューの中間をズーム時の中心とする
			Double offset = (_vm.VerticalZoomCenter == null) ? ViewportHeight / 2.0 : (Double) _vm.VerticalZoomCenter;
			// Here the center is added to VerticalOffset as a distance within the viewport, and
			// the anchor keeps its on-screen height. Example: offset 100, viewport 300, old 1, new
			// 2 gives (250 * 2) - 150 = 350, and VerticalScrollAfterZoom is then added.
			if ( args.OldValue != 0.0 )
			{
				// ズーム時のスクロールビューの表示補正(メソッドのひとまとめ化しない)
				Double scroll = ((VerticalOffset + offset) * args.NewValue / args.OldValue) - offset;
				ScrollToVerticalOffset(scroll + _vm.VerticalScrollAfterZoom);
			}
		}

		// 横方向ズームスライダに最低値を設定
		// 引数：設定する最低値
		// 戻り値：なし
		public void SetHorizontalSliderMinimum(Double min)
		{
			// 最低値が0.1未満の場合は処理終了
			if ( min < 0.1 )
			{
				// Values below 0.1 are ignored. The slider is assigned in OnApplyTemplate, so call
				// this only after the template has been applied.
				return;
			}

			_horizontalZoomSlider.Minimum = min;
		}


		// オートスクロール用ターゲット値の変更時の横方向への処理
		private void HorizontalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			Double pos = (Double) args.NewValue;
			// A position past the right edge scrolls so that it sits at the right edge. Example:
			// offset 0, viewport 400, pos 500 gives target 100.
			if ( HorizontalOffset + ViewportWidth < pos )
			{
				_posHorizontalAutoScroll = pos - ViewportWidth;
				if ( _timerHorizontalAutoScrollWait.IsEnabled ==
				     false )
				{
					// A running timer is not restarted, so repeated drags during the wait change
					// only the target and do not push the scroll back.
					_timerHorizontalAutoScrollWait.Start();
				}
			}
			else if ( pos < HorizontalOffset )
			{
				_posHorizontalAutoScroll = pos;
				if ( _timerHorizontalAutoScrollWait.IsEnabled ==
				     false )
				{
					_timerHorizontalAutoScrollWait.Start();
				}
			}
			else
			{
				// When the position comes back inside the view, the pending scroll is cancelled.
				_timerHorizontalAutoScrollWait.Stop();
			}
		}
		
		// オートスクロール用ターゲット値の変更時の縦方向への処理
		private void VerticalDragScrollPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			Double pos = (Double) args.NewValue;
			if ( VerticalOffset + ViewportHeight < pos )
			{
				_posVerticalAutoScroll = pos - ViewportHeight;
				if ( _timerVerticalAutoScrollWait.IsEnabled ==
				     false )
				{
					_timerVerticalAutoScrollWait.Start();
				}
			}
			else if ( pos < VerticalOffset )
			{
				_posVerticalAutoScroll = pos;
				if ( _timerVerticalAutoScrollWait.IsEnabled ==
				     false )
				{
					_timerVerticalAutoScrollWait.Start();
				}
			}
			else
			{
				_timerVerticalAutoScrollWait.Stop();
			}
		}

		// 再生オートスクロールの場合処理
		private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			if ( _vm == null )
			{
				return;
			}
			// Playback scrolling only happens in AutoScrollMode.On.
			if ( _vm.AutoScrollMode != AutoScrollMode.On )
			{
				return;
			}

			VSMAbsTick pos = (VSMAbsTick) args.NewValue;
			// The tick is cast to int and scaled to pixels; for example tick 960 with 0.1 per tick
			// gives 96.
			Double scroll = (int) pos * _vm.WidthPerTick;
			// It scrolls only when the position is off screen, and the jump puts the position at
			// the left edge.
			if ( scroll < HorizontalOffset || HorizontalOffset + ViewportWidth < scroll )
			{
				ScrollToHorizontalOffset(scroll);
			}
		}
		#endregion
	}
}
