using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
	/// <summary>
	/// オフラインレンダラー進捗イベントのハンドラデリゲート
	/// </summary>
	/// <param name="e"> イベント引数 </param>
	public delegate void RendererObserverProgressEventHandler(RendererObserverProgressEventArgs e);

	/// <summary>
	/// オフラインレンダラー完了イベントのハンドラデリゲート
	/// </summary>
	/// <param name="e"> イベント引数 </param>
	public delegate void RendererObserverCompleteEventHandler(RendererObserverCompleteEventArgs e);

	/// <summary>
	/// 進捗イベントの引数
	/// </summary>
	public class RendererObserverProgressEventArgs : EventArgs
	{
		/// <summary>
		/// 1.0 means 100%, so 0.25 means a quarter done.
		/// </summary>
		public float Progress { get; set; }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="progress"> 進捗率 1.0が100％ </param>
		public RendererObserverProgressEventArgs(float progress)
		{
			Progress = progress;
		}
	}

	/// <summary>
	/// 完了イベントの引数
	/// </summary>
	public class RendererObserverCompleteEventArgs : EventArgs
	{
		public WORError Status { get; set; }
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="status"> 終了ステータス </param>
		public RendererObserverCompleteEventArgs(WORError status)
		{
			Status = status;
		}
	}
	/// <summary>
	/// オフラインレンダラーオブザーバクラス
	/// </summary>
	public class RendererObserver : IDisposable
	{
		/// <summary>
		/// 進捗イベント
		/// </summary>
		public event RendererObserverProgressEventHandler Progressed;

		/// <summary>
		/// 完了イベント
		/// </summary>
		public event RendererObserverCompleteEventHandler Completed;

		/// <summary>
		/// C++でアンマネージされたインスタンスのポインタ取得用の型キャストオペレータ
		/// </summary>
		/// <param name="obj"></param>
		public static explicit operator System.IntPtr(RendererObserver obj)
		{
			// RenderAudioFile passes this pointer to the native renderer. A null observer, as every
			// caller passes, and a disposed one give IntPtr.Zero.
			return obj == null ? IntPtr.Zero : obj._cppObjPtr;
		}

		/// <summary>
		/// C++でアンマネージされたインスタンスのポインタ
		/// </summary>
		private IntPtr _cppObjPtr = System.IntPtr.Zero;

		/// <summary>
		/// 進捗イベントアンマネージコールバック型
		/// </summary>
		/// <param name="progress"></param>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void ProgressedUnmanageCallback(float progress);
		/// <summary>
		/// The delegate is kept in a field so that its function pointer stays valid while native
		/// code may call it. A delegate that has been collected leaves a dangling pointer.
		/// </summary>
		private ProgressedUnmanageCallback _callbackProgressed = null;

		/// <summary>
		/// 完了イベントアンマネージコールバック型
		/// </summary>
		/// <param name="status"></param>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void CompletedUnmanageCallback(WORError status);
		private CompletedUnmanageCallback _callbackCompleted = null;

		/// <summary>
		/// オフラインレンダラーオブザーバ コンストラクタ
		/// </summary>
		public RendererObserver()
		{
			// The callbacks are built before the native object, so they exist by the time they are
			// registered.
			_callbackProgressed = new ProgressedUnmanageCallback(InvokeProgressEvent);
			_callbackCompleted = new CompletedUnmanageCallback(InvokeCompleteEvent);

			if (_callbackProgressed == null || _callbackCompleted == null)
			{
				throw new System.ApplicationException("アンマネージコールバックデリゲートの生成に失敗した");
			}

			IntPtr pUnmanaged = VIS_WOR_Observer_create();

			// On failure nothing native exists yet, so throwing here leaves nothing to release.
			if (pUnmanaged == IntPtr.Zero)
			{
				throw new System.ApplicationException("レンダラーオブザーバーアンマネージオブジェクトの生成に失敗した");
			}

			// Callbacks are registered before the pointer is stored, so the object is never
			// exposed without them.
			VIS_WOR_Observer_setCallbackFuncAll(pUnmanaged, _callbackProgressed, _callbackCompleted);

			_cppObjPtr = pUnmanaged;
		}

		/// <summary>
		/// IDisposable
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// IDisposable
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Managed references are only touched when called from Dispose. The finalizer path
			// skips them because those objects may already be finalized.
			if (disposing == true)
			{
				_callbackProgressed = null;
				_callbackCompleted = null;
				this.Progressed = null;
				this.Completed = null;
			}

			// The guard makes repeated Dispose calls and the later finalizer harmless.
			if (_cppObjPtr != System.IntPtr.Zero)
			{
				VIS_WOR_Observer_destroy(_cppObjPtr);
				_cppObjPtr = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// デストラクタ
		/// 破棄されずにガベージコレクトを起こした場合呼ばれる
		/// </summary>
		~RendererObserver()
		{
			Dispose(false);
		}

		/// <summary>
		/// 進捗イベント内部呼び出し
		/// </summary>
		/// <param name="progress"> 進捗率 </param>
		private void InvokeProgressEvent(float progress)
		{
			// With no subscribers the notification is dropped.
			Progressed?.Invoke(new RendererObserverProgressEventArgs(progress));
		}

		/// <summary>
		/// 完了イベント内部呼び出し
		/// </summary>
		/// <param name="status"> 終了ステータス </param>
		private void InvokeCompleteEvent(WORError status)
		{
			// With no subscribers the completion status is dropped.
			Completed?.Invoke(new RendererObserverCompleteEventArgs(status));
		}
		/// <summary>
		/// レンダリング進捗イベント呼び出し間隔取得
		/// </summary>
		/// <return> 呼び出し間隔(単位は小節) </return>
		public float ProgressInterval()
		{
			// After Dispose this passes IntPtr.Zero to native code.
			return VIS_WOR_Observer_progressInterval(this._cppObjPtr);
		}

		/// <summary>
		/// レンダリング進捗イベント呼び出し間隔設定
		/// </summary>
		/// <param name="interval"> 呼び出し間隔(単位は小節) </param>
		public void SetProgressInterval(float interval)
		{
			VIS_WOR_Observer_setProgressInterval(this._cppObjPtr, interval);
		}

		/// <summary>
		/// オフラインレンダラーオブザーバの情報リセット
		/// </summary>
		public void Reset()
		{
			VIS_WOR_Observer_reset(this._cppObjPtr);
		}

		// 注意：マーシャリングが指定されていないのは、MarshalAsAttributeが使用されなかったことを意味しています
		// 注意：アュメントが".dll"とは異なる場合は、DllImportAttribute.ExactSpellingに"false"を指定します
		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_create", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_WOR_Observer_create();

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_destroy", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_WOR_Observer_destroy(IntPtr cppobjptr);

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_progressInterval", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern float VIS_WOR_Observer_progressInterval(IntPtr cppobjptr);

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_setProgressInterval", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_WOR_Observer_setProgressInterval(IntPtr cppobjptr, float interval);

		/// <summary>
		/// Each delegate is marshaled as a native function pointer, and native code keeps it beyond
		/// this call.
		/// </summary>
		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_setCallbackFuncAll", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_WOR_Observer_setCallbackFuncAll(IntPtr cppobjptr, [MarshalAs(UnmanagedType.FunctionPtr)] ProgressedUnmanageCallback callbackProgressed, [MarshalAs(UnmanagedType.FunctionPtr)] CompletedUnmanageCallback callbackCompleted);

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Observer_reset", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_WOR_Observer_reset(IntPtr cppobjptr);
	}
}
