/*
 * Wraps a native audio-effect controller object, reached through a raw pointer, and forwards each
 * instance call to a matching Cdecl export of the EffectsManager library. At that boundary it
 * converts pointer-sized counts, one-byte booleans and UTF-16 strings. Parameter calls are
 * index-based and mostly work in normalized floats, with conversions to and from plain integer
 * values and display text. Static members keep an ordered GUID table whose positions match the
 * Type enum, and a table of editable parameter indexes per GUID that is built from it at type
 * initialization. IsEditableParameter joins both halves: it reads the instance's GUID from native
 * code, looks up the editable indexes, and resolves a parameter name to an index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Ralleria.VOCALOID.VOCALOID5;
using AudioEffect = Ralleria.VOCALOID.VOCALOID5.AudioEffect;

namespace Ralleria.VOCALOID.VEM
{
    /// <summary>
    /// Holds no state besides the native pointer, so wrappers made by the protected constructor all
    /// drive the same native controller and compare equal.
    /// </summary>
    public class WEffectController
    {
        /// <summary>
        /// Address of the native controller, passed as the first argument to every native call;
        /// nothing in this class releases it, so the native object must outlive every wrapper built
        /// on it.
        /// </summary>
        protected IntPtr _cppObjPtr = IntPtr.Zero;

        /// <summary>
        /// Only code in this assembly can wrap a raw pointer; a zero pointer is rejected at once so
        /// later native calls never receive a null object address.
        /// </summary>
        internal WEffectController(IntPtr pController)
        {
            if (pController == IntPtr.Zero)
                throw new ArgumentException("アンマネージオブジェクトではない");
            this._cppObjPtr = pController;
        }

        /// <summary>
        /// Lets a derived class wrap the same native object as an existing wrapper; the pointer is
        /// shared, not duplicated, and a null wrapper throws ArgumentNullException.
        /// </summary>
        protected WEffectController(WEffectController controller)
        {
            if (controller == null)
                throw new ArgumentNullException("オブジェクトがnull");
            this._cppObjPtr = controller._cppObjPtr;
        }

        public ulong NumParameter
        {
            get
            {
                // The native count is a pointer-sized unsigned value, read through the width that
                // matches the process (32 or 64 bits) and widened to ulong either way.
                UIntPtr r = VIS_VEM_EffectController_numParameter(this._cppObjPtr);

                return (UIntPtr.Size == 4) ? r.ToUInt32() : r.ToUInt64();
            }
        }

        public bool IsInitialized()
        {
            return VIS_VEM_EffectController_isInitialized(this._cppObjPtr);
        }


        public bool IsValidParameter(ulong index)
        {
            // Casting the ulong index to UIntPtr throws OverflowException in a 32-bit process when
            // the index exceeds uint.MaxValue, before native code is reached; the same holds for
            // the other UIntPtr-index methods here.
            return VIS_VEM_EffectController_isValidParameter(this._cppObjPtr, (UIntPtr)index);
        }


        /// <summary>
        /// Reads the current value as a normalized float; its integer form comes from
        /// NormalizedParamToPlain with the same index.
        /// </summary>
        public float ParamNormalized(ulong index)
        {
            return VIS_VEM_EffectController_paramNormalized(this._cppObjPtr, (UIntPtr)index);
        }


        /// <summary>
        /// Returns the native success flag; the wrapper itself neither checks the index nor clamps
        /// the value.
        /// </summary>
        public bool SetParamNormalized(ulong index, float valueNormalized)
        {
            return VIS_VEM_EffectController_setParamNormalized(this._cppObjPtr, (UIntPtr)index, valueNormalized);
        }


        public float DefaultParamNormalized(ulong index)
        {
            return VIS_VEM_EffectController_defaultParamNormalized(this._cppObjPtr, (UIntPtr)index);
        }


        public bool RestoreParamNormalized(ulong index)
        {
            return VIS_VEM_EffectController_restoreParamNormalized(this._cppObjPtr, (UIntPtr)index);
        }


        /// <summary>
        /// The list is copied into an array because P/Invoke marshals arrays of blittable structs
        /// but not List&lt;T&gt;, and the element count is sent separately as an int. A null list
        /// throws NullReferenceException at Count, and an empty list sends a zero-length array.
        /// </summary>
        public bool BatchParamNormalized(List<VEMBatchParameterInfo> batchParameterList)
        {
            int length = batchParameterList.Count;
            VEMBatchParameterInfo[] batchParameter = new VEMBatchParameterInfo[length];
            for (int i = 0; i < batchParameterList.Count; ++i)
            {
                batchParameter[i] = batchParameterList[i];
            }
            return VIS_VEM_EffectController_batchParamNormalized(this._cppObjPtr, batchParameter, length);
        }


        /// <summary>
        /// Uses the parameter's own plain range on the native side, whereas ToPlain further down
        /// takes the range from the caller.
        /// </summary>
        public int NormalizedParamToPlain(ulong index, float valueNormalized)
        {
            return VIS_VEM_EffectController_normalizedParamToPlain(this._cppObjPtr, (UIntPtr)index, valueNormalized);
        }


        public float PlainParamToNormalized(ulong index, int valuePlain)
        {
            return VIS_VEM_EffectController_plainParamToNormalized(this._cppObjPtr, (UIntPtr)index, valuePlain);
        }


        /// <summary>
        /// The range arrives through the two out integers, and the bool is the native success flag.
        /// </summary>
        public bool PlainParamRange(ulong index, out int min, out int max)
        {
            return VIS_VEM_EffectController_plainParamRange(this._cppObjPtr, (UIntPtr)index, out min, out max);
        }


        public string ParameterName(ulong index)
        {
            // Here the index goes through long into a signed IntPtr; ulong values above
            // long.MaxValue wrap to negative in the default unchecked context. PtrToStringUni
            // copies the UTF-16 text up to its terminator and returns null for a zero pointer.
            return Marshal.PtrToStringUni(VIS_VEM_EffectController_parameterName(this._cppObjPtr, (IntPtr)((long)index)));
        }


        /// <summary>
        /// Same string conversion as ParameterName, but with the index passed as UIntPtr.
        /// </summary>
        public string ParameterLabel(ulong index)
        {
            return Marshal.PtrToStringUni(VIS_VEM_EffectController_parameterLabel(this._cppObjPtr, (UIntPtr)index));
        }


        public bool ParamNormalizedToString(ulong index, float valueNormalized, out string text)
        {
            text = null;
            // Native code writes the formatted text into this buffer; its 1024-character capacity
            // bounds what can come back, and no length is passed with it.
            var sb = new StringBuilder(1024);
            bool result = VIS_VEM_EffectController_paramNormalizedToString(this._cppObjPtr, (UIntPtr)index, valueNormalized, sb);
            // text stays null on failure, so callers must check the return value before using it.
            if (result)
            {
                text = sb.ToString();
            }
            return result;
        }


        /// <summary>
        /// The input text is marshaled in as UTF-16, and the parsed value comes back through the
        /// out float.
        /// </summary>
        public bool StringToParamNormalized(ulong index, string text, out float valueNormalized)
        {
            return VIS_VEM_EffectController_stringToParamNormalized(this._cppObjPtr, (UIntPtr)index, text, out valueNormalized);
        }


        /// <summary>
        /// Sends a parameter set together with a single normalized value and gets display text
        /// back. The list is copied to an array as in BatchParamNormalized, and the text buffer is
        /// handled as in ParamNormalizedToString.
        /// </summary>
        public bool ParamNormalizedInterlockDispToString(List<VEMBatchParameterInfo> batchParameterList, float receiveValueNormalized, out string text)
        {
            int length = batchParameterList.Count;
            VEMBatchParameterInfo[] batchParameter = new VEMBatchParameterInfo[length];
            for (int i = 0; i < batchParameterList.Count; ++i)
            {
                batchParameter[i] = batchParameterList[i];
            }
            text = null;
            var sb = new StringBuilder(1024);
            bool result = VIS_VEM_EffectController_paramNormalizedInterlockDispToString(this._cppObjPtr, batchParameter, length, receiveValueNormalized, sb);
            if (result)
            {
                text = sb.ToString();
            }
            return result;
        }


        /// <summary>
        /// The reverse of the method above: parses text against the given parameter set and returns
        /// the normalized value through the out parameter, with the native flag as the result.
        /// </summary>
        public bool StringToParamNormalizedInterlockDisp(List<VEMBatchParameterInfo> batchParameterList, string text, out float receiveValueNormalized)
        {
            int length = batchParameterList.Count;
            VEMBatchParameterInfo[] batchParameter = new VEMBatchParameterInfo[length];
            for (int i = 0; i < batchParameterList.Count; ++i)
            {
                batchParameter[i] = batchParameterList[i];
            }
            return VIS_VEM_EffectController_stringToParamNormalizedInterlockDisp(this._cppObjPtr, batchParameter, length, text, out receiveValueNormalized);
        }

        public ulong NumPreset
        {
            get
            {
                // Same width handling as NumParameter.
                UIntPtr r = VIS_VEM_EffectController_numPreset(this._cppObjPtr);

                return (UIntPtr.Size == 4) ? r.ToUInt32() : r.ToUInt64();
            }
        }


        /// <summary>
        /// Same string conversion as ParameterName, so a zero pointer from native code yields null.
        /// </summary>
        public string PresetName(ulong presetNo)
        {
            return Marshal.PtrToStringUni(VIS_VEM_EffectController_presetName(this._cppObjPtr, (UIntPtr)presetNo));
        }


        /// <summary>
        /// The two overloads select a preset either by position, through its own native export, or
        /// by name, passed as UTF-16 text.
        /// </summary>
        public bool ChangePreset(ulong presetNo)
        {
            return VIS_VEM_EffectController_changePresetAt(this._cppObjPtr, (UIntPtr)presetNo);
        }

        public bool ChangePreset(string presetName)
        {
            return VIS_VEM_EffectController_changePreset(this._cppObjPtr, presetName);
        }

        /// <summary>
        /// Takes the preset by name and the parameter by index, in that order, and returns only the
        /// float from native code.
        /// </summary>
        public float PresetParamNormalized(string presetName, ulong paramIndex)
        {
            return VIS_VEM_EffectController_presetParamNormalized(this._cppObjPtr, presetName, (UIntPtr)paramIndex);
        }

        /// <summary>
        /// Read through a property but written through SetBypass; both directions carry the flag as
        /// a single byte to match the U1 marshaling.
        /// </summary>
        public bool Bypass
        {
            get
            {
                return VIS_VEM_EffectController_bypass(this._cppObjPtr);
            }
        }

        public void SetBypass(bool bypass)
        {
            VIS_VEM_EffectController_setBypass(this._cppObjPtr, bypass);
        }

        #region EffectController

        /// <summary>
        /// Exposes the raw pointer for use in other native calls; a null wrapper throws
        /// NullReferenceException here.
        /// </summary>
        public static explicit operator IntPtr(WEffectController obj)
        {
            return obj._cppObjPtr;
        }


        /// <summary>
        /// Identity is the native address: two wrappers, including a derived one made by the
        /// protected constructor, are equal whenever they hold the same pointer.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            WEffectController o = (obj as WEffectController);
            if (o == null)
            {
                return false;
            }
            return this._cppObjPtr == o._cppObjPtr;
        }


        public override int GetHashCode()
        {
            // Truncates the 64-bit address to its low 32 bits, so wrappers that are equal under
            // Equals always hash the same; for example, address 0x1_0000_0010 hashes to 16.
            return (int)this._cppObjPtr.ToInt64();
        }

        public bool HasTempoSync
        {
            get
            {
                return VIS_VEM_EffectController_hasTempoSync(this._cppObjPtr);
            }
        }

        public bool HasGraph
        {
            get
            {
                return VIS_VEM_EffectController_hasGraph(this._cppObjPtr);
            }
        }

        public ulong NumGraphKind
        {
            get
            {
                // Same width handling as NumParameter.
                UIntPtr r = VIS_VEM_EffectController_numGraphKind(this._cppObjPtr);

                return (UIntPtr.Size == 4) ? r.ToUInt32() : r.ToUInt64();
            }
        }
        #endregion

        /// <summary>
        /// Maps a normalized value onto a caller-supplied integer range instead of a parameter's
        /// own range; the mapping itself happens in native code, and ToNormalized below is its
        /// counterpart.
        /// </summary>
        public int ToPlain(float valueNormalized, int valuePlainMin, int valuePlainMax)
        {
            return VIS_VEM_EffectController_toPlain(this._cppObjPtr, valueNormalized, valuePlainMin, valuePlainMax);
        }
        public float ToNormalized(int valuePlain, int valuePlainMin, int valuePlainMax)
        {
            return VIS_VEM_EffectController_toNormalized(this._cppObjPtr, valuePlain, valuePlainMin, valuePlainMax);
        }

        public string EffectName
        {
            get
            {
                // The GUID text read here is what the static tables below are keyed by, so
                // IsEditableParameter depends on it matching their letter case exactly.
                return Marshal.PtrToStringUni(VIS_VEM_EffectController_effectName(this._cppObjPtr));
            }
        }

        public string EffectGUID
        {
            get
            {
                return Marshal.PtrToStringUni(VIS_VEM_EffectController_effectGUID(this._cppObjPtr));
            }
        }


        #region VEMBatchParameterInfo



        /// <summary>
        /// Field order and types set the layout native code receives, since C# structs default to
        /// sequential layout: a 64-bit index followed by a 32-bit float. Changing either field
        /// changes the array that the batch and interlock exports read.
        /// </summary>
        public struct VEMBatchParameterInfo
        {

            public VEMBatchParameterInfo(ulong index, float valueNormalized)
            {
                this.Index = index;
                this.ValueNormalized = valueNormalized;
            }


            public ulong Index;


            public float ValueNormalized;
        }
        #endregion


        #region EffectsManager

        #region DllImport

        /// <summary>
        /// Every export takes the native controller address first and uses the Cdecl convention;
        /// boolean results are marshaled as one byte (U1) instead of the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_isInitialized", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_isInitialized(IntPtr cppobjptr);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_numParameter", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectController_numParameter(IntPtr cppobjptr);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_isValidParameter", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_isValidParameter(IntPtr cppobjptr, UIntPtr size_t_index);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_paramNormalized", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectController_paramNormalized(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_setParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_setParamNormalized(IntPtr cppobjptr, UIntPtr size_t_index, float valueNormalized);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_defaultParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectController_defaultParamNormalized(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_restoreParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_restoreParamNormalized(IntPtr cppobjptr, UIntPtr size_t_index);
        /// <summary>
        /// The struct array is passed as a pointer to its first element, with size giving the
        /// element count.
        /// </summary>
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_batchParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]

        private static extern bool VIS_VEM_EffectController_batchParamNormalized(IntPtr cppobjptr, VEMBatchParameterInfo[] batchParameter, int size);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_normalizedParamToPlain", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VEM_EffectController_normalizedParamToPlain(IntPtr cppobjptr, UIntPtr size_t_index, float valueNormalized);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_plainParamToNormalized", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectController_plainParamToNormalized(IntPtr cppobjptr, UIntPtr size_t_index, int valuePlain);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_plainParamRange", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_plainParamRange(IntPtr cppobjptr, UIntPtr size_t_index, out int min, out int max);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_parameterName", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectController_parameterName(IntPtr cppobjptr, IntPtr size_t_index);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_parameterLabel", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectController_parameterLabel(IntPtr cppobjptr, UIntPtr size_t_index);
        /// <summary>
        /// The StringBuilder is passed as a writable wide-character buffer, and its contents are
        /// copied back after the call.
        /// </summary>
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_paramNormalizedToString", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]

        private static extern bool VIS_VEM_EffectController_paramNormalizedToString(IntPtr cppobjptr, UIntPtr size_t_index, float valueNormalized, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder text);
        /// <summary>
        /// Input strings are marshaled in only, as null-terminated UTF-16.
        /// </summary>
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_stringToParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]

        private static extern bool VIS_VEM_EffectController_stringToParamNormalized(IntPtr cppobjptr, UIntPtr size_t_index, [In][MarshalAs(UnmanagedType.LPWStr)] string text, out float valueNormalized);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_paramNormalizedInterlockDispToString", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]

        private static extern bool VIS_VEM_EffectController_paramNormalizedInterlockDispToString(IntPtr cppobjptr, VEMBatchParameterInfo[] provideParameter, int size, float receiveValueNormalized, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder text);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_stringToParamNormalizedInterlockDisp", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]

        private static extern bool VIS_VEM_EffectController_stringToParamNormalizedInterlockDisp(IntPtr cppobjptr, VEMBatchParameterInfo[] provideParameter, int size, [In][MarshalAs(UnmanagedType.LPWStr)] string text, out float receiveValueNormalized);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_numPreset", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectController_numPreset(IntPtr cppobjptr);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_presetName", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectController_presetName(IntPtr cppobjptr, UIntPtr size_t_presetNo);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_changePresetAt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_changePresetAt(IntPtr cppobjptr, UIntPtr size_t_presetNo);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_changePreset", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_changePreset(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string presetName);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_presetParamNormalized", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectController_presetParamNormalized(IntPtr cppobjptr, [In][MarshalAs(UnmanagedType.LPWStr)] string presetName, UIntPtr size_t_paramIndex);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_bypass", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_bypass(IntPtr cppobjptr);

        /// <summary>
        /// The input flag is marshaled as one byte, matching the U1 results.
        /// </summary>
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_setBypass", CallingConvention = CallingConvention.Cdecl)]
        private static extern void VIS_VEM_EffectController_setBypass(IntPtr cppobjptr,
            [MarshalAs(UnmanagedType.U1)] bool bypass);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_hasTempoSync", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_hasTempoSync(IntPtr cppobjptr);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_hasGraph", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VEM_EffectController_hasGraph(IntPtr cppobjptr);

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_numGraphKind", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VEM_EffectController_numGraphKind(IntPtr cppobjptr);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_toPlain", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VIS_VEM_EffectController_toPlain(IntPtr cppobjptr,
                                            float valueNormalized,
                                            int valuePlainMin,
                                            int valuePlainMax
        );
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_toNormalized", CallingConvention = CallingConvention.Cdecl)]
        private static extern float VIS_VEM_EffectController_toNormalized(IntPtr cppobjptr,
                                            int valuePlain,
                                            int valuePlainMin,
                                            int valuePlainMax
        );

        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_effectName", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectController_effectName(IntPtr cppobjptr);
        [DllImport("EffectsManager", EntryPoint = "VIS_VEM_EffectController_effectGUID", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VEM_EffectController_effectGUID(IntPtr cppobjptr);

        #endregion

        /// <summary>
        /// Numeric values equal positions in GuidList, so casting between a Type and a list index
        /// converts in both directions; Invalid is -1 so that IndexOf's not-found result casts
        /// straight to it.
        /// </summary>
        public enum Type
        {
            Invalid     = -1,
            GAIN        = 0,
            DEESSER     = 1,
            COMP        = 2,
            EQ          = 3,
            DISTORTION  = 4,
            CHORUS      = 5,
            PHASER      = 6,
            TREMOLO     = 7,
            AUTOPAN     = 8,
            DELAY       = 9,
            REVERB      = 10
        };

        /// <summary>
        /// This GUID and PitchShiftGUID are absent from GuidList, so NumEffects, IsCorrectGuid and
        /// the editable-parameter table leave them out, and GetType maps them to Invalid.
        /// </summary>
        public static string ReverseGUID
        {
            get { return "A05491C0-D042-454A-A5E3-7D83B5234525"; }
        }

        public static string PitchShiftGUID
        {
            get { return "C5557794-2E4A-4F82-8DE9-B66A32A90D29"; }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality; null and empty both give false.
        /// </summary>
        public static bool IsVirtualEffect(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return false;
            }
            return (guid == ReverseGUID || guid == PitchShiftGUID);
        }

        public static int NumEffects
        {
            // Counts only the entries of GuidList, one per Type value other than Invalid, which
            // makes 11.
            get { return GuidList.Count; }
        }

        /// <summary>
        /// Exact, case-sensitive lookup; null gives false because no entry is null.
        /// </summary>
        public static bool IsCorrectGuid(string guid)
        {
            return GuidList.Contains(guid);
        }

        /// <summary>
        /// Indexes GuidList by the enum value; Type.Invalid or any value outside 0 to 10 throws an
        /// out-of-range exception.
        /// </summary>
        public static string GetGuid(WEffectController.Type kind)
        {
            return GuidList[(int)kind];
        }

        /// <summary>
        /// IndexOf returns -1 for an unknown, null, differently cased or virtual-effect GUID, which
        /// casts to Type.Invalid; a known GUID gives its position, so the fourth entry gives
        /// Type.EQ (3).
        /// </summary>
        public static WEffectController.Type GetType(string guid)
        {
            return (WEffectController.Type)GuidList.IndexOf(guid);
        }

        /// <summary>
        /// Entry order is the contract with the Type enum: entry n is the GUID for (Type)n, and
        /// letter case varies between entries while lookups compare exactly. This field must stay
        /// declared before EditableParameterDictionary, because static field initializers run in
        /// textual order and that dictionary indexes this list while it is built.
        /// </summary>
        static ReadOnlyCollection<string> GuidList = Array.AsReadOnly(new string[] {
            "C7CE3316-6FFD-4140-8a7c-0AA8B8108549", // GAIN
            "BCE39D97-5E31-4bea-8FAB-C37BDD0FBAA4", // DE ESSER
            "4D1F311D-DA90-459d-B581-003D003A1E5E", // COMPRESSOR
            "C7E4ED13-FF1E-4fc2-a87c-65604789469D", // EQUALIZER
            "9F301F02-A705-4b7b-9D51-E778E8338374", // DISTORTION
            "F36904B7-5032-4cbe-AA48-C95440732F9D", // CHORUS
            "30F75AB7-3B14-4439-A4B8-932A63A5F31E", // PHASER
            "3213F12A-421C-43a8-B844-7FE8C28A0D64", // TREMOLO
            "CDB4C488-BB24-45cb-8277-A245CB228BA8", // AUTO PAN
            "5AEA0D66-9D3E-4a53-B46B-925C51B94499", // DELAY
            "751EF2C0-4229-4ea7-AA0F-82EB5821D20E"  // REVERB
        });

        /// <summary>
        /// Null or empty gives null. Any other GUID missing from the table, including the two
        /// virtual-effect GUIDs, also gives null.
        /// </summary>
        public static ReadOnlyCollection<int> GetEditableParameterIndexs(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null;
            }
            int[] indexs;
            if (!EditableParameterDictionary.TryGetValue(guid, out indexs))
            {
                return null;
            }
            // Wraps the shared array from the table in a new read-only view on each call, so
            // callers cannot change the stored indexes.
            return Array.AsReadOnly(indexs);
        }

        public static int NumEditableParameter(string guid)
        {
            // A GUID with no table entry, including null, counts as zero editable parameters.
            return GetEditableParameterIndexs(guid)?.Count ?? 0;
        }

        /// <summary>
        /// Reads this controller's GUID from native code, then resolves the name by scanning the
        /// native parameters. A name that matches no parameter resolves to Int32.MinValue and is
        /// looked up in the list like any other index.
        /// </summary>
        public bool IsEditableParameter(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            ReadOnlyCollection<int> paramIndexList = GetEditableParameterIndexs(this.EffectGUID);
            if (paramIndexList == null)
            {
                return false;
            }
            var paramIndex = this.ToParameterIndex(name);

            return paramIndexList.Contains(paramIndex);
        }

        public int ToParameterIndex(string name)
        {
            // The bypass name is resolved from WEffectBypass.Name and WEffectBypass.Index without
            // asking native code.
            if (name == WEffectBypass.Name)
            {
                return WEffectBypass.Index;
            }
            // Int32.MinValue marks no match; it is returned when NumParameter is zero or when no
            // valid parameter carries the name.
            var result = Int32.MinValue;
            // NumParameter is a native call that is re-evaluated on every loop test, and each pass
            // makes up to two more native calls, so the cost grows with the parameter count. The
            // first valid match wins, so duplicate names resolve to the lowest index.
            for (ulong i = 0; i < this.NumParameter; i++)
            {
                if (this.IsValidParameter(i) && name == this.ParameterName(i))
                {
                    result = (int)i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Maps each effect GUID to the values of its ParamIndex enum from the AudioEffect types;
        /// the int[] cast relies on those enums having int as their underlying type. Keys are taken
        /// from GuidList by Type, so the enum, the list and this map must change together to stay
        /// aligned.
        /// </summary>
        static ReadOnlyDictionary<string, int[]> EditableParameterDictionary = new ReadOnlyDictionary<string, int[]>(
            new Dictionary<string, int[]>()
            {
                    {
                        /* GAIN */
                        GuidList[(int)Type.GAIN], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Gain.ParamIndex))
                    },
                    {
                        /* DE ESSER */
                        GuidList[(int)Type.DEESSER], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.DeEsser.ParamIndex))
                    },
                    {
                        /* COMPRESSOR */
                        GuidList[(int)Type.COMP], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Compressor.ParamIndex))
                    },
                    {
                        /* EQUALIZER */
                        GuidList[(int)Type.EQ], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Equalizer.ParamIndex))
                    },
                    {
                        /* DISTORTION */
                        GuidList[(int)Type.DISTORTION], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Distortion.ParamIndex))
                    },
                    {
                        /* CHORUS */
                        GuidList[(int)Type.CHORUS], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Chorus.ParamIndex))
                    },
                    {
                        /* PHASER */
                        GuidList[(int)Type.PHASER], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Phaser.ParamIndex))
                    },
                    {
                        /* TREMOLO */
                        GuidList[(int)Type.TREMOLO], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Tremolo.ParamIndex))
                    },
                    {
                        /* AUTO PAN */
                        GuidList[(int)Type.AUTOPAN], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.AutoPan.ParamIndex))
                    },
                    {
                        /* DELAY */
                        GuidList[(int)Type.DELAY], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Delay.ParamIndex))
                    },
                    {
                        /* REVERB */
                        GuidList[(int)Type.REVERB], // (string)
                        (int[])Enum.GetValues(typeof(AudioEffect.Reverb.ParamIndex))
                    }
            });
        #endregion
    }
}
