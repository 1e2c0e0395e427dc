/*
 * Wraps one native normalizing renderer object. The constructor creates it, RenderAudioFile runs a
 * render on it with an optional observer, and Dispose or the finalizer destroys it. The instance
 * alone owns the native pointer and sets it to zero after destruction, so repeated disposal does
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralleria.VOCALOID.WOR
{
	/// <summary>
	/// オフラインレンダリング(正規化)オブジェクトクラス
	/// </summary>
	public class NormalizeRenderer : IDisposable
	{
		/// <summary>
		/// C++でアンマネージされたインスタンスのポインタ取得用の型キャストオペレータ
		/// </summary>
		/// <param name="obj"></param>
		public static explicit operator System.IntPtr(NormalizeRenderer obj)
		{
			// Yields IntPtr.Zero once the instance has been disposed.
			return obj._cppObjPtr;
		}

		/// <summary>
		/// C++でアンマネージされたインスタンスのポインタ
		/// </summary>
		private IntPtr _cppObjPtr = System.IntPtr.Zero;

		/// <summary>
		/// オフラインレンダリングオブジェクト コンストラクタ
		/// </summary>
		public NormalizeRenderer()
		{
			IntPtr pUnmanaged = VIS_WOR_Normalize_create();
			// A zero handle from the native side means creation failed, so construction throws and
			// no instance holds a zero pointer before disposal.
			if (pUnmanaged == IntPtr.Zero)
			{
				throw new System.ApplicationException("NormalizeRendererアンマネージオブジェクトの生成に失敗した");
			}
			else
			{
				_cppObjPtr = pUnmanaged;
			}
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
			if (_cppObjPtr != IntPtr.Zero)
			{
				// Runs on both the Dispose and finalizer paths, since the native object is
				// unmanaged and has to be freed either way.
				VIS_WOR_Normalize_destroy(_cppObjPtr);
				_cppObjPtr = IntPtr.Zero;
			}
		}

		/// <summary>
		/// デストラクタ
		/// 破棄されずにガベージコレクトを起こした場合呼ばれる
		/// </summary>
		~NormalizeRenderer()
		{
			Dispose(false);
		}
		/// <summary>
		/// ファイル書き出し（正規化）
		/// caution .vspファイルからのレンダリングはサポートしていない
		/// </summary>
		/// <param name="inFilePath"> 入力ファイルパス </param>
		/// <param name="outFilePath"> 出力ファイルパス </param>
		/// <param name="observer"> オフラインレンダリングオブザーバを登録 </param>
		/// except ApplicationException オブジェクトアンマネージコール失敗
		public WORError RenderAudioFile(string inFilePath, string outFilePath, RendererObserver observer)
		{
			// A null observer converts to IntPtr.Zero, and both paths are passed as UTF-16 strings
			// through LPWStr.
			WORError sts = VIS_WOR_Normalize_renderAudioFile(_cppObjPtr, inFilePath, outFilePath, (System.IntPtr)observer);

			// Only ResampleUnknown becomes an exception; every other status, success or error, is
			// returned to the caller.
			if (sts == WORError.ResampleUnknown) { throw new ApplicationException("オフラインレンダリングオブジェクトのアンマネージコール失敗"); }

			return sts;
		}

		// 注意：マーシャリングが指定されていないのは、MarshalAsAttributeが使用されなかったことを意味しています
		// 注意：アュメントが".dll"とは異なる場合は、DllImportAttribute.ExactSpellingに"false"を指定します
		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Normalize_create", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr VIS_WOR_Normalize_create();

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Normalize_destroy", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern void VIS_WOR_Normalize_destroy(IntPtr cppobjptr);

		[DllImport("WaveOfflineRenderer", EntryPoint = "VIS_WOR_Normalize_renderAudioFile", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern WORError VIS_WOR_Normalize_renderAudioFile(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string inFilePath, [In][MarshalAs(UnmanagedType.LPWStr)] string outFilePath, IntPtr observer);
	}
}
