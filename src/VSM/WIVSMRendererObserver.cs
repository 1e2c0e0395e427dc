/*
 * Bridges render notifications from the native vsm library to .NET events. The observer creates a
 * native object and hands it three delegates as function pointers; each native callback wraps the
 * raw part and data pointers in managed objects and raises Progressed, Completed or Canceled. The
 * delegates are held in fields for the observer's lifetime, and Dispose or the finalizer destroys
 * the native object at most once, while the event argument classes only carry the values passed to
 * the handlers.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.VSM
{
  /// <summary>進捗イベントの引数</summary>
  public class RendererObserverProgressEventArgs : EventArgs
  {
    /// <summary>パート</summary>
    public WIVSMMidiPart MidiPart
    {
      get;
      set;
    }

    /// <summary>進捗（単位：％）</summary>
    public int Progress
    {
      get;
      set;
    }

    /// <summary>レンダリングデータ（ＨＲＰ＋波形）</summary>
    public VSMRenderedData RenderedData
    {
      get;
      set;
    }

    /// <summary>コンストラクタ</summary>
    public RendererObserverProgressEventArgs(WIVSMMidiPart midiPart, int progress, VSMRenderedData renderedData)
    {
      MidiPart = midiPart;
      Progress = progress;
      RenderedData = renderedData;
    }
  }

  /// <summary>完了イベントの引数</summary>
  public class RendererObserverCompleteEventArgs : EventArgs
  {
    /// <summary>パート</summary>
    public WIVSMMidiPart MidiPart
    {
      get;
      set;
    }

    /// <summary>コンストラクタ</summary>
    public RendererObserverCompleteEventArgs(WIVSMMidiPart midiPart)
    {
      MidiPart = midiPart;
    }
  }

  /// <summary>キャンセルイベントの引数</summary>
  public class RendererObserverCancelEventArgs : EventArgs
  {
    /// <summary>パート</summary>
    public WIVSMMidiPart MidiPart
    {
      get;
      set;
    }

    /// <summary>キャンセルされた原因</summary>
    public VSMRenderCancelReason CancelReason
    {
      get;
      set;
    }

    /// <summary>コンストラクタ</summary>
    public RendererObserverCancelEventArgs(WIVSMMidiPart midiPart,VSMRenderCancelReason reason)
    {
      MidiPart = midiPart;
      CancelReason = reason;
    }
  }

  /// <summary>レンダラーオブザーバークラス</summary>
  public class WIVSMRendererObserver : IDisposable
  {
    //--------------------------------------
    // Unmanaged

    /// <summary>アンマネージオブジェクトの生成</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr VIS_VSM_ConcreteRendererObserver_create();

    /// <summary>アンマネージオブジェクトの解放</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_ConcreteRendererObserver_destroy(IntPtr cppobjptr);

    /// <summary>アンマネージ 進捗コールバック</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void ProgressedUnmanageCallback(IntPtr pMidiPart, int progress, IntPtr pRenderedData);

    /// <summary>アンマネージ 完了コールバック</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CompletedUnmanageCallback(IntPtr pMidiPart);

    /// <summary>アンマネージ キャンセルコールバック</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void CanceledUnmanageCallback(IntPtr pMidiPart, VSMRenderCancelReason reason);

    /// <summary>進捗イベント呼び出し</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_ConcreteRendererObserver_progressed(IntPtr cppobjptr, IntPtr part, int progress, IntPtr renderedData);

    /// <summary>完了イベント呼び出し</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_ConcreteRendererObserver_completed(IntPtr cppobjptr, IntPtr part);

    /// <summary>キャンセルイベント呼び出し</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_ConcreteRendererObserver_canceled(IntPtr cppobjptr, IntPtr part, VSMRenderCancelReason reason);

    /// <summary>アンマネージ コールバック 設定</summary>
    [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
    private static extern void VIS_VSM_ConcreteRendererObserver_setCallbackFuncAll(IntPtr cppobjptr,
      [MarshalAs(UnmanagedType.FunctionPtr)] ProgressedUnmanageCallback callbackProgressed,
      [MarshalAs(UnmanagedType.FunctionPtr)] CompletedUnmanageCallback callbackCompleted,
      [MarshalAs(UnmanagedType.FunctionPtr)] CanceledUnmanageCallback callbackCanceled);

    //--------------------------------------
    // public members

    /// <summary>IntPtrにキャストするとアンマネージオブジェクトのポインタを返します</summary>
    public static explicit operator IntPtr(WIVSMRendererObserver obj) { return obj._cppObjPtr; }

    //--------------------------------------
    // event

    /// <summary>進捗</summary>
    public event RendererObserverProgressEventHandler Progressed;

    /// <summary>完了</summary>
    public event RendererObserverCompleteEventHandler Completed;

    /// <summary>キャンセル</summary>
    public event RendererObserverCancelEventHandler Canceled;

    //--------------------------------------
    // private members

    private IntPtr _cppObjPtr = IntPtr.Zero;

    //--------------------------------------
    // Construct/Destruct

    /// <summary>コンストラクタ</summary>
    public WIVSMRendererObserver()
    {
      // The delegates are stored in fields before being passed to native code; without that
      // reference the garbage collector could collect a delegate while the native object still
      // holds its function pointer.
      _callbackProgressed = new ProgressedUnmanageCallback(InvokeProgressEvent);
      _callbackCompleted = new CompletedUnmanageCallback(InvokeCompleteEvent);
      _callbackCanceled = new CanceledUnmanageCallback(InvokeCancelEvent);

      if (_callbackProgressed == null || _callbackCompleted == null || _callbackCanceled == null)
      {
        throw new System.ApplicationException("アンマネージコールバックデリゲートの生成に失敗した");
      }

      // Created only after the delegates exist, so a failure above leaves no native object behind.
      IntPtr unmanagedRendererObserver = VIS_VSM_ConcreteRendererObserver_create();

      // If creation fails, the constructor throws with _cppObjPtr still zero, so the finalizer
      // that later runs on the abandoned object skips the native destroy call.
      if (unmanagedRendererObserver == IntPtr.Zero)
      {
        throw new System.ApplicationException("レンダラーオブザーバーアンマネージオブジェクトの生成に失敗した");
      }

      // Callbacks are registered before the pointer is stored in _cppObjPtr, so the explicit
      // IntPtr conversion only hands out a native observer that already has them.
      VIS_VSM_ConcreteRendererObserver_setCallbackFuncAll(unmanagedRendererObserver, _callbackProgressed, _callbackCompleted, _callbackCanceled);

      _cppObjPtr = unmanagedRendererObserver;
    }

    /// <summary>破棄</summary>
    public void Dispose()
    {
      // GC.SuppressFinalize follows the release so the finalizer does not run again for an object
      // already cleaned up.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>破棄</summary>
    protected virtual void Dispose(bool disposing)
    {
      // Managed references are dropped only on an explicit Dispose; the finalizer path skips them
      // because those objects may already have been finalized.
      if (disposing)
      {
        // Free any managed objects
        _callbackProgressed = null;
        _callbackCompleted = null;
        _callbackCanceled = null;
        Progressed = null;
        Completed = null;
        Canceled = null;
      }

      // Zeroing the pointer after destroy means repeated Dispose calls, or the finalizer after a
      // missed Dispose, release the native object at most once; after that the IntPtr conversion
      // returns IntPtr.Zero.
      if (_cppObjPtr != IntPtr.Zero)
      {
        VIS_VSM_ConcreteRendererObserver_destroy(_cppObjPtr);
        _cppObjPtr = IntPtr.Zero;
      }
    }

    /// <summary>デストラクタ</summary>
    ~WIVSMRendererObserver()
    {
      Dispose(false);
    }

    //--------------------------------------

    private ProgressedUnmanageCallback _callbackProgressed;
    private CompletedUnmanageCallback _callbackCompleted;
    private CanceledUnmanageCallback _callbackCanceled;

    /// <summary>
    /// Called by native code through the registered pointer. The handler is copied to a local
    /// first, so an unsubscribe between the null check and the call cannot turn it null; with no
    /// subscriber the notification is dropped without wrapping the pointers.
    /// </summary>
    private void InvokeProgressEvent(IntPtr pMidiPart, int progress, IntPtr pRenderedData)
    {
      var invoker = Progressed;
      if (null != invoker)
      {
        // New WIVSMMidiPart and VSMRenderedData wrappers are built for each notification from the
        // raw pointers as received.
        invoker(new RendererObserverProgressEventArgs(new WIVSMMidiPart(pMidiPart), progress, new VSMRenderedData(pRenderedData)));
      }
    }

    private void InvokeCompleteEvent(IntPtr pMidiPart)
    {
      var invoker = Completed;
      if (null != invoker)
      {
        invoker(new RendererObserverCompleteEventArgs(new WIVSMMidiPart(pMidiPart)));
      }
    }

    private void InvokeCancelEvent(IntPtr pMidiPart, VSMRenderCancelReason reason)
    {
      var invoker = Canceled;
      if (null != invoker)
      {
        // The cancel reason is passed through from the native call into the event arguments
        // unchanged.
        invoker(new RendererObserverCancelEventArgs(new WIVSMMidiPart(pMidiPart), reason));
      }
    }
  }

} // namespace Ralleria.VOCALOID.VSM
