/*
 * Code-behind for the main window. It hands this window's _vm to each child division and binds
 * their song position, auto-scroll and repeat properties two-way to _vm, then switches the lower
 * grid zone between hidden, the musical tab set, the wave editor, media and mixer views through
 * the LowerZoneKind property. UpdateView turns track and part selection notices into LowerZoneKind
 * changes, and LowerZoneKindPropertyChanged sets each view's visibility, minimum height and
 * restored height. Once content has rendered, start-up loads or creates the document and turns
 * menu gesture texts into window key bindings. A close request only hides the window until
 * GenuinClose allows it; after that, settings are saved, a closing notice is sent, and OnClosed
 * tears down.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Interactivity;
using Ralleria.VOCALOID.AudioEngine;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public partial class MainWindow : MetroRadiance.UI.Controls.MetroWindow
    {
        /// <summary>
        /// Height at or below which the lower zone counts as collapsed to a bare tab header; each
        /// visible view restores a usable height when the current height is 18 or less.
        /// </summary>
        private const double _mainTabItemHeight = 18;
        /// <summary>
        /// Used for the None view and on load; setting Height to this MinHeight collapses the row
        /// fully.
        /// </summary>
        private const double _lowerZoneMinHeightZero = 0;
        /// <summary>
        /// Fallback Mixer height when no splitter drag has been recorded yet.
        /// </summary>
        private const double _lowerZoneDefaultHeight = 606.5;
        /// <summary>
        /// Minimum for the Mixer view; the Mixer branch also raises Height up to it.
        /// </summary>
        private const double _lowerZoneMinHeightMixer = 606.5;
        /// <summary>
        /// Per-view minimum heights applied by LowerZoneKindPropertyChanged, OnSelectionChanged and
        /// SetStyleViewMinHeight.
        /// </summary>
        private const double _lowerZoneMinHeightMedia = 450;
        private const double _lowerZoneMinHeightAudioTrack = 450;
        private const double _lowerZoneMinHeightMusicalTab = 450;
        private const double _lowerZoneMinHeightSingerTab = 450;
        private const double _lowerZoneMinHeightStyleTab = 450;
        /// <summary>
        /// Minimum used for the Style tab while its customize panel is visible.
        /// </summary>
        private const double _lowerZoneMinHeightStyleCustomizeTab = 606.5;
        /// <summary>
        /// Win32 horizontal mouse-wheel message, swallowed by WndProc.
        /// </summary>
        private const int WM_MOUSEHWHEEL = 0x020E;
        /// <summary>
        /// Height recorded by the last splitter drag; it stays 0 until the first drag, so the "0
        /// &lt;" tests below fall back to the constants.
        /// </summary>
        private double _lowerZoneDragCompletedHeight;
		/// <summary>
		/// Static, so one lock is shared by every MainWindow instance; it guards reads and writes
		/// of _runningAppCloseCommand.
		/// </summary>
		private static object _runningAppCloseCommandLock = new object();
        /// <summary>
        /// True only while AppCloseCommand's handler is inside Close, which lets OnClosing skip its
        /// start-up and running-command guard.
        /// </summary>
        private bool _runningAppCloseCommand;

        /// <summary>
        /// The setter writes through to the settings object without saving; the value is persisted
        /// when OnClosing calls Save.
        /// </summary>
        private double LowerZoneDragCompletedHeight
        {
            get => _lowerZoneDragCompletedHeight;
            set
            {
                _lowerZoneDragCompletedHeight = value;
                Properties.Settings.Default.MainWindow_LowerZone_Height = _lowerZoneDragCompletedHeight;
            }
        }

        private bool RunningAppCloseCommand
        {
            get
            {
                lock (_runningAppCloseCommandLock)
                {
                    return _runningAppCloseCommand;
                }
            }
            set
            {
                lock (_runningAppCloseCommandLock)
                {
                    _runningAppCloseCommand = value;
                }
            }
        }

        /// <summary>
        /// Defaults to None, matching the collapsed zone set in OnLoaded. WPF skips the change
        /// callback when the new value equals the old one, so setting the current kind again does
        /// not rerun the layout code.
        /// </summary>
        public static readonly DependencyProperty LowerZoneKindProperty =
            DependencyProperty.Register(
                "LowerZoneKind", typeof(LowerZoneKindEnum), typeof(MainWindow),
                new PropertyMetadata(LowerZoneKindEnum.None, (d, e) => {
                    // The property is registered with MainWindow as owner, so d is the window
                    // whose value changed.
                    var mainWindow = d as MainWindow;
                    mainWindow.LowerZoneKindPropertyChanged(e);
                }
            ));

        public LowerZoneKindEnum LowerZoneKind
        {
            get => (LowerZoneKindEnum)GetValue(LowerZoneKindProperty);
            set => SetValue(LowerZoneKindProperty, value);
        }

        private HwndSource _hwndSource;
        private bool _allowClose;

        private bool _System_Windows_Interactivity_Loaded { get; set; }

        public MainWindow()
        {
            // typeof on this type is never null, so the flag is always true. Evaluating it
            // loads the assembly that holds Interaction before
            // InitializeComponent parses the XAML.
            _System_Windows_Interactivity_Loaded = (typeof(Interaction) != null);
            // Creates the named elements; every line below uses them, so this must come first.
            this.InitializeComponent();
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/VOCALOID5;component/Assets/Icon.ico", UriKind.Absolute));
            // UpdateView receives _vm's view notices and drives LowerZoneKind.
            _vm.UpdateViewEvent += UpdateView;
            // Each division's _vm is connected to this window's _vm so their notices flow
            // together.
            xTrackEditorDiv._vm.ConnectUpdateViewModel(_vm);
            xMusicalEditorDiv._vm.ConnectUpdateViewModel(_vm);
            xSingerDiv._vm.ConnectUpdateViewModel(_vm);
            xStyleDiv._vm.ConnectUpdateViewModel(_vm);
            xWaveEditorDiv._vm.ConnectUpdateViewModel(_vm);
            xMediaDiv._vm.ConnectUpdateViewModel(_vm);
            xMixerDiv._vm.ConnectUpdateViewModel(_vm);
            // Needs xTrackEditorDiv._vm to exist, because it wires commands to the track editor's
            // own.
            this.InitializeCommand();

            // Two-way bindings with this window's _vm as source: the track editor gets
            // SongPosition, AutoScrollMode and IsRepeatPlayback, the musical editor the same
            // three, and the mixer SongPosition only.
            var binding = new Binding("SongPosition") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xTrackEditorDiv._vm, MainViewModel.SongPositionProperty, binding);
            binding = new Binding("AutoScrollMode") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xTrackEditorDiv._vm, MainViewModel.AutoScrollModeProperty, binding);
            binding = new Binding("IsRepeatPlayback") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xTrackEditorDiv._vm, MainViewModel.IsRepeatPlaybackProperty, binding);
            var audioEngine = App.AudioEngine;
            // IsRepeatEnabled is bound only when an engine exists and runs in VST connect mode; in
            // other modes the repeat toggle comes from the C key in OnPreviewKeyDown.
            if (audioEngine != null && audioEngine.ConnectMode == VEC.eVEAudioEngineConnectMode.VST)
            {
                binding = new Binding("IsRepeatEnabled") { Source = _vm, Mode = BindingMode.TwoWay };
                BindingOperations.SetBinding(xTrackEditorDiv._vm, MainViewModel.IsRepeatEnabledProperty, binding);
            }

            binding = new Binding("SongPosition") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xMusicalEditorDiv._vm, MainViewModel.SongPositionProperty, binding);
            binding = new Binding("AutoScrollMode") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xMusicalEditorDiv._vm, MainViewModel.AutoScrollModeProperty, binding);
            binding = new Binding("IsRepeatPlayback") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xMusicalEditorDiv._vm, MainViewModel.IsRepeatPlaybackProperty, binding);

            binding = new Binding("SongPosition") { Source = _vm, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(xMixerDiv._vm, MainViewModel.SongPositionProperty, binding);

            // Makes the window its own focus scope, so FocusManager.GetFocusedElement(this) in
            // OnPreviewKeyDown reports the element focused inside it.
            FocusManager.SetIsFocusScope(this, true);
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Unsubscribes so the set-up runs once even if Loaded is raised again.
            Loaded -= OnLoaded;

            // The zone starts at height 0, which matches the default None kind.
            this.xLowerZone.MinHeight = _lowerZoneMinHeightZero;
            this.xLowerZone.Height = new GridLength(this.xLowerZone.MinHeight);
            // The message hook needs an HwndSource, which exists only once the window has a native
            // handle, hence its place in Loaded.
            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (_hwndSource != null) _hwndSource.AddHook(WndProc);
        }

        private void OnContentRendered(object sender, EventArgs args)
        {
            // The whole start-up runs under a wait cursor, restored when the using block disposes
            // it.
            using (new OverrideMouseCursor(Cursors.Wait))
            {
                var source = PresentationSource.FromVisual(this);
                var dpiTransformM = source?.CompositionTarget;
                if (dpiTransformM != null)
                {
                    // TransformFromDevice M11 and M22 convert device pixels to device-independent
                    // units; at 150% display scaling both are about 0.667.
                    App.SetupDpiScaleFactor(new Point(dpiTransformM.TransformFromDevice.M11, dpiTransformM.TransformFromDevice.M22));
                }

                // On failure the main window is asked to close and the rest of start-up is
                // skipped, so ContentRenderDone is not set.
                if (!_vm.Initialize())
                {
                    var window = Application.Current?.MainWindow as MainWindow;
                    if (window != null) window.Close();
                    return;
                }

                // A null or empty path starts a new document; otherwise the path is loaded along
                // with its IsVSTTemporary flag.
                if (string.IsNullOrEmpty(App.Document.Path)) {
                    DocumentController.NewDocument();
                } else {
                    DocumentController.LoadDocument(App.Document.Path, App.Document.IsVSTTemporary);
                }

                // The File menu is pruned before its shortcuts are collected, so removed items
                // never get bindings, and Save As, whose gesture text is cleared, is skipped by
                // AddMenuShortCuts.
                var menuShortCuts = new List<MenuShortCut>();
                foreach (MenuItem topLevelItem in xMainMenu.Items) {
                    if (topLevelItem.Tag?.ToString() == "Menu_File") {
                        ModifyFileMenuItems(topLevelItem);
                    }

                    AddMenuShortCuts(topLevelItem, menuShortCuts);
                }

                SetKeyBindings(menuShortCuts);
            }
            // Set only after start-up, so OnPreviewKeyDown and OnClosing's guard stay inactive
            // until then.
            App.ContentRenderDone = true;
        }

        /// <summary>
        /// Adds the shortcuts of a top-level menu's direct children to the list; the start collects
        /// through it.
        /// </summary>
        internal static void AddMenuShortCuts(MenuItem topLevelItem, List<MenuShortCut> menuShortCuts)
        {
            // Only direct children are walked; nested submenus are not searched.
            foreach (Control item in topLevelItem.Items) {
                var menuItem = item as MenuItem;
                // An item needs both a command and gesture text, so items with empty text get no
                // binding; a non-string Header becomes null.
                if (menuItem?.Command != null && !string.IsNullOrEmpty(menuItem.InputGestureText)) {
                    var shortCut = new MenuShortCut {
                        MenuItem = menuItem.Header as string,
                        KeyText = menuItem.InputGestureText,
                        Command = menuItem.Command as DelegateCommand,
                    };
                    menuShortCuts.Add(shortCut);
                }
            }
        }

        /// <summary>
        /// Replaces the window's key bindings with the shortcuts given plus the start's two extra
        /// ones; the start and the shortcut dialog's OK bind through it.
        /// </summary>
        internal void SetKeyBindings(IEnumerable<MenuShortCut> menuShortCuts)
        {
            // Parses gesture text such as "Ctrl+S" into a KeyGesture.
            KeyGestureConverter keyGestureConverter = new KeyGestureConverter();
            // Clearing first makes each call a full replacement, dropping earlier bindings, not
            // appending to them.
            InputBindings.Clear();
            foreach (var shortCut in menuShortCuts) {
                KeyBinding inputBinding = new KeyBinding() {
                    Gesture = keyGestureConverter.ConvertFromString(shortCut.KeyText) as KeyGesture,
                    Command = shortCut.Command,
                };
                InputBindings.Add(inputBinding);
            }
            {
                // Ctrl+Shift+Z for redo and Backspace for remove are always added after the menu
                // shortcuts, whatever the list holds.
                KeyBinding inputBinding = new KeyBinding() {
                    Gesture = keyGestureConverter.ConvertFromString("Ctrl+Shift+Z") as KeyGesture,
                    Command = new EditRedoCommand(),
                };
                InputBindings.Add(inputBinding);
            }
            {
                KeyBinding inputBinding = new KeyBinding() {
                    Gesture = keyGestureConverter.ConvertFromString("Backspace") as KeyGesture,
                    Command = new EditRemoveCommand(),
                };
                InputBindings.Add(inputBinding);
            }
        }

        private void OnClosing(object sender, CancelEventArgs args)
        {
            // Until GenuinClose sets _allowClose, any close request is cancelled and the window is
            // only hidden.
            if (!_allowClose)
            {
                args.Cancel = true;
                this.Hide();
                return;
            }
            else if (!RunningAppCloseCommand)
            {
                // A close that does not come from AppCloseCommand is refused while start-up is
                // unfinished or App.RunningCommand is set; with ContentRenderDone false, for
                // example, the close is cancelled.
                if (!App.ContentRenderDone || App.RunningCommand)
                {
                    args.Cancel = true;
                    return;
                }
            }
            {
                // Zoom levels are saved only when each editor's DataContext is the expected
                // view-model type.
                TrackEditorDiv.TrackEditorViewModel trackEditorViewModel =
                    this.xTrackEditorDiv.DataContext as TrackEditorDiv.TrackEditorViewModel;

                if (trackEditorViewModel != null)
                {
                    Properties.Settings.Default.Track_HorizontalZoom = trackEditorViewModel.SliderHorizontalZoom;
                    Properties.Settings.Default.Track_VerticalZoom = trackEditorViewModel.SliderVerticalZoom;
                }

                MusicalEditorDiv.MusicalEditorViewModel musicalEditorViewModel =
                    this.xMusicalEditorDiv.DataContext as MusicalEditorDiv.MusicalEditorViewModel;

                if (musicalEditorViewModel != null)
                {
                    Properties.Settings.Default.Musical_HorizontalZoom = musicalEditorViewModel.SliderHorizontalZoom;
                    Properties.Settings.Default.Musical_VerticalZoom = musicalEditorViewModel.SliderVerticalZoom;
                }
                // The parameter area height is written only when the panel is shown and the value
                // differs from the stored one.
                if (Properties.Settings.Default.Musical_ControlParameter_Show)
                {
                    if (Properties.Settings.Default.Musical_ControlParameter_Height !=
                        musicalEditorViewModel.ControlParameterAreaHeight.Value)
                    {
                        Properties.Settings.Default.Musical_ControlParameter_Height =
                            musicalEditorViewModel.ControlParameterAreaHeight.Value;
                    }
                }

                // Position and size are stored only in the Normal state, so closing while
                // maximized or minimized keeps the previous values.
                Properties.Settings.Default.MainWindow_WindowState = this.WindowState.ToString();
                if (this.WindowState == WindowState.Normal)
                {
                    Properties.Settings.Default.MainWindow_LastLeft = this.Left;
                    Properties.Settings.Default.MainWindow_LastTop = this.Top;
                    Properties.Settings.Default.MainWindow_LastWidth = this.Width;
                    Properties.Settings.Default.MainWindow_LastHeight = this.Height;
                }
                // The lower zone height is saved only while some lower view is shown; in the None
                // view the row is 0 high and would overwrite the stored height.
                if (this.xMainTabCtrl.Visibility == Visibility.Visible ||
                    this.xWaveEditorDiv.Visibility == Visibility.Visible ||
                    this.xMediaDiv.Visibility == Visibility.Visible ||
                    this.xMixerDiv.Visibility == Visibility.Visible)
                {
                    Properties.Settings.Default.MainWindow_LowerZone_Height = this.xLowerZone.Height.Value;
                }
                Properties.Settings.Default.Path_LastAccessDir = DocumentController.LastDirectoryPath;
                // Persists every setting, including the height written through
                // LowerZoneDragCompletedHeight.
                Properties.Settings.Default.Save();
            }
            if (!args.Cancel)
            {
                // The closing notice goes only to a close that is going ahead, and only if a
                // handler is attached.
                _vm.UpdateViewModel?.Invoke(UpdateViewModelKind.ClosingSequence, null);
            }
        }

        private void OnClosed(object sender, EventArgs args)
        {
            // The document is closed with _vm before _vm is terminated; then the hook is removed
            // and the start-up flag reset.
            DocumentController.CloseDocument(_vm);
            _vm.Terminate();
            _hwndSource?.RemoveHook(WndProc);
            App.ContentRenderDone = false;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var rv = IntPtr.Zero;
            // Horizontal wheel messages are marked handled and answered with 1, so WPF does not
            // process them; other messages pass through with handled untouched.
            if (msg == WM_MOUSEHWHEEL) {
                handled = true;
                rv = new IntPtr(1);
            }
            return rv;
        }

        private void OnMainGridSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Recomputed on every resize so the lower zone can never push the upper zone below its
            // minimum.
            this.xLowerZone.MaxHeight = GetLowerZoneMaxHeight();
        }

        private void OnMainGridSplitterDragCompleted(object sender, DragCompletedEventArgs args)
        {
            var gridSplitter = sender as GridSplitter;
            var mainGrid = gridSplitter.Parent as Grid;
            // Reads the third row of the splitter's parent grid; it assumes the splitter sits
            // directly in that grid.
            LowerZoneDragCompletedHeight = mainGrid.RowDefinitions[2].Height.Value;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab changes adjust the minimum only while the tab control is the active lower view.
            if (this.xMainTabCtrl.Visibility != Visibility.Visible) return;
            switch ((this.xMainTabCtrl.SelectedIndex))
            {
                default:
                    break;
                case 0:// Musical
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightMusicalTab;
                    break;
                case 1:// Singer
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightSingerTab;
                    break;
                case 2:// Style
                    // The Style tab needs the larger minimum while its customize panel is visible.
                    if (this.xStyleDiv.xStyleCustomize.Visibility == Visibility.Visible)
                    {
                        this.xLowerZone.MinHeight = _lowerZoneMinHeightStyleCustomizeTab;
                    }
                    else
                    {
                        this.xLowerZone.MinHeight = _lowerZoneMinHeightStyleTab;
                    }
                    break;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored before start-up finishes, and while a TextBox has focus so typing
            // is not taken as commands.
            if (!App.ContentRenderDone)
            {
                return;
            }
            var focusedElement = FocusManager.GetFocusedElement(this);
            if (focusedElement is TextBox)
            {
                return;
            }
            if (e.Key == Key.Space)
            {
                // Space starts playback when stopped and stops it when playing.
                var playStateCommand = !App.AudioEngine.IsPlaying ?
                    (DelegateCommand)new TrackEditorDiv.StartPlayCommand() : new TrackEditorDiv.StopPlayCommand();
                if (playStateCommand.CanExecute(null))
                {
                    playStateCommand.Execute(null);
                }
                // Marked handled even when the command cannot run, so Space never reaches other
                // controls.
                e.Handled = true;
            }
            else if ((e.Key == Key.C) || (e.Key == Key.Divide)) {
                var audioEngine = App.AudioEngine;
                // Repeat toggling by C or numpad Divide applies only outside VST connect mode and
                // without Control held, so Ctrl+C still reaches its own binding.
                if ((audioEngine != null)&&
                    (audioEngine.ConnectMode != VEC.eVEAudioEngineConnectMode.VST) &&
                    ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.None))
                {
                    var repeatCommand = new TrackEditorDiv.RepeatePlaybackOnOffCommand();
                    if (repeatCommand.CanExecute(null))
                    {
                        repeatCommand.Execute(null);
                    }
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.F)
            {
                // F toggles auto-scroll between On and Off.
                if (this._vm.AutoScrollMode == AutoScrollMode.On)
                {
                    this._vm.AutoScrollMode = AutoScrollMode.Off;
                }
                else {
                    this._vm.AutoScrollMode = AutoScrollMode.On;
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F3)
            {
                // The null-conditional chain with "?? false" treats a missing command as not
                // executable; F3 shows the mixer and F5 the media view.
                var c = this.xTrackEditorDiv?._vm?.ShowMixerDivisionCommand;
                if (c?.CanExecute(null) ?? false)
                {
                    c.Execute(null);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F5)
            {
                var c = this.xTrackEditorDiv?._vm?.ShowMediaDivisionCommand;
                if (c?.CanExecute(null) ?? false)
                {
                    c.Execute(null);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Items are collected first and removed afterwards, because removing them inside the
        /// foreach over Items would break the enumeration.
        /// </summary>
        private void ModifyFileMenuItems(MenuItem fileMenu) {
            var removedItems = new List<object>();
            foreach (var item in fileMenu.Items) {
                // Tags are read from MenuItem and Separator entries; other entries get null and
                // stay in the menu.
                var itemTag =
                    (item is MenuItem) ? (item as MenuItem)?.Tag?.ToString() :
                    (item is Separator) ? (item as Separator)?.Tag?.ToString() : null;
                switch (itemTag) {
                    case "File_Open":
                    case "File_OpenRecent":
                    case "File_Save":
                    case "File_AppExit":
                    case "File_Separator":
                        removedItems.Add(item);
                        break;
                    case "File_SaveAs":
                        var saveAsItem = item as MenuItem;
                        if (saveAsItem != null) {
                            // Save As is relabelled with the export header and loses its gesture
                            // text.
                            saveAsItem.Header = Properties.Resources.MainMenu_File_Export_Header;
                            saveAsItem.InputGestureText = "";
                        }
                        break;
                }
            }
            foreach (var item in removedItems) {
                fileMenu.Items.Remove(item);
            }
            // A new separator goes before the last remaining item; with 6 items left it is
            // inserted at index 5.
            fileMenu.Items.Insert(fileMenu.Items.Count - 1, new Separator());
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            // Temporary settings on _vm are cleared whenever the window loses activation.
            _vm.ClearTemporarySettings();
        }

        /// <summary>
        /// アプリケーションを終了する場合に呼び出して下さい
        /// </summary>
        public void GenuinClose()
        {
            // Setting the flag before Close lets OnClosing go past its hide-only branch.
            _allowClose = true;
            this.Close();
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Cases are tested in order, so the guarded TrackSelectChange case must stay above the
            // unguarded one; that way the later case never sees a null ActiveTrack.
            switch (typeFlags)
            {
                default:
                    break;
                case UpdateViewTypeFlag.TrackNoneSelectChange:
                    LowerZoneKind = LowerZoneKindEnum.None;
                    // Deselecting all tracks also resets the tab control to its first tab.
                    this.xMainTabCtrl.SelectedIndex = 0;
                    break;
                case UpdateViewTypeFlag.TrackSelectChange when this._vm.ActiveTrack == null:
                    LowerZoneKind = LowerZoneKindEnum.None;
                    break;
                case UpdateViewTypeFlag.TrackSelectChange:
                    // An open Media or Mixer view stays when the selected track changes; a track
                    // that is neither MIDI nor audio leaves the kind unchanged.
                    if (LowerZoneKind == LowerZoneKindEnum.Media || LowerZoneKind == LowerZoneKindEnum.Mixer)
                    {
                        // 表示切替え不要
                    }
                    else if (this._vm.ActiveTrack.Type == VSMTrackType.Midi)
                    {
                        LowerZoneKind = LowerZoneKindEnum.Musical;
                    }
                    else if (this._vm.ActiveTrack.Type == VSMTrackType.Audio)
                    {
                        LowerZoneKind = LowerZoneKindEnum.Wave;
                    }
                    break;
                case UpdateViewTypeFlag.MidiPart:
                    LowerZoneKind = LowerZoneKindEnum.Musical;
                    // A MIDI part switches to the musical view and selects the first tab.
                    this.xMainTabCtrl.SelectedIndex = 0;
                    break;
                case UpdateViewTypeFlag.AudioPart:
                    LowerZoneKind = LowerZoneKindEnum.Wave;
                    break;
            }
        }

        private void LowerZoneKindPropertyChanged(DependencyPropertyChangedEventArgs args) {
            var zoneType = (LowerZoneKindEnum)args.NewValue;
            // When all four views are hidden, which is the None state, the stored lower-zone
            // height is restored before the new view sets its minimum.
            Action changeToNormalView = () => {
                // 下部ゾーン非表示から戻る場合は、通常表示する
                if (this.xMainTabCtrl.Visibility == Visibility.Hidden &&
                    this.xWaveEditorDiv.Visibility == Visibility.Hidden &&
                    this.xMediaDiv.Visibility == Visibility.Hidden &&
                    this.xMixerDiv.Visibility == Visibility.Hidden)
                {
                    this.xLowerZone.Height = new GridLength(
                        Properties.Settings.Default.MainWindow_LowerZone_Height);
                }
            };

            // Each view case shows exactly one of the four views, sets its minimum, repairs a
            // collapsed height, shows the splitter and unchecks the toggle buttons for the other
            // views; values not handled here change nothing.
            switch (zoneType) {
                default:
                    break;
                case LowerZoneKindEnum.None:
                    this.xMainTabCtrl.Visibility = Visibility.Hidden;
                    this.xWaveEditorDiv.Visibility = Visibility.Hidden;
                    this.xMediaDiv.Visibility = Visibility.Hidden;
                    this.xMixerDiv.Visibility = Visibility.Hidden;
                    // None collapses the row to 0, hides the splitter and unchecks both toggle
                    // buttons.
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightZero;
                    this.xLowerZone.Height = new GridLength(this.xLowerZone.MinHeight);
                    this.xMainGridSplitter.Visibility = Visibility.Collapsed;
                    this.xTrackEditorDiv.xShowMixerButton.IsChecked = false;
                    this.xTrackEditorDiv.xShowMediaButton.IsChecked = false;
                    break;
                case LowerZoneKindEnum.Musical:
                    changeToNormalView();

                    this.xMainTabCtrl.Visibility = Visibility.Visible;
                    this.xWaveEditorDiv.Visibility = Visibility.Hidden;
                    this.xMediaDiv.Visibility = Visibility.Hidden;
                    this.xMixerDiv.Visibility = Visibility.Hidden;

                    // The Style tab uses the plain minimum here even if its customize panel is
                    // open; other indexes leave MinHeight unchanged.
                    switch (this.xMainTabCtrl.SelectedIndex)
                    {
                        case 0:// Musical
                            this.xLowerZone.MinHeight = _lowerZoneMinHeightMusicalTab;
                            break;
                        case 1:// Singer
                            this.xLowerZone.MinHeight = _lowerZoneMinHeightSingerTab;
                            break;
                        case 2:// Style
                            this.xLowerZone.MinHeight = _lowerZoneMinHeightStyleTab;
                            break;
                    }
                    //↓ヘッダーサイズよりも下になっていたら元に戻す
                    if (this.xLowerZone.Height.Value <= _mainTabItemHeight)
                    {
                        // For example, a height of 18 with no recorded drag is restored to 450.
                        if (0 < LowerZoneDragCompletedHeight)
                        {
                            this.xLowerZone.Height = new GridLength(LowerZoneDragCompletedHeight);
                        }
                        else
                        {
                            this.xLowerZone.Height = new GridLength(_lowerZoneMinHeightMusicalTab);
                        }
                    }
                    //↑
                    this.xMainGridSplitter.Visibility = Visibility.Visible;

                    // ピアノロールビュアーをパレットエリアの対象ノートが表示できる位置までスクロールさせる
                    this.xMusicalEditorDiv.InitializePianorollViewerScroll();

                    // 下部コントロールパラメータを開く
                    if (VOCALOID5.Properties.Settings.Default.Musical_ControlParameter_Show) {
                        (this.xMusicalEditorDiv.DataContext as MusicalEditorDiv.MusicalEditorViewModel)?.OpenParameterView();
                    }
                    this.xTrackEditorDiv.xShowMixerButton.IsChecked = false;
                    this.xTrackEditorDiv.xShowMediaButton.IsChecked = false;
                    break;
                case LowerZoneKindEnum.Wave:
                    changeToNormalView();

                    this.xMainTabCtrl.Visibility = Visibility.Hidden;
                    this.xWaveEditorDiv.Visibility = Visibility.Visible;
                    this.xMediaDiv.Visibility = Visibility.Hidden;
                    this.xMixerDiv.Visibility = Visibility.Hidden;
                    // Audio tracks use the wave editor with its own minimum.
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightAudioTrack;
                    //↓ヘッダーサイズよりも下になっていたら元に戻す
                    if (this.xLowerZone.Height.Value <= _mainTabItemHeight)
                    {
                        if (0 < LowerZoneDragCompletedHeight)
                        {
                            this.xLowerZone.Height = new GridLength(LowerZoneDragCompletedHeight);
                        }
                        else
                        {
                            this.xLowerZone.Height = new GridLength(_lowerZoneMinHeightAudioTrack);
                        }
                    }
                    //↑
                    this.xMainGridSplitter.Visibility = Visibility.Visible;
                    this.xTrackEditorDiv.xShowMixerButton.IsChecked = false;
                    this.xTrackEditorDiv.xShowMediaButton.IsChecked = false;
                    break;
                case LowerZoneKindEnum.Media:
                    changeToNormalView();

                    this.xMainTabCtrl.Visibility = Visibility.Hidden;
                    this.xWaveEditorDiv.Visibility = Visibility.Hidden;
                    this.xMediaDiv.Visibility = Visibility.Visible;
                    this.xMixerDiv.Visibility = Visibility.Hidden;
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightMedia;
                    if (this.xLowerZone.Height.Value <= _mainTabItemHeight)
                    {
                        if (0 < LowerZoneDragCompletedHeight)
                        {
                            this.xLowerZone.Height = new GridLength(LowerZoneDragCompletedHeight);
                        }
                        else
                        {
                            this.xLowerZone.Height = new GridLength(_lowerZoneMinHeightMedia);
                        }
                    }
                    this.xMainGridSplitter.Visibility = Visibility.Visible;
                    // Only the mixer button is unchecked, so the media button set by ShowLowerZone
                    // stays checked.
                    this.xTrackEditorDiv.xShowMixerButton.IsChecked = false;
                    break;
                case LowerZoneKindEnum.Mixer:
                    changeToNormalView();

                    this.xMainTabCtrl.Visibility = Visibility.Hidden;
                    this.xWaveEditorDiv.Visibility = Visibility.Hidden;
                    this.xMediaDiv.Visibility = Visibility.Hidden;
                    this.xMixerDiv.Visibility = Visibility.Visible;
                    this.xLowerZone.MinHeight = _lowerZoneMinHeightMixer;
                    // The height is raised to the 606.5 mixer minimum before the collapsed-height
                    // check.
                    if (this.xLowerZone.Height.Value < this.xLowerZone.MinHeight) {
                        this.xLowerZone.Height = new GridLength(this.xLowerZone.MinHeight);
                    }
                    if (this.xLowerZone.Height.Value <= _mainTabItemHeight)
                    {
                        if (0 < LowerZoneDragCompletedHeight)
                        {
                            this.xLowerZone.Height = new GridLength(LowerZoneDragCompletedHeight);
                        }
                        else
                        {
                            this.xLowerZone.Height = new GridLength(_lowerZoneDefaultHeight);
                        }
                    }
                    this.xMainGridSplitter.Visibility = Visibility.Visible;
                    // Mirrors the Media branch: only the media button is unchecked.
                    this.xTrackEditorDiv.xShowMediaButton.IsChecked = false;
                    break;
            }
        }

        private double GetLowerZoneMaxHeight() {
            // Grid height minus the upper zone's minimum and the splitter height; with a 900 grid,
            // 200 minimum and 5 splitter, the limit is 695.
            return this.xMainGrid.ActualHeight - (this.xUpperZone.MinHeight + this.xMainGridSplitter.ActualHeight);
        }

        private void InitializeCommand()
        {
            // Track and part commands on _vm are wired to the track editor's implementations.
            _vm.AddTrackCommand.Set(xTrackEditorDiv._vm.AddTrack);
            _vm.JoinMidiPartsCommand.Connect(xTrackEditorDiv._vm.JoinMidiPartsCommand);
            _vm.PartAudioMixdownCommand.Connect(xTrackEditorDiv._vm.PartAudioMixdownCommand);
            _vm.NormalizeWaveCommand.Connect(xTrackEditorDiv._vm.NormalizeWaveCommand);
            // The flag affects only the second check in OnClosing, since the _allowClose check
            // comes first; it is cleared once Close returns.
            _vm.AppCloseCommand.Set((parameter) => {
                this.RunningAppCloseCommand = true;
                this.Close();
                this.RunningAppCloseCommand = false;
            });
        }

        /// <summary>
        /// かナビゲーションの表示が変更になる場合に、VOCLOID Style編集画面の下部表示の最小表示高を変更する
        /// </summary>
        public void SetStyleViewMinHeight(bool isCustomize)
        {
            // Raising the minimum alone does not enlarge the row, so ActualHeight is compared too;
            // at 450 with customize on, Height becomes 606.5.
            if (isCustomize)
            {
                this.xLowerZone.MinHeight = _lowerZoneMinHeightStyleCustomizeTab;
            }
            else
            {
                this.xLowerZone.MinHeight = _lowerZoneMinHeightStyleTab;
            }
            if (this.xLowerZone.ActualHeight < this.xLowerZone.MinHeight)
            {
                this.xLowerZone.Height = new GridLength(this.xLowerZone.MinHeight);
            }
        }

        public void ShowLowerZone(LowerZoneKindEnum kind) {
            // The matching toggle button is checked first; if the kind is already current, the
            // property callback does not run and only the button state changes.
            switch (kind) {
                case LowerZoneKindEnum.Media:
                    this.xTrackEditorDiv.xShowMediaButton.IsChecked = true;
                    break;
                case LowerZoneKindEnum.Mixer:
                    this.xTrackEditorDiv.xShowMixerButton.IsChecked = true;
                    break;
            }
            LowerZoneKind = kind;
        }

        public void HideLowerZone() {
            // Falls back to the view for the active track's type, or to None when there is no
            // track or another type.
            var activeTrack = _vm?.ActiveTrack;
            if (activeTrack is WIVSMMidiTrack) {
                LowerZoneKind = LowerZoneKindEnum.Musical;
            } else if (activeTrack is WIVSMAudioTrack) {
                LowerZoneKind = LowerZoneKindEnum.Wave;
            } else {
                LowerZoneKind = LowerZoneKindEnum.None;
            }
        }
    }
}
