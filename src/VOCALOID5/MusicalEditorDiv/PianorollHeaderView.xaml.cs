/*
 * Draws the keyboard beside the piano roll: white and black keys are rebuilt on two canvases from
 * the view model's key height, and one scale transform shared by both canvases stretches them
 * vertically while a zoom is in progress. Setup waits for Loaded, which attaches the guide sound
 * behavior, loads the brush and key templates, and subscribes to the view model's update event
 * before detaching itself so it runs once. An active track change or a finished vertical zoom
 * redraws both canvases, and the zoom case also resets the stretch to 1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// PianorollHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollHeaderView : UserControl
    {
        /// <summary>
        /// A new zoom other than 1.0 stretches the existing keys through the shared transform
        /// without redrawing them; a value of 1.0 leaves the current scale, which is reset only by
        /// the vertical zoom redraw.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
            DependencyProperty.Register("ViewCanvasVerticalZoom", typeof(double), typeof(PianorollHeaderView),
            new PropertyMetadata(1.0, new PropertyChangedCallback(
                (d, e) =>
                {
                    var newZoom = (double)e.NewValue;
                    if (newZoom != 1.0)
                    {
                        (d as PianorollHeaderView)._scaleTransform.ScaleY = newZoom;
                    }
                })));

        public double ViewCanvasVerticalZoom
        {
            set
            {
                SetValue(ViewCanvasVerticalZoomProperty, value);
            }
        }

        /// <summary>
        /// Assigned to both canvases in the constructor, so white and black keys always scale
        /// together.
        /// </summary>
        private ScaleTransform _scaleTransform = new ScaleTransform(1, 1);

        private Brush _foregroundBrush;
        private ControlTemplate _whiteKeyTemplate;
        private ControlTemplate _blackKeyTemplate;

        public PianorollHeaderView()
        {
            InitializeComponent();

            xWhiteKeyboardCanvas.RenderTransform = _scaleTransform;
            xBlackKeyboardCanvas.RenderTransform = _scaleTransform;

            Loaded += OnPianorollHeaderViewLoaded;
        }

        private void OnPianorollHeaderViewLoaded(object sender, RoutedEventArgs args)
        {
            Interaction.GetBehaviors(this).Add(new PianorollHeaderViewGuideSoundBehavior());

            _foregroundBrush = FindResource("KeyboardViewForegroundBrush") as Brush;
            // Once frozen, the brush can be shared as the foreground of every white key without
            // change tracking.
            if (_foregroundBrush.CanFreeze)
            {
                _foregroundBrush.Freeze();
            }

            _whiteKeyTemplate = FindResource("WhiteKeyTemplate") as ControlTemplate;
            _blackKeyTemplate = FindResource("BlackKeyTemplate") as ControlTemplate;

            var vm = DataContext as MusicalEditorViewModel; //メインの画面に現在表示されているViewModelを保持するプロパティを格納する
            if (vm != null)
            {
                vm.UpdateViewEvent += UpdateView; //　viewが更新された時の処理を行うイベントハンドラを登録する
            }

            // Removing the handler keeps a second Loaded from adding another behavior and another
            // update subscription.
            Loaded -= OnPianorollHeaderViewLoaded;
        }

        /// <summary>
        /// The typed foreach means each canvas must hold only keys of its own type. The key whose
        /// RealNumber equals the given number is highlighted and every other key is cleared.
        /// </summary>
        public void RedrawKeyboardHighlight(int noteNumber)
        {
            foreach (WhiteKey child in xWhiteKeyboardCanvas.Children)
            {
                child.SetHighlight(child.RealNumber == noteNumber);
            }
            foreach (BlackKey child in xBlackKeyboardCanvas.Children)
            {
                child.SetHighlight(child.RealNumber == noteNumber);
            }
        }

        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, Ralleria.VOCALOID.VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == 0)
            {
                return;
            }

            var vm = DataContext as MusicalEditorViewModel;
            if (vm == null)
            {
                return;
            }

            // The switch compares the whole flag value, so a combination such as ActiveTrack with
            // VerticalZoomed falls to default and redraws nothing.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.ActiveTrack:
                    {
                        DrawWhiteKeyboardCanvas(vm);
                        DrawBlackKeyboardCanvas(vm);
                        break;
                    }
                case UpdateViewTypeFlag.VerticalZoomed:
                    {
                        DrawWhiteKeyboardCanvas(vm);
                        DrawBlackKeyboardCanvas(vm);
                        // After the redraw at the new key height the temporary stretch is removed,
                        // so the fresh keys are not scaled a second time.
                        if (_scaleTransform.ScaleY != 1)
                        {
                            _scaleTransform.ScaleY = 1;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void DrawWhiteKeyboardCanvas(MusicalEditorViewModel vm)
        {
            if (vm?.ActiveTrack == null)
            {
                return;
            }

            // 白鍵(ピアノロールヘッダ)の表示
            xWhiteKeyboardCanvas.Children.Clear();
            var tmpText = new FormattedText("C-2", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Gray);
            var oneTxtWidth = tmpText.Width;
            var oneTxtHeight = tmpText.Height;
            var idxKbd = 0; // キーボードのインデックス
            var whiteKeyWidth = 99.0;
            var blackKeyWidth = 60.0;
            var heightCanvas = xWhiteKeyboardCanvas.ActualHeight;
            double drawHeightCanvas = 0;
            // Keys are stacked from the bottom of the canvas upward, one key number per pass,
            // until the remaining height goes below zero; a key height of zero or less draws
            // nothing. White keys from C to E take 5/3 of a row and those from F to B take 7/4, so
            // with rows of 12 the three lower keys are 20 high and the four upper ones 21, filling
            // the same 60 and 84 as their five and seven rows.
            while (heightCanvas >= 0 && vm.OneKeyHeight > 0)
            {
                if (vm.OneKeyHeight > 0)
                {
                    if (Common.IsWhiteKey(idxKbd))
                    {
                        if ((idxKbd + MainViewModel.MinKeyNumber) % 12 < 5)
                        {
                            drawHeightCanvas = vm.OneKeyHeight * (5.0 / 3);
                        }
                        else
                        {
                            drawHeightCanvas = vm.OneKeyHeight * (7.0 / 4);
                        }
                    }
                    else
                    {
                        // A black position still gets a WhiteKey element, but with zero height it
                        // takes no vertical space.
                        drawHeightCanvas = 0;
                    }

                    heightCanvas -= drawHeightCanvas;

                    // Only C keys are labeled, and only when the key is taller than the height
                    // measured for "C-2" minus 2. The octave is the key number divided by 12 minus
                    // 2, so key 60 reads C3. Keys whose rows are taller than 15 get wider border
                    // margins.
                    var key = new WhiteKey()
                    {
                        Template = _whiteKeyTemplate,
                        Width = Common.IsWhiteKey(idxKbd) ? whiteKeyWidth : blackKeyWidth,
                        Height = drawHeightCanvas,
                        RealNumber = idxKbd + MainViewModel.MinKeyNumber,
                        Foreground = _foregroundBrush,
                        Background = Brushes.Transparent,
                        TextBlockHeight = drawHeightCanvas - 2,
                        TextBlockMargin = new Thickness()
                        {
                            Top = (float)drawHeightCanvas * 0.25 + 2,
                            Right = 13
                        },
                        OnmeiText =
                            ((idxKbd + MainViewModel.MinKeyNumber) % 12) == 0 && drawHeightCanvas > (oneTxtHeight - 2) ?
                                "C" + ((idxKbd + MainViewModel.MinKeyNumber) / 12 - 2) : "",
                        BorderMargin1 = (vm.OneKeyHeight > 15.0) ? new Thickness(0, 1, 1, 2) : new Thickness(0, 0, 1, 0),
                        BorderMargin2 = (vm.OneKeyHeight > 15.0) ? new Thickness(0, 2, 1, 1) : new Thickness(0, 0, 1, 0)
                    };
                    Canvas.SetLeft(key, 0);
                    // The top is the remaining height after subtraction, so the last key may sit
                    // partly above the canvas.
                    Canvas.SetTop(key, heightCanvas);
                    xWhiteKeyboardCanvas.Children.Add(key);
                }

                idxKbd++;
            }
        }

        private void DrawBlackKeyboardCanvas(MusicalEditorViewModel vm)
        {
            if (vm?.ActiveTrack == null)
            {
                return;
            }

            xBlackKeyboardCanvas.Children.Clear();

            var keyNum = 0;
            double blackKeyWidth = 60;
            var heightCanvas = xBlackKeyboardCanvas.ActualHeight;
            double oneBlackKeyHeight = 0;
            // Black keys walk every key index up to MaxKeyNumber, moving up one full row per index
            // whether or not a key is drawn, so each black key lines up with its own row rather
            // than with the taller white keys.
            while (keyNum <= MainViewModel.MaxKeyNumber)
            {
                oneBlackKeyHeight = vm.OneKeyHeight;
                if (0 < oneBlackKeyHeight)
                {
                    heightCanvas -= oneBlackKeyHeight;
                    if (!Common.IsWhiteKey(keyNum))
                    {
                        var key = new BlackKey()
                        {
                            Template = _blackKeyTemplate,
                            Width = blackKeyWidth,
                            Height = oneBlackKeyHeight,
                            RealNumber = keyNum + MainViewModel.MinKeyNumber
                        };
                        Canvas.SetLeft(key, 0);
                        Canvas.SetTop(key, heightCanvas);
                        xBlackKeyboardCanvas.Children.Add(key);
                    }
                }
                keyNum++;
            }
        }
    }
}
