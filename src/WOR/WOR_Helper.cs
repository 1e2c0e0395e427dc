/*
 * Provides three file-to-file audio renderers from the WaveOfflineRenderer library, for
 * resampling, reversing and time-stretching. Each class owns one native renderer. The constructor
 * creates it or throws ApplicationException, RenderAudioFile passes the instance pointer, both
 * paths and an observer pointer to a Cdecl export and returns its WORError, and Dispose or the
 * finalizer destroys it once. Calls go in the order construct, render, then Dispose. The
 * time-stretch renderer adds bpm and pitch arguments, plus range queries that need no instance
 * pointer.
 */
using System;
using System.Runtime.InteropServices;


namespace Ralleria.VOCALOID.WOR
{
    /// <summary>
    ///	Resampleレンダラーを表現するクラス
    /// </summary>
    public class ResampleRenderer : IDisposable
    {
        #region アンマネージ呼び出し

        /// <summary>
        /// Resampleレンダラーオブジェクトを作成します。
        /// </summary>
        /// <returns>作成したオブジェクトのポインタ。成功しなかった場合は[nullptr]が返ります。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Resample_create();

        /// <summary>
        /// Resampleレンダラーオブジェクトを破棄します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_Resample_createで作成したオブジェクトの[ResampleRenderer]型ポインタ</param>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Resample_destroy(IntPtr cppobjptr);

        /// <summary>
        /// リサンプルレンダリングを実行します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_Resample_createで作成したオブジェクトの[ResampleRenderer]型ポインタ</param>
        /// <param name="inFilePath">入力ファイルパス（null終端ワイド文字列型）</param>
        /// <param name="outFilePath">出力ファイルパス (null終端ワイド文字列型) </param>
        /// <param name="observer">リサンプルレンダリング処理にオブザーバーとして参加するオブジェクトです (VIS_WOR_Observer_FromLambda関数などで作成されたオブジェクト)。</param>
        /// <returns>リサンプルレンダリング実行の正否を表す[WORError]型の列挙子。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Resample_renderAudioFile(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
                                                        [In, MarshalAs(UnmanagedType.LPWStr)] string outFilePath, IntPtr observer);

        #endregion


        #region 明示的変換
        /// <summary>
        /// [ResampleRenderer] -> [IntPtr]への明示的変換
        /// </summary>
        public static explicit operator IntPtr(ResampleRenderer obj)
        {
            // Exposes the owned pointer without transferring ownership. After Dispose it returns
            // IntPtr.Zero, and a null obj throws NullReferenceException.
            return obj._cppObjPtr;
        }
        #endregion

        #region フィールド

        /// <summary>
        /// The owned native renderer. It is nonzero from a successful constructor until
        /// Dispose(bool) destroys it and resets it to zero.
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;

        #endregion


        #region コンストラクタ & デストラクタ

        /// <summary>
        /// インスタンスを作成します。
        /// </summary>
        public ResampleRenderer()
        {
            // A zero result becomes ApplicationException. If the finalizer still runs on that
            // half-built object, the field is still zero, so Dispose(false) skips destroy.
            var tmpPtr = VIS_WOR_Resample_create();

            if (tmpPtr == IntPtr.Zero)
            {
                throw new ApplicationException("ResampleRendererアンマネージオブジェクトの生成に失敗した");
            }

            _cppObjPtr = tmpPtr;
        }


        /// <summary>
        /// リソースを開放します。
        /// 継承確認の為だけの処理であり、オーバーライドされることはありません。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once Dispose(true) has freed the renderer the finalizer has nothing left to do, so
            // SuppressFinalize takes the object off the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを開放します。
        /// デストラクタ呼び出しと[Dispose()]から実行され、
        /// 継承先のクラスでのリソースを開放するメソッドはこのメソッドを継承せずに使います。
        /// </summary>
        /// <param name="disposing"><para>Dispose()経由の呼び出しの場合はtrue</para><para>デストラクタ経由の呼び出しの場合はfalse</para></param>
        protected virtual void Dispose(bool disposing)
        {
            // The zero test and the reset mean a second Dispose, or the finalizer after Dispose,
            // sees zero and skips destroy, so the native object is destroyed only once. The
            // renderer is freed whether disposing is true or false, because it is native memory
            // rather than a managed object.
            if (this._cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Resample_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ResampleRenderer()
        {
            // Runs on the finalizer thread when Dispose was never called, and passes false.
            Dispose(false);
        }
        #endregion

        #region メソッド

        /// <summary>
        /// ファイル書き出し
        /// </summary>
        public WORError RenderAudioFile(string inFilePath, string outFilePath, RendererObserver observer)
        {
            // Paths are marshalled as null-terminated UTF-16 and the observer is converted to its
            // native pointer. The WORError from the native call is returned unchanged, so failure
            // raises no exception. After Dispose the zero pointer is passed through as it is.
            return VIS_WOR_Resample_renderAudioFile(_cppObjPtr, inFilePath, outFilePath, (IntPtr)observer);
        }
        #endregion
    }



    /// <summary>
    ///	Reverseレンダラーを表現するクラス
    /// </summary>
    public class ReverseRenderer : IDisposable
    {
        #region アンマネージ呼び出し

        /// <summary>
        /// Reverseレンダラーオブジェクトを作成します。
        /// </summary>
        /// <returns>作成したオブジェクトのポインタ。成功しなかった場合は[nullptr]が返ります。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_Reverse_create();

        /// <summary>
        /// Reverseレンダラーオブジェクトを破棄します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_Reverse_createで作成したオブジェクトの[ReverseRenderer]型ポインタ</param>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_Reverse_destroy(IntPtr cppobjptr);

        /// <summary>
        /// Reverseレンダリングを実行します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_Reverse_createで作成したオブジェクトの[ReverseRenderer]型ポインタ</param>
        /// <param name="inFilePath">入力ファイルパス（null終端ワイド文字列型）</param>
        /// <param name="outFilePath">出力ファイルパス (null終端ワイド文字列型) </param>
        /// <param name="observer">Reverseレンダリング処理にオブザーバーとして参加するオブジェクトです (VIS_WOR_Observer_FromLambda関数などで作成されたオブジェクト)。</param>
        /// <returns>Reverseレンダリング実行の正否を表す[WORError]型の列挙子。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_Reverse_renderAudioFile(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
                                                                       [In, MarshalAs(UnmanagedType.LPWStr)] string outFilePath, IntPtr observer);

        #endregion

        #region 明示的変換

        /// <summary>
        /// [ReverseRenderer] -> [IntPtr]への明示的変換
        /// </summary>
        public static explicit operator IntPtr(ReverseRenderer obj)
        {
            // Same contract as ResampleRenderer's conversion: the pointer stays owned by this
            // instance and reads zero after Dispose.
            return obj._cppObjPtr;
        }

        #endregion



        #region フィールド

        /// <summary>
        /// The owned pointer, set once in the constructor and cleared by Dispose(bool).
        /// </summary>
        private IntPtr _cppObjPtr = IntPtr.Zero;
        #endregion


        #region コンストラクタ & デストラクタ

        /// <summary>
        /// インスタンスを作成します。
        /// </summary>
        public ReverseRenderer()
        {
            var tmpPtr = VIS_WOR_Reverse_create();

            // A failed VIS_WOR_Reverse_create becomes ApplicationException. If the finalizer still
            // runs on that object, the field is still zero and nothing is destroyed.
            if (tmpPtr == IntPtr.Zero)
            {
                throw new ApplicationException("ReverseRendererアンマネージオブジェクトの生成に失敗した");
            }

            _cppObjPtr = tmpPtr;
        }

        /// <summary>
        /// リソースを開放します。
        /// 継承確認の為だけの処理であり、オーバーライドされることはありません。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを開放します。
        /// デストラクタ呼び出しと[Dispose()]から実行され、
        /// 継承先のクラスでのリソースを開放するメソッドはこのメソッドを継承せずに使います。
        /// </summary>
        /// <param name="disposing"><para>Dispose()経由の呼び出しの場合はtrue</para><para>デストラクタ経由の呼び出しの場合はfalse</para></param>
        protected virtual void Dispose(bool disposing)
        {
            // Destroy is called only while the pointer is nonzero, and the field is cleared right
            // after. Repeated Dispose calls and a later finalizer therefore do not free the
            // renderer a second time.
            if (this._cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_Reverse_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~ReverseRenderer()
        {
            Dispose(false);
        }
        #endregion

        #region メソッド

        /// <summary>
        /// ファイル書き出し
        /// </summary>
        public WORError RenderAudioFile(string inFilePath, string outFilePath, RendererObserver observer)
        {
            // Returns the native WORError as it is. The paths go out as null-terminated UTF-16 and
            // the observer as its native pointer.
            return VIS_WOR_Reverse_renderAudioFile(_cppObjPtr, inFilePath, outFilePath, (IntPtr)observer);
        }
        #endregion

    }


    /// <summary>
    ///	TimeStretchレンダラーを表現するクラス
    /// </summary>
    public class TimeStretchRenderer : IDisposable
    {

        #region アンマネージ呼び出し

        /// <summary>
        /// TimeStretchレンダラーオブジェクトを作成します。
        /// </summary>
        /// <returns>作成したオブジェクトのポインタ。成功しなかった場合は[nullptr]が返ります。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_WOR_TimeStretch_create();

        /// <summary>
        /// TimeStretchレンダラーオブジェクトを破棄します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_TimeStretch_createで作成したオブジェクトの[TimeStretchRenderer]型ポインタ</param>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_WOR_TimeStretch_destroy(IntPtr cppobjptr);

        /// <summary>
        /// 設定可能なBPM倍率の最小値を返します。
        /// </summary>
        /// <returns>設定可能なBPM倍率の最小値。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_minBpmMag();

        /// <summary>
        /// 設定可能なBPM倍率の最大値を返します。
        /// </summary>
        /// <returns>設定可能なBPM倍率の最大値。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_maxBpmMag();

        /// <summary>
        /// 設定可能なpitchShiftの最小値を返します。
        /// </summary>
        /// <returns>設定可能なpitchShiftの最小値。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_minPitchShift();

        /// <summary>
        /// 設定可能なpitchShiftの最大値を返します。
        /// </summary>
        /// <returns>設定可能なpitchShiftの最大値。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_WOR_TimeStretch_maxPitchShift();

        /// <summary>
        /// TimeStretchレンダリングを実行します。
        /// </summary>
        /// <param name="cppobjptr">VIS_WOR_TimeStretch_createで作成したオブジェクトの[TimeStretchRenderer]型ポインタ</param>
        /// <param name="inFilePath">入力ファイルパス（null終端ワイド文字列型）</param>
        /// <param name="outFilePath">出力ファイルパス (null終端ワイド文字列型) </param>
        /// <param name="bpmMag">変更後のBPM倍率 ( = 変更後BPM / 変更前BPM ) </param>
        /// <param name="pitchShift">変更後のピッチシフト量 </param>
        /// <param name="observer">TimeStretchレンダリング処理にオブザーバーとして参加するオブジェクトです (VIS_WOR_Observer_FromLambda関数などで作成されたオブジェクト)。</param>
        /// <returns>TimeStretchレンダリング実行の正否を表す[WORError]型の列挙子。</returns>
        [DllImport("WaveOfflineRenderer", CallingConvention = CallingConvention.Cdecl)]
        private static extern WORError VIS_WOR_TimeStretch_renderAudioFile(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string inFilePath,
                                                                           [In, MarshalAs(UnmanagedType.LPWStr)] string outFilePath, float bpmMag, float pitchShift, IntPtr observer);
        #endregion

        #region 明示的変換
        /// <summary>
        /// [TimeStretchRenderer] -> [IntPtr]への明示的変換
        /// </summary>
        public static explicit operator IntPtr(TimeStretchRenderer obj)
        {
            // Returns the owned pointer, which is zero after Dispose.
            return obj._cppObjPtr;
        }

        #endregion


        #region フィールド
        /// <summary>
        /// The owned native renderer, private by default access, created in the constructor and
        /// destroyed once by Dispose(bool).
        /// </summary>
        IntPtr _cppObjPtr = IntPtr.Zero;

        #endregion


        #region コンストラクタ & デストラクタ

        /// <summary>
        /// インスタンスを作成します。
        /// </summary>
        public TimeStretchRenderer()
        {
            // Zero from VIS_WOR_TimeStretch_create means creation failed and becomes
            // ApplicationException. The field stays zero for a finalizer that may still run.
            var tmpPtr = VIS_WOR_TimeStretch_create();

            if (tmpPtr == IntPtr.Zero)
            {
                throw new ApplicationException("TimeStretchRendererアンマネージオブジェクトの生成に失敗した");
            }

            _cppObjPtr = tmpPtr;
        }


        /// <summary>
        /// リソースを開放します。
        /// 継承確認の為だけの処理であり、オーバーライドされることはありません。
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer only after the native renderer has been destroyed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// リソースを開放します。
        /// デストラクタ呼び出しと[Dispose()]から実行され、
        /// 継承先のクラスでのリソースを開放するメソッドはこのメソッドを継承せずに使います。
        /// </summary>
        /// <param name="disposing"><para>Dispose()経由の呼び出しの場合はtrue</para><para>デストラクタ経由の呼び出しの場合はfalse</para></param>
        protected virtual void Dispose(bool disposing)
        {
            // The zero test plus the reset let Dispose run more than once without a second
            // destroy. The disposing flag does not change what is freed.
            if (this._cppObjPtr != IntPtr.Zero)
            {
                VIS_WOR_TimeStretch_destroy(_cppObjPtr);
                _cppObjPtr = IntPtr.Zero;
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~TimeStretchRenderer()
        {
            Dispose(false);
        }
        #endregion

        #region メソッド

        /// <summary>
        /// ファイル書き出し
        /// </summary>
        public WORError RenderAudioFile(string inFilePath, string outFilePath, float bpmMag, float pitchShift, RendererObserver callback)
        {
            // bpmMag and pitchShift reach the native renderer unchanged, with no check here
            // against MinBpmMag to MaxBpmMag or MinPitchShift to MaxPitchShift. For a 120 BPM
            // source rendered at 90 BPM, bpmMag is 90 / 120 = 0.75. The WORError is returned as it
            // is, and the callback is converted to its native pointer.
            return VIS_WOR_TimeStretch_renderAudioFile(_cppObjPtr, inFilePath, outFilePath, bpmMag, pitchShift, (IntPtr)callback);
        }
        #endregion
        #region プロパティ


        /// <summary>
        /// 設定可能なBPM倍率の最小値を取得します。
        /// </summary>
        public float MinBpmMag
        {
            get
            {
                // The limit queries take no renderer pointer, so the result does not depend on
                // this instance and is still available after Dispose.
                return VIS_WOR_TimeStretch_minBpmMag();
            }
        }

        /// <summary>
        /// 設定可能なBPM倍率の最大値を取得します。
        /// </summary>
        public float MaxBpmMag
        {
            get
            {
                // Read from the library on every access, not cached.
                return VIS_WOR_TimeStretch_maxBpmMag();
            }
        }

        /// <summary>
        /// 設定可能なpitchShiftの最小値を取得します。
        /// </summary>
        public float MinPitchShift
        {
            get
            {
                // Like the BPM limits, this is fetched on each access without using the instance
                // pointer.
                return VIS_WOR_TimeStretch_minPitchShift();
            }
        }

        /// <summary>
        /// 設定可能なpitchShiftの最大値を取得します。
        /// </summary>
        public float MaxPitchShift
        {
            get
            {
                // RenderAudioFile does no range check of its own, so callers can compare a
                // pitchShift against this maximum and MinPitchShift before rendering.
                return VIS_WOR_TimeStretch_maxPitchShift();
            }
        }
        #endregion
    }

}
