/*
 * Mirrors audio-effect changes from the sequence model into the effect engine's effect blocks, and
 * drags effect controls to reorder them in an AudioEffectStackPanel. Once UpdateAudioEffect
 * subscribes to an update observer, each notification is filtered by NotifyResponse and applied to
 * the owner's effect block for real (non-virtual) effects. Objects that belong to
 * UITargetEffectManager are collected and reported in one UpdateViewEvent. The three behaviors
 * hand a drag from Idle to EffectDragWait to EffectMove through static fields, so every panel
 * using them shares one mode, one dragged control and one set of adorners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VEM;

namespace Ralleria.VOCALOID.VOCALOID5.AudioEffect
{
  public class AudioEffectViewModel : DependencyObject
  {
    public event UpdateViewEventHandler UpdateViewEvent;

    #region DependencyProperty
		public static readonly DependencyProperty VisibilityPlusButtonProperty =
			DependencyProperty.Register(
				"VisibilityPlusButton",
				typeof(Visibility),
				typeof(AudioEffectViewModel));
		public Visibility VisibilityPlusButton
		{
            get => (Visibility)GetValue(VisibilityPlusButtonProperty);
			set => SetValue(VisibilityPlusButtonProperty, value);
        }

		public static readonly DependencyProperty IsEnabledPlusButtonProperty =
			DependencyProperty.Register(
				"IsEnabledPlusButton",
				typeof(bool),
				typeof(AudioEffectViewModel));
		public bool IsEnabledPlusButton
		{
            get => (bool)GetValue(IsEnabledPlusButtonProperty);
			set => SetValue(IsEnabledPlusButtonProperty, value);
        }

		public static readonly DependencyProperty IsCheckedPlusButtonProperty =
			DependencyProperty.Register(
				"IsCheckedPlusButton",
				typeof(bool),
				typeof(AudioEffectViewModel));
		public bool IsCheckedPlusButton
		{
            get => (bool)GetValue(IsCheckedPlusButtonProperty);
			set => SetValue(IsCheckedPlusButtonProperty, value);
        }

		public static readonly DependencyProperty IsPopupOpenProperty =
			DependencyProperty.Register(
				"IsPopupOpen",
				typeof(bool),
				typeof(AudioEffectViewModel));
		public bool IsPopupOpen
		{
            get => (bool)GetValue(IsPopupOpenProperty);
			set => SetValue(IsPopupOpenProperty, value);
        }

		/// <summary>
		/// A plain CLR property, unlike the others in this region, so bindings receive no change
		/// notification when it is set.
		/// </summary>
		public bool IsSelectedOKButton { get; set; }
    #endregion DependencyProperty

    /// <summary>
    /// Resolved again on every read through the main window's data context, and null when there is
    /// no MainWindow or its DataContext is not a MainViewModel.
    /// </summary>
    public WIVSMSequence Sequence => ((Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel)?.Sequence;
    public WIVSMEffectManager UITargetEffectManager { get; private set; }
    /// <summary>
    /// Looked up on every read from the owner of UITargetEffectManager rather than cached, so it
    /// follows that owner's current block.
    /// </summary>
    public WEffectBlock UITargetEffectBlock => App.EffectEngine.EffectBlockOf(UITargetEffectManager?.Parent);

    private NotifyResponseType _notifyResponse;
    public NotifyResponseType NotifyResponse
    {
      get => _notifyResponse;
      set => _notifyResponse = value;
    }

    /// <summary>
    /// Returns true only when the target's model type matches the current NotifyResponse. For
    /// example, MasterOrTrack accepts a sequence, MIDI track or audio track, and any other
    /// NotifyResponse value yields false.
    /// </summary>
    public bool CanNotifyResponse(object target)
    {
      if (target is null) return false;

      bool CanNotifyResponse = false;
      switch (_notifyResponse) {
      case NotifyResponseType.MasterOrTrack:
        CanNotifyResponse = target is WIVSMSequence || target is WIVSMMidiTrack || target is WIVSMAudioTrack;
        break;
      case NotifyResponseType.MidiPart:
        CanNotifyResponse = target is WIVSMMidiPart;
        break;
      case NotifyResponseType.AudioPart:
        CanNotifyResponse = target is WIVSMAudioPart;
        break;
      }
      return CanNotifyResponse;
    }

    /// <summary>
    /// Starts with the plus button visible, enabled and unchecked, and the popup closed.
    /// </summary>
    public AudioEffectViewModel()
    {
      VisibilityPlusButton = Visibility.Visible;
      IsEnabledPlusButton = true;
      IsCheckedPlusButton = false;
      IsPopupOpen = false;
    }

    public void UpdateAudioEffect(UpdateAudioEffectKind kind, object addition)
    {
      switch (kind) {
      case UpdateAudioEffectKind.Sequence:
        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Sequence, null, null);
        break;
      case UpdateAudioEffectKind.UpdateObserver:
        // Each call adds one more handler, so an observer passed twice calls
        // OnUpdateObserverNotified twice per notification.
        if (addition is WIVSMUpdateObserver upObserver) upObserver.Notified += OnUpdateObserverNotified;
        break;
      case UpdateAudioEffectKind.UITargetEffectManager:
        UITargetEffectManager = addition as WIVSMEffectManager;
        // Raises the view update when the target is cleared or when the new target already has an
        // effect block. A non-null manager without a block is stored without a view update.
        if (UITargetEffectManager is null || UITargetEffectBlock is not null) UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.UITargetEffectManager, null, null);
        break;
      }
    }

    /// <summary>
    /// Applies one observer notification to the effect block of the owning manager. Objects that
    /// changed under UITargetEffectManager go into targets, which produces at most one Model view
    /// update at the end.
    /// </summary>
    private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs args)
    {
      var targets = new List<object>();

      if (args.ObjectsType == typeof(WIVSMAudioEffect)) {

        // The first object alone decides the manager, so the whole batch is treated as belonging
        // to it.
        WIVSMEffectManager effectManager = (args.Objects[0] as WIVSMAudioEffect)?.Parent;
        if (effectManager is null) throw new ApplicationException("AUDIOエフェクトの親オブジェクトがnull");
        // Notifications for owners that NotifyResponse does not cover are dropped before the
        // effect engine is touched.
        if (!CanNotifyResponse(effectManager.Parent)) return;
        var effectBlock = App.EffectEngine.EffectBlockOf(effectManager.Parent);
        if (effectBlock is null) return;

        // Inserts take two passes: first collect the inserted real effects, then load them in the
        // manager's order so each position is computed against effects that are already loaded.
        if (args.NotifyType == VSMNotifyType.DidInsert) {
          var audioEffects = new List<WIVSMAudioEffect>();
          foreach (var obj in args.Objects) {
            if (obj is WIVSMAudioEffect audioEffect) {
              string effectId = audioEffect.Id;
              // 実体エフェクトの場合
              if (!WEffectController.IsVirtualEffect(effectId)) {
                // A real effect whose stored value count differs from its controller's editable
                // parameter count aborts the whole notification.
                if (WEffectController.NumEditableParameter(effectId) != (long)audioEffect.NumValue) throw new ApplicationException("AUDIOエフェクトのパラメーター数が不正");
                audioEffects.Add(audioEffect);
              }
            }
          }
          ulong num_effect = effectManager.NumAudioEffect;
          for (ulong idx = 0; idx < num_effect; ++idx) {
            var audioEffect = effectManager.GetAudioEffect(idx);
            // Skips effects that were already in the manager before this insert and virtual
            // effects filtered out above.
            if (!audioEffects.Contains(audioEffect)) continue;
            string effectId = audioEffect.Id;
            // エフェクトブロックに存在しないエフェクトがあれば追加する
            if (effectBlock.EffectController(effectId) is null) {
              ulong effectPos = IndexOfAudioEffect(audioEffect);
              // On the first failed load, initialisation or engine sync, the loop stops. Effects
              // after it stay unloaded, and targets gathered so far are still reported.
              if (!(effectBlock.InsertLoadEffect(effectId, effectPos)?.IsInitialized() ?? false) ||
                !App.EffectEngine.SynchronizeAudioEffect(audioEffect)) break;
            }

            // Effects already present in the block are reported too, because this check sits
            // outside the load branch.
            if (effectManager.Equals(UITargetEffectManager)) targets.Add(audioEffect);
          }
        } else {
          foreach (var obj in args.Objects) {
            if (obj is not WIVSMAudioEffect audioEffect) continue;
            string effectId = audioEffect.Id;
            // 実体エフェクトでなければ処理しない
            if (WEffectController.IsVirtualEffect(effectId)) continue;

            switch (args.NotifyType) {
            case VSMNotifyType.DidRemove:
              // Unloads only when the block holds a controller. An effect missing from the block
              // is still reported, while a failed unload or a non-target manager skips reporting.
              if ((effectBlock.EffectController(effectId) is not null && !effectBlock.UnloadEffect(effectId)) ||
                  !effectManager.Equals(UITargetEffectManager)) continue;
              targets.Add(audioEffect);
              break;
            case VSMNotifyType.DidUpdatePos: {
              // The source index comes from the effect block and the destination from the model,
              // so both sides agree once MoveEffect succeeds.
              int from = effectBlock.IndexOf(effectId);
              ulong to = IndexOfAudioEffect(audioEffect);
              if (!effectBlock.MoveEffect((ulong)from, to) || !effectManager.Equals(UITargetEffectManager)) continue;
              targets.Add(audioEffect);
              break;
            }
            case VSMNotifyType.DidUpdateEffectBypass:
              // Reports only when the block accepted the bypass change.
              if (effectBlock.SetBypass(audioEffect.Id, audioEffect.IsBypassed) && effectManager.Equals(UITargetEffectManager)) targets.Add(audioEffect);
              break;
            }
          }
        }
      } else if (args.ObjectsType == typeof(WIVSMEffectValue)) {

        // Each step is null-conditional, so a value without a parent effect or manager gives null,
        // which CanNotifyResponse rejects.
        WIVSMEffectManager effectManager =
          ((args.Objects[0] as WIVSMEffectValue)?.Parent as WIVSMAudioEffect)?.Parent;
        if (!CanNotifyResponse(effectManager?.Parent)) return;
        var effectBlock = App.EffectEngine.EffectBlockOf(effectManager.Parent);
        if (effectBlock is null) return;

        // Only value updates are handled for effect values; other notify types leave targets
        // empty.
        if (args.NotifyType == VSMNotifyType.DidUpdateValue) {
          foreach (var obj in args.Objects) {
            if (obj is WIVSMEffectValue audioEffectValue) {
              var audioEffect = audioEffectValue.Parent as WIVSMAudioEffect;
              if (audioEffect is null) continue;
              string effectId = audioEffect.Id;
              // 実体エフェクトでなければ処理しない
              if (WEffectController.IsVirtualEffect(effectId)) continue;

              // Passes the raw float under the value's name, and reports the value object itself
              // rather than its effect.
              if (effectBlock.SetParameterValue(effectId, audioEffectValue.Name, audioEffectValue.RawFloat) &&
                  effectManager.Equals(UITargetEffectManager)) targets.Add(audioEffectValue);
            }
          }
        }

      }
      if (targets.Count > 0) UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.Model, args, targets);
    }

    /// <summary>
    /// Converts a model effect into its effect-block position. Under an audio part only real
    /// effects are counted: for [A real, V virtual, B real], B gets 1. Other owners use the
    /// manager's own index.
    /// </summary>
    public ulong IndexOfAudioEffect(WIVSMAudioEffect audioEffect)
    {
      var effectManager = audioEffect?.Parent;
      if (effectManager is null) throw new ArgumentNullException("AUDIOエフェクトマネージャオブジェクトがnull");

      if (effectManager.Parent is WIVSMAudioPart) {
        ulong effectPos = 0;
        for (ulong i = 0; i < effectManager.NumAudioEffect; ++i) {
          var currEffect = effectManager.GetAudioEffect(i);
          if (audioEffect.Equals(currEffect)) return effectPos;
          if (!WEffectController.IsVirtualEffect(currEffect.Id)) ++effectPos;
        }
        // Reached when the effect's parent manager does not list it.
        throw new ApplicationException("AUDIOエフェクトマネージャーに指定AUDIOエフェクトオブジェクトが存在しない");
      }
      return effectManager.IndexOfAudioEffect(audioEffect);
    }
  }

  public class AudioEffectStackPanelBehaviorBase : System.Windows.Interactivity.Behavior<AudioEffectStackPanel>
  {
    protected enum BehaviorMode : ushort
    {
      Idle = 0,
      EffectDragWait,
      EffectMove
    }

    /// <summary>
    /// Static, so the three behaviors see one shared drag state and only the behavior matching the
    /// current mode reacts.
    /// </summary>
    protected static BehaviorMode _s_Mode = BehaviorMode.Idle;
    /// <summary>
    /// Inflating a zero-size rectangle by 2 on each side gives a 4 by 4 dead zone: a press at
    /// (10,10) keeps waiting until the pointer leaves (8,8)-(12,12).
    /// </summary>
    protected static readonly System.Windows.Size _s_SizeAsobi = new System.Windows.Size(2.0, 2.0);
    protected static System.Windows.Point _s_PtDownAudioEffectStackPanel;
    protected static System.Windows.Rect _s_RectAsobiAudioEffectStackPanel;

    protected static EffectBase _s_EffectControl = null;
    protected static DragUserControlAdorner _s_DragAdorner = null;
    protected static EffectInsertionAdorner _s_InsertionAdorner = null;

    protected AudioEffectViewModel _vm;

    protected override void OnAttached()
    {
      base.OnAttached();
      // Read once at attach time, so a later DataContext change is not picked up.
      _vm = AssociatedObject?.DataContext as AudioEffectViewModel;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      _vm = null;
    }
  }



  public class AudioEffectStackPanelEffectDragWaitBehavior : AudioEffectStackPanelBehaviorBase
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseMove += OnMouseMove;
      AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
      AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.MouseMove -= OnMouseMove;
      AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
      AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectDragWait) return;

      System.Windows.Point ptCurr = args.GetPosition(AssociatedObject);
      // Small jitter inside the dead zone keeps the mode in EffectDragWait, so a plain click never
      // starts a drag.
      if (_s_RectAsobiAudioEffectStackPanel.Contains(ptCurr)) return;

      var trackControls = new EffectBase[] { _s_EffectControl };
      System.Windows.Point ptDownScreen = AssociatedObject.PointToScreen(_s_PtDownAudioEffectStackPanel);
      // Converts the press point into the dragged control's own coordinates so the adorner keeps
      // the grab offset.
      System.Windows.Point ptDown = _s_EffectControl.PointFromScreen(ptDownScreen);
      _s_DragAdorner?.Detach();
      _s_DragAdorner = new DragUserControlAdorner(AssociatedObject, trackControls, ptDown);

      // Clears any insertion marker left from an earlier drag before entering EffectMove.
      _s_InsertionAdorner?.Detach();
      _s_InsertionAdorner = null;

      AssociatedObject.Cursor = System.Windows.Input.Cursors.Hand;
      _s_Mode = BehaviorMode.EffectMove;
    }

    private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectDragWait) return;
      // Mode is reset before releasing capture, so OnLostMouseCapture sees Idle and returns early.
      _s_Mode = BehaviorMode.Idle;
      AssociatedObject.ReleaseMouseCapture();
    }

    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectDragWait) return;
      // Capture lost before the pointer left the dead zone simply cancels the wait.
      _s_Mode = BehaviorMode.Idle;
    }
  }

  public class AudioEffectStackPanelEffectMoveBehavior : AudioEffectStackPanelBehaviorBase
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseMove += OnMouseMove;
      AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
      AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.MouseMove -= OnMouseMove;
      AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
      AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectMove) return;

      System.Windows.Point ptCurr = args.GetPosition(AssociatedObject);
      System.Windows.Point ptCurrScreen = AssociatedObject.PointToScreen(ptCurr);
      System.Windows.Point ptDownScreen = AssociatedObject.PointToScreen(_s_PtDownAudioEffectStackPanel);
      // The drag image follows the pointer horizontally only, with its Y pinned to the press
      // point.
      _s_DragAdorner.SetScreenPosition(new System.Windows.Point(ptCurrScreen.X, ptDownScreen.Y));

      // ドラッグ中のAudioEffectStackPanelを挿入表示する位置
      var args2 = AssociatedObject.FindEffectControl(ptCurr);
      // Inside the panel but not over a control means the last control, and outside the panel
      // means no target.
      EffectBase toEffectControl = args2.IsInsideStackPanel ? args2.EffectControl ?? AssociatedObject.Children.OfType<EffectBase>().Last() : null;
      if (toEffectControl is null) {
        _s_InsertionAdorner?.Detach();
        _s_InsertionAdorner = null;
      } else if (!toEffectControl.Equals(_s_InsertionAdorner?.AdornedElement)) {
        _s_InsertionAdorner?.Detach();
        int from = AssociatedObject.Children.IndexOf(_s_EffectControl);
        int to = AssociatedObject.Children.IndexOf(toEffectControl);
        // Dropping on the dragged control itself shows no marker. Otherwise the flag is false when
        // the target is before the source and true when it is after.
        _s_InsertionAdorner = to == from ? null : (to < from ? new EffectInsertionAdorner(toEffectControl, false) : new EffectInsertionAdorner(toEffectControl, true));
      }

      // ドラッグ中のAudioEffectStackPanelをドラッグ方向にスクロールする
      AssociatedObject.HorizontalDragScroll = ptCurr.X;
    }

    private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectMove) return;
      System.Windows.Point ptCurr = args.GetPosition(AssociatedObject);

      // エフェクトの移動
      var args2 = AssociatedObject.FindEffectControl(ptCurr);
      EffectBase toEffectControl = args2.IsInsideStackPanel ? args2.EffectControl ?? AssociatedObject.Children.OfType<EffectBase>().Last() : null;
      if (toEffectControl is not null && !toEffectControl.Equals(_s_EffectControl)) {
        // The target control's index among the panel's children becomes the new model position.
        ulong movedEffectPos = (ulong)AssociatedObject.Children.IndexOf(toEffectControl);
        var movedEffect = _vm.UITargetEffectManager.GetAudioEffect(_s_EffectControl.EffectGuid);
        using (var tran = new Transaction(_vm.Sequence, true)) {
          // The transaction receives MoveAudioEffect's result. The engine then follows through the
          // DidUpdatePos notification handled by the view model.
          tran.Result = _vm.UITargetEffectManager.MoveAudioEffect(movedEffectPos, movedEffect);
        }
      }

      // Cleanup runs whether or not a move happened, including drops on the same control or
      // outside the panel.
      _s_DragAdorner?.Detach();
      _s_DragAdorner = null;
      _s_InsertionAdorner?.Detach();
      _s_InsertionAdorner = null;
      AssociatedObject.Cursor = null;
      _s_Mode = BehaviorMode.Idle;
      // Capture is released after mode becomes Idle, so this behavior's OnLostMouseCapture does
      // nothing here.
      AssociatedObject.ReleaseMouseCapture();
    }

    /// <summary>
    /// Cancels the drag without moving anything, for example after Escape releases capture in the
    /// Idle behavior.
    /// </summary>
    private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (_s_Mode != BehaviorMode.EffectMove) return;
      _s_DragAdorner?.Detach();
      _s_DragAdorner = null;
      _s_InsertionAdorner?.Detach();
      _s_InsertionAdorner = null;
      AssociatedObject.Cursor = null;
      _s_Mode = BehaviorMode.Idle;
    }
  }

  public class AudioEffectStackPanelIdleBehavior : AudioEffectStackPanelBehaviorBase
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
      AssociatedObject.KeyDown += OnKeyDown;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
      AssociatedObject.KeyDown -= OnKeyDown;
    }

    private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
    {
      if (_s_Mode != BehaviorMode.Idle) return;

      // If capture fails, nothing changes and the mode stays Idle.
      if (AssociatedObject.CaptureMouse()) {
        _s_PtDownAudioEffectStackPanel = args.GetPosition(AssociatedObject);
        _s_RectAsobiAudioEffectStackPanel = new System.Windows.Rect(_s_PtDownAudioEffectStackPanel.X, _s_PtDownAudioEffectStackPanel.Y, 0.0, 0.0);
        _s_RectAsobiAudioEffectStackPanel.Inflate(_s_SizeAsobi);

        var args2 = AssociatedObject.FindEffectControl(_s_PtDownAudioEffectStackPanel);
        if (args2.EffectControl is EffectBase effectControl) {
          _s_EffectControl = effectControl;
          _s_Mode = BehaviorMode.EffectDragWait;
          return;
        }

        // A press that is not on an effect control gives up capture at once and leaves no dragged
        // control.
        _s_EffectControl = null;
        AssociatedObject.ReleaseMouseCapture();
      }
    }

    /// <summary>
    /// While the panel holds capture, every key is marked handled. Escape also releases capture,
    /// which raises LostMouseCapture and cancels a waiting or moving drag.
    /// </summary>
    private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
    {
      if (AssociatedObject.IsMouseCaptured) {
        if (args.Key == System.Windows.Input.Key.Escape) {
          AssociatedObject.ReleaseMouseCapture();
        }
        args.Handled = true;
      }
    }
  }
}
