/*
 * Handles the ruler while the shared mode is Idle. It shows a hand cursor over repeat markers, and
 * on a button press that captures the mouse it picks the next mode for the other ruler behaviors
 * to act on. That choice depends on the engine connect mode, the Ctrl and Alt keys, and whether a
 * marker was hit. Escape while captured releases the capture, which the other behaviors treat as a
 * cancel.
 */
namespace Ralleria.VOCALOID.VOCALOID5.TrackEditorDiv {
  /// <summary>
  /// ルーラクリック時のマウス移動(カーソル形状変更とヒットテスト)Behavior
  /// </summary>
  public class RulerViewIdleBehavior : RulerViewBehaviorBase {
    protected override void OnAttached() {
      base.OnAttached();

      this.AssociatedObject.MouseMove += OnMouseMove;
      this.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
      this.AssociatedObject.MouseRightButtonDown  += OnMouseRightButtonDown;
      this.AssociatedObject.KeyDown += OnKeyDown;
    }

    protected override void OnDetaching() {
      base.OnDetaching();

      this.AssociatedObject.MouseMove -= OnMouseMove;
      this.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
      this.AssociatedObject.MouseRightButtonDown  -= OnMouseRightButtonDown;
      this.AssociatedObject.KeyDown -= OnKeyDown;
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args) {
      if (_s_Mode != BehaviorMode.Idle) {
        return;
      }

      // リアルタイムモードの再生中はカーソル形状を変更しない
      var audioEngine = App.AudioEngine;
      // Marker hit testing only runs when an engine exists and is not in VST connect mode;
      // otherwise the cursor stays at its default.
      if (audioEngine != null && audioEngine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
        // 繰返しマーカー上ではカーソルを手の形にする
        System.Windows.Point ptMouse = args.GetPosition(this.AssociatedObject);
        RulerView.FindObjectArgs arg = this.AssociatedObject.FindObject(ptMouse);
        if (arg.TargetMarker != null) {
          this.AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;
        } else {
          this.AssociatedObject.Cursor = null;
        }
      } else {
        this.AssociatedObject.Cursor = null;
      }
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.Idle) {
        return;
      }

      // If capture fails the mode stays Idle, so the other behaviors ignore the later events.
      if (this.AssociatedObject.CaptureMouse()) {
        _s_PtDownRulerView = args.GetPosition(this.AssociatedObject);
        // リアルタイムモードの再生中は繰返しマーカーは移動しない
        var audioEngine = App.AudioEngine;
        if (audioEngine != null && audioEngine.ConnectMode != Ralleria.VOCALOID.AudioEngine.VEC.eVEAudioEngineConnectMode.VST) {
          RulerView.FindObjectArgs arg = this.AssociatedObject.FindObject(_s_PtDownRulerView);
          // Ctrl takes priority over Alt and over a marker hit. Ctrl-click targets the start
          // marker and Alt-click the end marker, both finished by the marker jump behavior.
          if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0) {
            _s_isStartMarker = true;
            _s_Mode = BehaviorMode.StartEndMarkerJump;
          } else if ((System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Alt) != 0) {
            _s_isStartMarker = false;
            _s_Mode = BehaviorMode.StartEndMarkerJump;
          } else if (arg.TargetMarker != null) {
            _s_targetMarker = arg.TargetMarker;
            _s_isStartMarker = arg.TargetMarker!.IsStartMarker;
            _s_Mode = BehaviorMode.StartEndMarkerMoveWait;
          } else {
            _s_Mode = BehaviorMode.SongPositionJump;
          }
        } else {
          _s_Mode = BehaviorMode.SongPositionJump;
        }
      }
    }

    private void OnMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args) {
      if (_s_Mode != BehaviorMode.Idle) {
        return;
      }

      // A right press always goes to song position jump, whatever the engine mode or markers.
      if (this.AssociatedObject.CaptureMouse()) {
        _s_Mode = BehaviorMode.SongPositionJump;
      }
    }

    private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs args) {
      if (this.AssociatedObject.IsMouseCaptured) {
        if (args.Key == System.Windows.Input.Key.Escape) {
          this.AssociatedObject.ReleaseMouseCapture();
        }
        // Every key is marked handled while captured, not just Escape.
        args.Handled = true;
      }
    }
  }
}
