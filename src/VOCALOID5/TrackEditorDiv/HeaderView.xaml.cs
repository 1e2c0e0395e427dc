/*
 * Shows one header control per track of the view model's sequence inside a stack panel, keeps the
 * headers in sequence order and numbered from 1, and reacts to view-update notifications.
 * UpdateView is the entry point. A Sequence update rebuilds every header, model notifications for
 * MIDI or audio tracks insert, remove or reorder headers, and a selection update repaints
 * backgrounds. The Loaded handler caches the two header brushes, subscribes UpdateView and
 * attaches the behaviors, so header creation depends on it having run. Hit-test helpers map a
 * point or a rectangle to headers, and three methods draw the drag rectangle used for rectangle
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Ralleria.VOCALOID.VOCALOID5;
using Ralleria.VOCALOID.VOCALOID5.MixerDiv;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv
{
	/// <summary>
	/// TrackEditorHeaderView.xaml の相互作用ロジック
	/// </summary>
	public partial class HeaderView : HeaderViewBase
	{
		/// <summary>
		/// Result of FindHeaderControl. It holds the header met by the hit test (null when none),
		/// whether the point lies in that header's upper half, and whether the filter reached a
		/// StackPanel at all.
		/// </summary>
		public struct FindHeaderControlArgs
		{
			public HeaderControlBase HeaderControl;
			public bool IsUpperOfHeaderControl;
			public bool IsInsideView;

			public FindHeaderControlArgs(HeaderControlBase headerControl, bool isUpperOfHeaderControl, bool isInsideView)
			{
				this.HeaderControl = headerControl;
				IsUpperOfHeaderControl = isUpperOfHeaderControl;
				IsInsideView = isInsideView;
			}
		}

		/// <summary>
		/// Scroll offset and viewport size. A change to any of these four recomputes
		/// ContextMenuPlacementRectangle from all four, so the context menu's placement rectangle
		/// follows the scrolled viewport.
		/// </summary>
		public double HorizontalOffset
		{
			get { return (double)GetValue(HorizontalOffsetProperty); }
			set { SetValue(HorizontalOffsetProperty, value); }
		}
		public double VerticalOffset
		{
			get { return (double)GetValue(VerticalOffsetProperty); }
			set { SetValue(VerticalOffsetProperty, value); }
		}
		public double ViewportWidth
		{
			get { return (double)GetValue(ViewportWidthProperty); }
			set { SetValue(ViewportWidthProperty, value); }
		}
		public double ViewportHeight
		{
			get { return (double)GetValue(ViewportHeightProperty); }
			set { SetValue(ViewportHeightProperty, value); }
		}
		/// <summary>
		/// Write-only. The value reaches the context menu through the one-way binding set in the
		/// constructor.
		/// </summary>
		public Rect ContextMenuPlacementRectangle { set { SetValue(ContextMenuPlacementRectangleProperty, value); } }

		/// <summary>
		/// Each of the four change callbacks rebuilds the whole Rect, using e.NewValue for its own
		/// field and the current property values for the rest. For example, HorizontalOffset
		/// becoming 120 with VerticalOffset 40 and a 300 by 200 viewport gives Rect(120, 40, 300,
		/// 200).
		/// </summary>
		public static readonly DependencyProperty HorizontalOffsetProperty =
			DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0,
				new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
				{
					HeaderView control = (HeaderView)d;
					control.ContextMenuPlacementRectangle = new Rect((double)e.NewValue, control.VerticalOffset, control.ViewportWidth, control.ViewportHeight);
				})));

		public static readonly DependencyProperty VerticalOffsetProperty =
			DependencyProperty.Register("VerticalOffset", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0,
				new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
				{
					HeaderView control = (HeaderView)d;
					control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, (double)e.NewValue, control.ViewportWidth, control.ViewportHeight);
				})));

		public static readonly DependencyProperty ViewportWidthProperty =
			DependencyProperty.Register("ViewportWidth", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0,
				new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
				{
					HeaderView control = (HeaderView)d;
					control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, control.VerticalOffset, (double)e.NewValue, control.ViewportHeight);
				})));

		public static readonly DependencyProperty ViewportHeightProperty =
			DependencyProperty.Register("ViewportHeight", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0,
				new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
				{
					HeaderView control = (HeaderView)d;
					control.ContextMenuPlacementRectangle = new Rect(control.HorizontalOffset, control.VerticalOffset, control.ViewportWidth, (double)e.NewValue);
				})));

		/// <summary>
		/// Has no change callback; it only carries the computed rectangle to the binding.
		/// </summary>
		public static readonly DependencyProperty ContextMenuPlacementRectangleProperty =
			DependencyProperty.Register("ContextMenuPlacementRectangle", typeof(Rect), typeof(HeaderView));

		/// <summary>
		/// Reused as the drag rectangle's margin. Right and Bottom are always reset to 0, so Left
		/// and Top alone place the rectangle and Width and Height size it.
		/// </summary>
		private Thickness _thickness;
		/// <summary>
		/// Looked up once in OnHeaderViewLoaded. They stay null if that handler returned early, or
		/// if a resource is missing or is not a LinearGradientBrush.
		/// </summary>
		private LinearGradientBrush _brushHeaderDeselected;
		private LinearGradientBrush _brushHeaderSelected;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public HeaderView()
		{
			this.InitializeComponent();

			// Binds the context menu's PlacementRectangle one way to this control's property, so
			// values written by the offset callbacks reach the menu.
			Binding bindingPlacementRectange = new Binding("ContextMenuPlacementRectangle");
			bindingPlacementRectange.Source = this;
			bindingPlacementRectange.Mode = BindingMode.OneWay;
			BindingOperations.SetBinding(this.xContextMenu, ContextMenu.PlacementRectangleProperty, bindingPlacementRectange);

			// Setup that needs the DataContext is deferred until Loaded.
			this.Loaded += OnHeaderViewLoaded;
		}

		/// <summary>
		/// Hit-tests the point against the header stack panel. The filter skips the panel itself
		/// but continues into its children. It records a MIDI or audio header when it meets one and
		/// skips that header's children. It prunes every other element with its subtree. The types
		/// are compared exactly, so subclasses fall into the pruning branch. The result callback
		/// stops at the first hit.
		/// </summary>
		public FindHeaderControlArgs FindHeaderControl(Point pt)
		{
			FindHeaderControlArgs args = new FindHeaderControlArgs(null, false, false);

			VisualTreeHelper.HitTest(this.xHeaderStackPanel,
				(DependencyObject o) =>
				{
					if (o.GetType() == typeof(StackPanel))
					{
						args.IsInsideView = true;
						return HitTestFilterBehavior.ContinueSkipSelf; // HeaderView
					}
					else if (o.GetType() == typeof(MIDIHeaderControl))
					{
						args.HeaderControl = o as HeaderControlBase;
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // MIDIHeaderControl
					}
					else if (o.GetType() == typeof(AudioHeaderControl))
					{
						args.HeaderControl = o as HeaderControlBase;
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // AudioHeaderControl
					}
					else
					{
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // 設定しなくても、親要素に戻るとは限らない！ VisualTreeHelper.HitTest がすべてを検出するためかな？
					}
				},
				(HitTestResult r) => HitTestResultBehavior.Stop,
				new PointHitTestParameters(pt)
			);

			// Upper-half test. The header's offset from the panel, taken in screen coordinates, is
			// scaled by App.DpiScaleFactor.Y and compared with pt.Y. For example, a scaled top of
			// 100 with ActualHeight 40 counts as upper for 100 <= Y < 120.
			if (args.HeaderControl != null)
			{
				// Without a TrackEditorViewModel the header is still returned, but
				// IsUpperOfHeaderControl stays false.
				if (!(this.DataContext is TrackEditorViewModel))
				{
					return args;
				}

				Point ptOffset = (Point)(args.HeaderControl.PointToScreen(new Point(0, 0)) - this.xHeaderStackPanel.PointToScreen(new Point(0, 0)));
				double flTop = ptOffset.Y * App.DpiScaleFactor.Y;
				args.IsUpperOfHeaderControl = (flTop <= pt.Y && pt.Y < (flTop + args.HeaderControl.ActualHeight / 2));
			}

			return args;
		}

		/// <summary>
		/// Collects each MIDI or audio header the filter meets while testing the rectangle
		/// geometry, in the order they are visited. The result callback never stops the walk. An
		/// empty list means no header was met.
		/// </summary>
		public List<HeaderControlBase> FindHeaderControls(Rect rc)
		{
			List<HeaderControlBase> hitCtrls = new List<HeaderControlBase>();

			VisualTreeHelper.HitTest(this.xHeaderStackPanel,
				(DependencyObject o) =>
				{
					if (o.GetType() == typeof(StackPanel))
					{
						return HitTestFilterBehavior.ContinueSkipSelf; // HeaderView
					}
					else if (o.GetType() == typeof(MIDIHeaderControl))
					{
						hitCtrls.Add( o as HeaderControlBase );
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // MIDIHeaderControl
					}
					else if (o.GetType() == typeof(AudioHeaderControl))
					{
						hitCtrls.Add(o as HeaderControlBase);
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // AudioHeaderControl
					}
					else
					{
						return HitTestFilterBehavior.ContinueSkipSelfAndChildren; // 設定しなくても、親要素に戻るとは限らない！ VisualTreeHelper.HitTest がすべてを検出するためかな？
					}
				},
				(HitTestResult r) => HitTestResultBehavior.Continue,
				new GeometryHitTestParameters( new RectangleGeometry( rc ) )
			);

			return hitCtrls;
		}

		/// <summary>
		/// Returns early without a TrackEditorViewModel and stays subscribed, so a later Loaded
		/// tries again. Otherwise it caches the brushes, binds AddTrack to the command, subscribes
		/// UpdateView and attaches the behaviors. It then unsubscribes itself, so another Loaded
		/// does not subscribe or attach them a second time.
		/// </summary>
		private void OnHeaderViewLoaded(object sender, RoutedEventArgs args)
		{
			TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			_brushHeaderDeselected = this.FindResource("TrackEditorHeaderDeselectedBackgroudBrush") as LinearGradientBrush;
			_brushHeaderSelected = this.FindResource("TrackEditorHeaderSelectedBackgroudBrush") as LinearGradientBrush;

			vm.AddTrackCommand.Set(vm.AddTrack);

			vm.UpdateViewEvent += new UpdateViewEventHandler(UpdateView);

			// Attached only after the view model check above, so the DataContext is a
			// TrackEditorViewModel when each behavior is attached.
			var behaviors = System.Windows.Interactivity.Interaction.GetBehaviors(this);
			behaviors.Add(new HeaderViewIdleBehavior());
			behaviors.Add(new HeaderViewIsDoubleClickSpaceBehavior());
			behaviors.Add(new HeaderViewSpaceDragWaitBehavior());
			behaviors.Add(new HeaderViewRectangleSelectBehavior());
			behaviors.Add(new HeaderViewTrackDragWaitBehavior());
			behaviors.Add(new HeaderViewTracksDragBehavior());
			behaviors.Add(new HeaderViewTrackLaneHeightChangeBehavior());
			behaviors.Add(new HeaderViewVolumeLaneHeightChangeBehavior());
			behaviors.Add(new HeaderViewPanpotLaneHeightChangeBehavior());

			this.Loaded -= OnHeaderViewLoaded;
		}

		/// <summary>
		/// Compares typeFlags with ==, so only a single exact value selects a branch. A value
		/// combining several flags matches none of them and does nothing.
		/// </summary>
		override protected void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.None)
			{
				return;
			}

			TrackEditorViewModel vm = this.DataContext as TrackEditorViewModel;
			if (vm == null)
			{
				return;
			}

			// Full rebuild and renumbering. Then, when the main window's mixer has a
			// MixerViewModel, it subscribes to its mute/solo and recording events; these handlers
			// are added each time this branch runs.
			if (typeFlags == UpdateViewTypeFlag.Sequence)
			{
				this.BuildHeaderStackPanel(vm);
				this.UpdateHeaderControlTrackNumber();

				if ((Application.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext is MixerViewModel vmMixer)
				{
					vmMixer.TrackMuteSoloDidChangedEvent += new TrackMuteSoloDidChangedEventHandler(OnTrackMuteSoloDidChanged);
					vmMixer.TrackRecordingDidChangedEvent += new TrackRecordingDidChangedEventHandler(OnTrackRecordingDidChanged);
				}

				return;
			}
			else if (typeFlags == UpdateViewTypeFlag.Model)
			{
				// Only notifications about MIDI or audio track objects matter here. observer is
				// dereferenced directly, so this branch expects a non-null observer.
				Type type = observer.ObjectsType;
				if (type == typeof(WIVSMMidiTrack) ||
					type == typeof(WIVSMAudioTrack))
				{
					VSMNotifyType notifyType = observer.NotifyType;
					// On insert, headers are added first, then the main window's track view is
					// asked to add its controls for the same tracks. If the track view cannot be
					// reached, only the headers are added.
					if (notifyType == VSMNotifyType.DidInsert)
					{
						// Objects that are not WIVSMTrack become null entries in this list.
						List<WIVSMTrack> tracks = observer?.Objects?.ConvertAll(obj => obj as WIVSMTrack);

						this.InsertHeaderControls(vm, tracks);

						Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv.TrackView trackView = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView;
						if (trackView == null)
						{
							return;
						}
						trackView.InsertTrackControls(vm, tracks);
					}
					else if (notifyType == VSMNotifyType.DidRemove)
					{
						List<WIVSMTrack> tracks = observer?.Objects?.ConvertAll(obj => obj as WIVSMTrack);

						this.RemoveHeaderControls(vm, tracks);
					}
					else if (notifyType == VSMNotifyType.DidUpdatePos)
					{
						this.SortHeaderControls(vm);
						this.UpdateHeaderControlTrackNumber();
					}
				}
			}
			else if (typeFlags == UpdateViewTypeFlag.TrackSelection)
			{
				this.RedrawAllTrackHeader();
			}
		}

		/// <summary>
		/// Detaches each existing header (track, bindings, level-meter handler, update-view event)
		/// before clearing the panel, so discarded controls stop receiving engine and view-model
		/// events. It then creates headers for all sequence tracks and appends a bottom margin
		/// border.
		/// </summary>
		private void BuildHeaderStackPanel(TrackEditorViewModel vm)
		{
			// 各コントロールのイベントをデタッチする
			foreach (object child in this.xHeaderStackPanel.Children)
			{
				HeaderControlBase ctrl = child as HeaderControlBase;
				if (ctrl == null)
				{
					continue;
				}
				ctrl.Track = null;
				BindingOperations.ClearAllBindings(ctrl);
				BindingOperations.ClearAllBindings(ctrl.TrackVolumeControl);
				BindingOperations.ClearAllBindings(ctrl.TrackPanpotControl);
				// Unsubscribing with a new delegate works because delegates for the same instance
				// method on the same target compare equal.
				App.AudioEngine.TrackStereoLevelChanged -= new TrackStereoLevelChangedEventHandler(ctrl.OnTrackStereoLevelChanged);

				ctrl.RemoveUpdateViewEvent();
			}
			this.xHeaderStackPanel.Children.Clear();

			this.InsertHeaderControls(vm, vm?.Sequence?.Tracks);

			// 末尾にマージンを追加
			Border border = new Border();
			border.Style = this.FindResource("TrackEditorViewBttomMarginStyle") as Style;
			this.xHeaderStackPanel.Children.Add(border);
		}

		/// <summary>
		/// Walks the sequence's tracks in order and inserts a header for each one found in tracks.
		/// Creation therefore follows sequence order, a track listed twice still gets one header,
		/// and tracks not in the sequence are ignored. For example, sequence A,B,C with tracks C,A
		/// creates A then C. New headers are appended, so SortHeaderControls then moves everything
		/// into sequence order.
		/// </summary>
		private void InsertHeaderControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
		{
			if (vm?.Sequence == null || tracks == null)
			{
				return;
			}

			// 現在、保持しているトラックの順位で検索し挿入を行う
			foreach (WIVSMTrack oldTrack in vm.Sequence.Tracks)
			{
				foreach (WIVSMTrack track in tracks)
				{
					if (oldTrack.Equals(track))
					{
						this.InsertHeaderControl(vm, track);
						break;
					}
				}
			}

			// コントロールを順位順に再配置
			this.SortHeaderControls(vm);
			this.UpdateHeaderControlTrackNumber();
		}

		/// <summary>
		/// Wraps insertTrack in a new typed MIDI or audio track object inside a matching header;
		/// any other track type yields no control. The header is added to the panel before its
		/// Source-less bindings are set, so they resolve against the DataContext it inherits there.
		/// </summary>
		private void InsertHeaderControl(TrackEditorViewModel vm, WIVSMTrack insertTrack)
		{
			if (vm?.Sequence == null || insertTrack == null)
			{
				return;
			}

			HeaderControlBase ctrl = null;
			switch (insertTrack.Type)
			{
				case VSMTrackType.Midi:
					ctrl = new MIDIHeaderControl()
					{
						Track = new WIVSMMidiTrack(insertTrack)
					};
					break;
				case VSMTrackType.Audio:
					ctrl = new AudioHeaderControl()
					{
						Track = new WIVSMAudioTrack(insertTrack)
					};
					break;
			}

			if (ctrl == null)
			{
				return;
			}

			ctrl.Background = new SolidColorBrush(Colors.Transparent);
			ctrl.ClipToBounds = true;
			ctrl.SnapsToDevicePixels = true;
			ctrl.TrackColorBrush = insertTrack.GetSelectedStrokeBrush();
			ctrl.TrackNameEditControl.Text = insertTrack.Name;
			// Uses the cached brushes, so this depends on OnHeaderViewLoaded having run.
			ctrl.TrackPanelBackground = (insertTrack.IsSelected ? _brushHeaderSelected : _brushHeaderDeselected);
			ctrl.StereoLevelMeter.Track = insertTrack;   // DataContext を変更するとTrack>=0 まで操作できるため注意 

			this.xHeaderStackPanel.Children.Add(ctrl);

			Binding bindingPanelVerticalZoom = new Binding("SliderVerticalZoom");
			bindingPanelVerticalZoom.Mode = BindingMode.OneWay;
			ctrl.SetBinding(TrackEditorViewModel.SliderVerticalZoomProperty, bindingPanelVerticalZoom);

			ctrl.AddUpdateViewEvent();

			Binding bindingCanvasVerticalZoom = new Binding("ViewCanvasVerticalZoom");
			bindingCanvasVerticalZoom.Mode = BindingMode.OneWay;
			ctrl.SetBinding(TrackEditorViewModel.ViewCanvasVerticalZoomProperty, bindingCanvasVerticalZoom);

			App.AudioEngine.TrackStereoLevelChanged += new TrackStereoLevelChangedEventHandler(ctrl.OnTrackStereoLevelChanged);

			ctrl.UpdateHeader();
		}

		/// <summary>
		/// For each removed track, finds the first header whose Track equals it, detaches it as
		/// BuildHeaderStackPanel does, and removes it. The break leaves the foreach right after the
		/// removal, before Children is enumerated again. Tracks without a header are passed over.
		/// </summary>
		private void RemoveHeaderControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
		{
			if (vm?.Sequence == null || tracks == null)
			{
				return;
			}
			
			for (int i = 0; i < tracks.Count; i++)
			{
				WIVSMTrack removeTrack = tracks[i];

				foreach (object child in this.xHeaderStackPanel.Children)
				{
					HeaderControlBase ctrl = child as HeaderControlBase;
					if (ctrl == null)
					{
						continue;
					}

					if (ctrl.Track.Equals(removeTrack))
					{
						ctrl.Track = null;
						BindingOperations.ClearAllBindings(ctrl);
						BindingOperations.ClearAllBindings(ctrl.TrackVolumeControl);
						BindingOperations.ClearAllBindings(ctrl.TrackPanpotControl);
						App.AudioEngine.TrackStereoLevelChanged -= new TrackStereoLevelChangedEventHandler(ctrl.OnTrackStereoLevelChanged);

						ctrl.RemoveUpdateViewEvent();

						this.xHeaderStackPanel.Children.Remove(ctrl);
						break;
					}
				}
			}

			// トラック番号付け直し
			this.UpdateHeaderControlTrackNumber();
		}

		/// <summary>
		/// Rebuilds the panel from the headers whose Track equals a sequence track, in sequence
		/// order, then appends one bottom margin border. Non-header children, such as an earlier
		/// border, and headers without a matching track are dropped by the Clear. For example,
		/// panel C,A,border with sequence A,B,C becomes A,C,border.
		/// </summary>
		private void SortHeaderControls(TrackEditorViewModel vm)
		{
			if (vm?.Sequence == null)
			{
				return;
			}

			List<HeaderControlBase> headerControls = new List<HeaderControlBase>();

			// 表示中のコントロールの位置を Sequence のトラックの並びに修正する
			List<WIVSMTrack> convTracks = vm.Sequence.Tracks;
			foreach (WIVSMTrack oldTrack in vm.Sequence.Tracks)
			{
				foreach (WIVSMTrack track in convTracks)
				{
					if (oldTrack.Equals(track))
					{
						foreach (object child in this.xHeaderStackPanel.Children)
						{
							HeaderControlBase ctrl = child as HeaderControlBase;
							if (ctrl?.Track?.Equals(track) == true)
							{
								headerControls.Add(ctrl);
								break;
							}
						}
					}
				}
			}

			this.xHeaderStackPanel.Children.Clear();
			foreach (HeaderControlBase ctrl in headerControls)
			{
				this.xHeaderStackPanel.Children.Add(ctrl);
			}

			// 末尾にマージンを追加
			Border border = new Border();
			border.Style = this.FindResource("TrackEditorViewBttomMarginStyle") as Style;
			this.xHeaderStackPanel.Children.Add(border);
		}

		/// <summary>
		/// Numbers every header from 1 in panel order, MIDI and audio alike, and skips the margin
		/// border. For example, headers MIDI, audio, MIDI get 1, 2, 3.
		/// </summary>
		private void UpdateHeaderControlTrackNumber()
		{
			ulong currentNumMidi = 1;
			foreach (HeaderControlBase ctrl in this.xHeaderStackPanel.Children.OfType<HeaderControlBase>())
			{
				ctrl.TrackNumber = (currentNumMidi++);
			}
		}

		/// <summary>
		/// Sets each header's background from its track's selection state. For a MIDI header whose
		/// selection state differs from its MIDI-recording flag, it passes that track to the view
		/// model's RecButton_Click. ToArray takes a fixed list first, so the loop does not
		/// enumerate Children while that call runs.
		/// </summary>
		private void RedrawAllTrackHeader()
		{
			foreach (HeaderControlBase control in this.xHeaderStackPanel.Children.OfType<HeaderControlBase>().ToArray())
			{
				control.TrackPanelBackground = (control.Track.IsSelected ? _brushHeaderSelected : _brushHeaderDeselected);

				if (control is MIDIHeaderControl)
				{
					MIDIHeaderControl midiHeaderControl = control as MIDIHeaderControl;
					if ((midiHeaderControl != null) && midiHeaderControl.Track.IsSelected != midiHeaderControl.Track.IsEnabledMidiRecording)
					{
						(this.DataContext as TrackEditorViewModel)?.RecButton_Click(midiHeaderControl.Track);
					}
				}
			}
		}

		/// <summary>
		/// Refreshes the controllers of every MIDI and audio header in the panel, whichever track
		/// changed.
		/// </summary>
		private void OnTrackMuteSoloDidChanged(WIVSMTrack track)
		{
			foreach (UIElement child in this.xHeaderStackPanel.Children)
			{
				if (child is MIDIHeaderControl)
				{
					(child as MIDIHeaderControl)?.RefreshControllers();
				}
				else if (child is AudioHeaderControl)
				{
					(child as AudioHeaderControl)?.RefreshControllers();
				}
			}
		}

		/// <summary>
		/// Refreshes the recording state of every MIDI header in the panel.
		/// </summary>
		private void OnTrackRecordingDidChanged(WIVSMMidiTrack track)
		{
			foreach (UIElement child in this.xHeaderStackPanel.Children)
			{
				if (child is MIDIHeaderControl)
				{
					(child as MIDIHeaderControl)?.RefreshRecordingState();
				}
			}
		}

		/// <summary>
		/// Shows the drag rectangle with zero size at pt, positioned through its left and top
		/// margin.
		/// </summary>
		public void BeginRectangleSelection(System.Windows.Point pt)
		{
			_thickness.Left = pt.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
			this.xDragRectangle.Margin = _thickness;
			this.xDragRectangle.Width = 0;
			this.xDragRectangle.Height = 0;
			this.xDragRectangle.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Does nothing while the rectangle is hidden. Otherwise, in each axis the top-left takes
		/// the smaller of pt and ptStart and the size is their distance. For example, start (50,
		/// 80) and current (20, 100) give left 20, top 80, width 30, height 20.
		/// </summary>
		public void UpdateRectangleSelection(System.Windows.Point pt, System.Windows.Point ptStart)
		{
			if (this.xDragRectangle.Visibility == Visibility.Visible)
			{
				if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
				{
					_thickness.Left = ptStart.X; _thickness.Top = ptStart.Y; _thickness.Right = 0; _thickness.Bottom = 0;
					this.xDragRectangle.Margin = _thickness;
					this.xDragRectangle.Width = pt.X - ptStart.X;
					this.xDragRectangle.Height = pt.Y - ptStart.Y;
				}
				else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
				{
					_thickness.Left = pt.X; _thickness.Top = ptStart.Y; _thickness.Right = 0; _thickness.Bottom = 0;
					this.xDragRectangle.Margin = _thickness;
					this.xDragRectangle.Width = ptStart.X - pt.X;
					this.xDragRectangle.Height = pt.Y - ptStart.Y;
				}
				else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
				{
					_thickness.Left = ptStart.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
					this.xDragRectangle.Margin = _thickness;
					this.xDragRectangle.Width = pt.X - ptStart.X;
					this.xDragRectangle.Height = ptStart.Y - pt.Y;
				}
				else
				{
					_thickness.Left = pt.X; _thickness.Top = pt.Y; _thickness.Right = 0; _thickness.Bottom = 0;
					this.xDragRectangle.Margin = _thickness;
					this.xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
					this.xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
				}
			}
		}

		/// <summary>
		/// Hides the rectangle and zeroes its size. The margin stays as is until the next
		/// BeginRectangleSelection.
		/// </summary>
		public void EndRectangleSelection()
		{
			this.xDragRectangle.Width = 0;
			this.xDragRectangle.Height = 0;
			this.xDragRectangle.Visibility = Visibility.Hidden;
		}
	}
}
