/*
 * Wraps a native MIDI effect and gives named access to its parameter values. Lookups by name scan
 * the values by index through NumValue and GetValueByIndex. The typed get and set methods then
 * read or write the matching value only when its stored type matches, and they never create one;
 * ComplementBreathParameters is the path that adds values. The Get...Name methods turn enum values
 * into parameter or option names through fixed lists held per instance, while the neighbour,
 * script-path and timing properties pass straight through to the native library.
 */
namespace Ralleria.VOCALOID.VSM
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.InteropServices;

    public class WIVSMMidiEffect : WIVSMEffect
    {
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_addValueFloat(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, float value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_addValueInt(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, int value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_addValueString(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.LPWStr)] string value);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_id(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMResult VIS_VSM_WIVSMMidiEffect_lastError(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_next(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern UIntPtr VIS_VSM_WIVSMMidiEffect_numValue(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_prev(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiEffect_removeValue(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_scriptFilePath(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool VIS_VSM_WIVSMMidiEffect_setScriptFilePath(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string path);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool VIS_VSM_WIVSMMidiEffect_setTiming(IntPtr cppobjptr, VSMMidiEffectTiming timing);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern VSMMidiEffectTiming VIS_VSM_WIVSMMidiEffect_timing(IntPtr cppobjptr);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_valueByIndex(IntPtr cppobjptr, UIntPtr size_t_index);
        [DllImport("vsm", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VIS_VSM_WIVSMMidiEffect_valueByName(IntPtr cppobjptr, [In, MarshalAs(UnmanagedType.LPWStr)] string name);
        /// <summary>
        /// Name tables are indexed by the integer value of the matching enum, so each list's order
        /// must follow its enum's order, because the Get...Name methods use the position directly.
        /// </summary>
        private ReadOnlyCollection<string> BreathParameterList = Array.AsReadOnly<string>(new string[] { "Mode", "Exhalation", "Type" });
        private ReadOnlyCollection<string> BreathModeList = Array.AsReadOnly<string>(new string[] { "Often", "Sometimes", "Rarely" });
        private ReadOnlyCollection<string> BreathTypeList = Array.AsReadOnly<string>(new string[] { "Female", "Male" });
        private ReadOnlyCollection<string> DefaultLyricParameterList = Array.AsReadOnly<string>(new string[] { "JPN", "ENG", "KOR", "ESP", "CHS" });
        private ReadOnlyCollection<string> RobotVoiceParameterList = Array.AsReadOnly<string>(new string[] { "Mode" });
        private ReadOnlyCollection<string> RobotVoiceModeList = Array.AsReadOnly<string>(new string[] { "Hard", "Normal", "Soft" });
        private ReadOnlyCollection<string> SingingSkillParameterList = Array.AsReadOnly<string>(new string[] { "Name", "Skill", "Amount" });
        private ReadOnlyCollection<string> VoiceColorParameterList = Array.AsReadOnly<string>(new string[] { "Exciter", "Growl", "Breathiness", "Air", "Mouth", "Character" });

        /// <summary>
        /// Hands out the raw native pointer for passing back to native calls; converting a null
        /// wrapper throws NullReferenceException.
        /// </summary>
        public static explicit operator IntPtr(WIVSMMidiEffect obj)
        {
            return obj._cppObjPtr;
        }

        /// <summary>
        /// Wraps an existing native pointer; it is internal, so only this assembly builds wrappers
        /// from raw pointers.
        /// </summary>
        internal WIVSMMidiEffect(IntPtr pMidiEffect) : base(pMidiEffect)
        {
        }

        /// <summary>
        /// Copy constructor that hands the source effect to the base WIVSMEffect, which decides
        /// what is copied.
        /// </summary>
        public WIVSMMidiEffect(WIVSMMidiEffect midiEffect) : base(midiEffect)
        {
        }

        /// <summary>
        /// Adds whichever of Mode, Exhalation and Type the effect lacks, as int values with
        /// defaults 0, 5 and 0, and returns true once none are missing. It does nothing and returns
        /// false unless Id is "Breath".
        /// </summary>
        public bool ComplementBreathParameters()
        {
            if (Id != "Breath")
            {
                return false;
            }
            // Starts with every default and removes each name already present, so only the missing
            // ones remain to add; for example, an effect holding Mode and Type ends up with only
            // Exhalation = 5 added.
            Dictionary<string, int> dictionary = new Dictionary<string, int> { { "Mode", 0 }, { "Exhalation", 5 }, { "Type", 0 } };
            ulong numValue = NumValue;
            for (ulong i = 0UL; i < numValue; i += 1UL)
            {
                WIVSMEffectValue valueByIndex = GetValueByIndex(i);
                if (valueByIndex == null)
                {
                    // Returning here happens before anything is added, so the effect is left
                    // unchanged.
                    return false;
                }
                if (dictionary.ContainsKey(valueByIndex.Name))
                {
                    dictionary.Remove(valueByIndex.Name);
                }
            }
            foreach (KeyValuePair<string, int> pair in dictionary)
            {
                if (AddValueInt(pair.Key, pair.Value) == null)
                {
                    // Values added before this failure stay on the effect; nothing is rolled back.
                    return false;
                }
            }
            return true;
        }

        public string GetModeNameBreath(VSMBreathModeType mode)
        {
            // Maps by the enum's integer value, so a value of 1 gives "Sometimes"; a value outside
            // 0 to 2 makes the collection indexer throw ArgumentOutOfRangeException.
            return BreathModeList[(int) mode];
        }

        public string GetTypeNameBreath(VSMBreathTypeType type)
        {
            return BreathTypeList[(int) type];
        }

        public string GetModeNameRobotVoice(VSMRobotVoiceModeType mode)
        {
            return RobotVoiceModeList[(int) mode];
        }

        public string GetParameterNameBreath(VSMBreathParameterType type)
        {
            return BreathParameterList[(int) type];
        }

        public string GetParameterNameDefaultLyric(VSMDefaultLyricParameterType type)
        {
            return DefaultLyricParameterList[(int) type];
        }

        public string GetParameterNameRobotVoice(VSMRobotVoiceParameterType type)
        {
            return RobotVoiceParameterList[(int) type];
        }

        public string GetParameterNameSingingSkill(VSMSingingSkillParameterType type)
        {
            return SingingSkillParameterList[(int) type];
        }

        public string GetParameterNameVoiceColor(VSMVoiceColorParameterType type)
        {
            return VoiceColorParameterList[(int) type];
        }

        /// <summary>
        /// Returns the first value whose Name equals paramName by ordinal comparison, skipping
        /// indices that yield null. Each lookup walks from index 0 with one GetValueByIndex call
        /// per step, and a null or empty name gives null.
        /// </summary>
        private WIVSMEffectValue GetEffectValue(string paramName)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return null;
            }
            ulong numValue = NumValue;
            for (ulong i = 0UL; i < numValue; i += 1UL)
            {
                WIVSMEffectValue valueByIndex = GetValueByIndex(i);
                if ((valueByIndex != null) && (paramName == valueByIndex.Name))
                {
                    return valueByIndex;
                }
            }
            return null;
        }

        public bool GetParameterInt(string paramName, out int parameter)
        {
            // Set first so that every false return leaves the out value at 0.
            parameter = 0;
            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }
            WIVSMEffectValue effectValue = GetEffectValue(paramName);
            // No conversion is done: a value stored as Float or String under this name makes the
            // call fail even though the name exists.
            if ((effectValue == null) || (effectValue.Type != VSMEffectValueType.Int))
            {
                return false;
            }
            parameter = effectValue.RawInt;
            return true;
        }

        public bool GetParameterString(string paramName, out string parameter)
        {
            parameter = null;
            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }
            WIVSMEffectValue effectValue = GetEffectValue(paramName);
            if ((effectValue == null) || (effectValue.Type != VSMEffectValueType.String))
            {
                return false;
            }
            parameter = effectValue.RawString;
            // A String-typed value whose RawString is null also counts as failure, leaving
            // parameter null.
            return parameter != null;
        }

        /// <summary>
        /// Only overwrites an existing Float value of this name; a missing name or another type
        /// returns false and adds nothing, and the int and string setters follow the same rule.
        /// </summary>
        public bool SetParameterFloat(string paramName, float parameter)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }
            WIVSMEffectValue effectValue = GetEffectValue(paramName);
            if ((effectValue == null) || (effectValue.Type != VSMEffectValueType.Float))
            {
                return false;
            }
            effectValue.RawFloat = parameter;
            return true;
        }

        public bool SetParameterInt(string paramName, int parameter)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }
            WIVSMEffectValue effectValue = GetEffectValue(paramName);
            if ((effectValue == null) || (effectValue.Type != VSMEffectValueType.Int))
            {
                return false;
            }
            effectValue.RawInt = parameter;
            return true;
        }

        public bool SetParameterString(string paramName, string parameter)
        {
            if (string.IsNullOrEmpty(paramName))
            {
                return false;
            }
            // A null value is rejected before the lookup, so null is never written as a string.
            if (parameter == null)
            {
                return false;
            }
            WIVSMEffectValue effectValue = GetEffectValue(paramName);
            if ((effectValue == null) || (effectValue.Type != VSMEffectValueType.String))
            {
                return false;
            }
            effectValue.RawString = parameter;
            return true;
        }

        /// <summary>
        /// Each read builds a new wrapper around the neighbour's pointer, or returns null when the
        /// native side returns zero, so two reads give different wrapper objects.
        /// </summary>
        public WIVSMMidiEffect Next
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMMidiEffect_next(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMMidiEffect(a) : null;
            }
        }

        public WIVSMMidiEffect Prev
        {
            get
            {
                IntPtr a = VIS_VSM_WIVSMMidiEffect_prev(_cppObjPtr);
                return (a != IntPtr.Zero) ? new WIVSMMidiEffect(a) : null;
            }
        }

        public string ScriptFilePath
        {
            get
            {
                // The returned pointer is copied into a managed string as UTF-16; a zero pointer
                // gives null.
                return Marshal.PtrToStringUni(VIS_VSM_WIVSMMidiEffect_scriptFilePath(_cppObjPtr));
            }
            set
            {
                VIS_VSM_WIVSMMidiEffect_setScriptFilePath(_cppObjPtr, value);
            }
        }

        public VSMMidiEffectTiming Timing
        {
            get
            {
                return VIS_VSM_WIVSMMidiEffect_timing(_cppObjPtr);
            }
            set
            {
                VIS_VSM_WIVSMMidiEffect_setTiming(_cppObjPtr, value);
            }
        }
    }
}
