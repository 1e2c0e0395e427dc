/*
 * Read-only display view of a media Clip in which every property tolerates a null clip. Type maps
 * an audio part to "WAV", a MIDI part to "VOCALOID", and any other part type to null. IsValid
 * requires a non-empty name and one of those two types.
 */
using System;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
	public class MediaInfo
	{
		public static string TypeStrVocaloid { get { return "VOCALOID"; } }
		public static string TypeStrWav { get { return "WAV"; } }

		public Clip Clip { get; private set; }

		public string Name { get { return Clip?.Name; } }

		public VMM.Key PartKey { get { return Clip != null ? Clip.PartKey : VMM.Key.None; } }

		public int PartTempo { get { return Clip != null ? Clip.PartTempo : 0; } }

		public string Type
		{
			get
			{
				if (Clip == null)
				{
					return null;
				}
				switch (Clip.PartType)
				{
				case VMMPartType.Audio:
					return TypeStrWav;
				case VMMPartType.Midi:
					return TypeStrVocaloid;
				default:
					break;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns an empty string, not null, when there is no clip.
		/// </summary>
		public string Vendor { get { return Clip != null ? Clip.VendorName : ""; } }

		public Filter Filter { get { return Clip?.Filter;  } }

		public MediaInfo(Clip clip)
		{
			Clip = clip;
		}

		public bool IsValid()
		{
			if (!String.IsNullOrEmpty(this.Name) && !String.IsNullOrEmpty(this.Type))
			{
				return true;
			}
			return false;
		}
	}
}
