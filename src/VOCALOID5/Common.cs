using System;
using System.IO;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    /// <summary>
    /// Helpers shared by the divisions: the volume fader curve, controller type mapping, key
    /// colours and folder removal.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Lowest volume in dB (the sequence keeps volume in tenths of a dB, down to -898).
        /// </summary>
        public const double VolumeMinDB = -89.8;

        /// <summary>
        /// Highest volume in dB at the top of the fader.
        /// </summary>
        private const double VolumeMaxDB = 6.0;

        /// <summary>
        /// Fader exponent: the gain follows the cube of the fader position.
        /// </summary>
        private const double _faderExponent = 3.0;

        /// <summary>
        /// dB of a fader position given as 1 - position (0 is the top). The bottom gives
        /// -infinity (silence); anything between is not lower than VolumeMinDB.
        /// </summary>
        public static double CalcDB(double value)
        {
            double position = 1.0 - value;
            if (position <= 0.0)
            {
                return double.NegativeInfinity;
            }
            double dB = VolumeMaxDB + 20.0 * _faderExponent * Math.Log10(position);
            return Math.Max(VolumeMinDB, dB);
        }

        /// <summary>
        /// Fader position of a dB value; the inverse of CalcDB. VolumeMinDB and below give 0.
        /// </summary>
        public static double CalcVolume(double dB)
        {
            if (dB <= VolumeMinDB)
            {
                return 0.0;
            }
            return Math.Pow(10.0, (dB - VolumeMaxDB) / (20.0 * _faderExponent));
        }

        /// <summary>
        /// Controller type of a control parameter; Velocity and Mouth have none and give Unknown.
        /// </summary>
        public static VSMControllerType CtrlParamTypeToVSMControllerType(ControlParameterTypeEnum type)
        {
            switch (type)
            {
                case ControlParameterTypeEnum.Dynamics: return VSMControllerType.Dynamics;
                case ControlParameterTypeEnum.PitchBend: return VSMControllerType.PitchBend;
                case ControlParameterTypeEnum.PitchBendSensitivity: return VSMControllerType.PitchBendSens;
                case ControlParameterTypeEnum.Exciter: return VSMControllerType.Exciter;
                case ControlParameterTypeEnum.Growl: return VSMControllerType.Growl;
                case ControlParameterTypeEnum.Breathiness: return VSMControllerType.Breathiness;
                case ControlParameterTypeEnum.Air: return VSMControllerType.Air;
                case ControlParameterTypeEnum.Character: return VSMControllerType.Character;
                case ControlParameterTypeEnum.Brightness: return VSMControllerType.Brightness;
                case ControlParameterTypeEnum.Clearness: return VSMControllerType.Clearness;
                case ControlParameterTypeEnum.PortamentoTiming: return VSMControllerType.Portamento;
                default: return VSMControllerType.Unknown;
            }
        }

        /// <summary>
        /// True for the white keys of a note number (C, D, E, F, G, A, B).
        /// </summary>
        public static bool IsWhiteKey(int noteNumber)
        {
            switch (((noteNumber % 12) + 12) % 12)
            {
                case 1:
                case 3:
                case 6:
                case 8:
                case 10:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Deletes a folder with everything in it; a missing folder is left alone.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }
}
