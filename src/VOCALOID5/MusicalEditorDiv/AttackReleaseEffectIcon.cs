/*
 * Wraps a DvqmProperty as a UserControl icon, reading its image name, preview file, side, IDs and
 * vibrato flag from that property.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
	public class AttackReleaseEffectIcon : UserControl
	{
		private AttackReleaseEffectIcon()
		{
		}

		public AttackReleaseEffectIcon(DvqmProperty property)
		{
			_property = property;
		}

		private DvqmProperty _property;
		public string Title { get; set; }
		public string ImagePath { get; set; }
		public string ImageName => _property.GetKeyword(0ul).Trim();
		public AttackReleaseEffectCategory Category { get; set; }
		private string PreviewFileName => _property.GetKeyword(2ul);

		public bool IsAttack => _property.IsAttack;
		/// <summary>
		/// Falls back to -1 when the property has no Parent.
		/// </summary>
		public int DBID => _property.Parent?.ID ?? -1;
		public int NameID => _property.ID;
		public bool HasVibrato => _property.HasVibrato;
	}
}
