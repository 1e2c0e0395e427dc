/*
 * Draws a vertical song-position line on the guide canvas and slides it sideways as the song
 * position changes. The line is one Path whose geometry spans the canvas height and whose
 * TranslateTransform X is SongPosition times the view model's WidthPerTick. The view subscribes to
 * the view model's UpdateViewEvent on its first Loaded event. ActiveTrack updates rebuild the
 * canvas, while SongPosition and PlayerState updates move the line and reset the horizontal zoom
 * scale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;
using UpdateObserverNotifyEventArgs = Ralleria.VOCALOID.VSM.UpdateObserverNotifyEventArgs;
namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	/// <summary>
	/// Logique d'interaction pour ParameterView.xaml
	/// </summary>
	#pragma warning disable CA1001
	public partial class ParameterView : UserControl
	#pragma warning restore CA1001
	{
		#region Constants

		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty
			= MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
				typeof(ParameterView),
				new PropertyMetadata(1.0, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
				{
					// Only zoom values other than 1.0 are written to ScaleX, so setting 1.0 leaves
					// the current scale as it is; ScaleX returns to 1.0 only in UpdateView, on
					// position or player-state updates.
					double horizontalZoom = (double)e.NewValue;
					if (horizontalZoom != 1.0)//基本値以外
					{
						(d as ParameterView)._scaleTransform.ScaleX = horizontalZoom;
					}
				}));

		/// <summary>
		/// The default is -1. Each change goes to SongPositionPropertyChanged, which moves the line
		/// at once without waiting for an UpdateViewEvent.
		/// </summary>
		public static readonly DependencyProperty SongPositionProperty
			= MainViewModel.SongPositionProperty.AddOwner(
				typeof(ParameterView),
				new PropertyMetadata((VSMAbsTick)(-1), delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
				{ (d as ParameterView).SongPositionPropertyChanged(e); }));

		#endregion

		#region Properties

		public double ViewCanvasHorizontalZoom
		{
			set => SetValue(ViewCanvasHorizontalZoomProperty, value);
		}

		public VSMAbsTick SongPosition
		{
			private get => (VSMAbsTick)GetValue(SongPositionProperty);
			set => SetValue(SongPositionProperty, value);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Applied to the whole guide canvas, so the song-position line is stretched along with it;
		/// both the zoom callback and UpdateView write its ScaleX.
		/// </summary>
		private ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);

		private TranslateTransform _songPosTranslate = new TranslateTransform(0.0, 0.0);

		private Path _pathSongPos = new Path();

		#endregion

		#region Constructors

		public ParameterView()
		{
			InitializeComponent();

			xGuideCanvas.RenderTransform = _scaleTransform;

			// Viewが生成された時点でDataContext(ViewModel)が確定しているとは限らない
			// 確定するまで待つ為Loadedイベントで設定を行う
			Loaded += OnParameterViewLoaded;
		}

		#endregion

		#region Events

		private void OnParameterViewLoaded(object sender, RoutedEventArgs args)
		{
			_pathSongPos.Data = new LineGeometry();
			_pathSongPos.Style = this.FindResource("SongPositionStyle") as Style;
			_pathSongPos.RenderTransform = _songPosTranslate;
			_pathSongPos.Name = "SongPos";

			// If the DataContext is not a MusicalEditorViewModel at load time, the view never
			// subscribes, because the Loaded handler is removed either way.
			if (this.DataContext is MusicalEditorViewModel vm)
			{
				vm.UpdateViewEvent += UpdateView;
			}

			Loaded -= OnParameterViewLoaded;
		}

		private void OnParameterViewSizeChanged(object sender, SizeChangedEventArgs args)
		{
			RedrawGuideCanvas();
		}

		#endregion

		#region Methods

		/// <summary>
		/// ブレイクポイントがクリックされているかどうかを返す。
		/// </summary>
		public bool HasSelectedBarParameter()
		{
			// Selected bars are searched only for the default parameter type and for Mouth; any
			// other type returns false without looking at the children.
			if (xParameterControl1.ControlParameterType == default(ControlParameterTypeEnum)
				|| xParameterControl1.ControlParameterType == ControlParameterTypeEnum.Mouth)
			{
				foreach (UIControl childControl in xParameterControl1.xCanvasBreakPoint.VirtualChildren)
				{
					if (childControl is UIBar bar
						&& bar.IsSelected)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool SetDefaultBarParameter()
		{
			return xParameterControl1.SetDefaultBarParameter();
		}

		private void UpdateView(object sender,
			UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.None)
			{
				return;
			}

			if (!(DataContext is MusicalEditorViewModel vm))
			{
				return;
			}

			// Flags are matched by equality, so a value that combines several flags matches no
			// case and changes nothing.
			switch (typeFlags)
			{
				case UpdateViewTypeFlag.ActiveTrack:
					DrawGuideCanvas(vm);
					break;
				case UpdateViewTypeFlag.SongPosition:
				case UpdateViewTypeFlag.PlayerState:
					MoveSongPosition(vm);
					if (_scaleTransform.ScaleX != 1.0)
					{
						_scaleTransform.ScaleX = 1.0;
					}
					break;
			}
		}

		private void DrawGuideCanvas(MusicalEditorViewModel vm)
		{
			// Clearing first lets the same Path be added again below without already having a
			// parent; with no active track the canvas stays empty.
			xGuideCanvas.Children.Clear();

			if (vm?.ActiveTrack == null)
			{
				return;
			}

			_pathSongPos.Data = new LineGeometry()
			{
				StartPoint = new Point(0, 0),
				EndPoint = new Point(0, xGuideCanvas.ActualHeight)
			};
			xGuideCanvas.Children.Add(_pathSongPos);
		}

		private void RedrawGuideCanvas()
		{
			// Only the line's length is refreshed, so after a resize it stays as tall as the
			// canvas; its place on the canvas is untouched.
			_pathSongPos.Data = new LineGeometry()
			{
				StartPoint = new Point(0, 0),
				EndPoint = new Point(0, xGuideCanvas.ActualHeight)
			};
		}

		private void SongPositionPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			if (!(DataContext is MusicalEditorViewModel vm))
			{
				return;
			}
			MoveSongPosition(vm);
		}

		private void MoveSongPosition(MusicalEditorViewModel vm)
		{
			// Example: SongPosition 480 with WidthPerTick 0.25 moves the line to X = 120; the
			// default of -1 puts it one tick's width left of zero.
			_songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
		}

		#endregion
	}
}
