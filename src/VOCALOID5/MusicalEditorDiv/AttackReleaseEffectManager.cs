using System;
using System.Collections.Generic;
using System.IO;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The attack and release effect icons that the singer of a voice bank may use, as the
    /// database manager lists them (hidden effects left out). Keyword 1 of a property names its
    /// category; an icon whose keyword names none keeps Pitch.
    /// </summary>
    public class AttackReleaseEffectManager
    {
        private List<AttackReleaseEffectIcon> _attackIcons = new List<AttackReleaseEffectIcon>();
        private List<AttackReleaseEffectIcon> _releaseIcons = new List<AttackReleaseEffectIcon>();

        public int NumAttackEffect => _attackIcons.Count;

        public int NumReleaseEffect => _releaseIcons.Count;

        public AttackReleaseEffectIcon GetIconByIndex(bool isAttack, int index)
        {
            List<AttackReleaseEffectIcon> icons = isAttack ? _attackIcons : _releaseIcons;
            return (0 <= index && index < icons.Count) ? icons[index] : null;
        }

        public void Load(string voiceBankID)
        {
            _attackIcons = LoadIcons(voiceBankID, true);
            _releaseIcons = LoadIcons(voiceBankID, false);
        }

        private static List<AttackReleaseEffectIcon> LoadIcons(string voiceBankID, bool isAttack)
        {
            var icons = new List<AttackReleaseEffectIcon>();
            List<DvqmProperty> properties = App.DatabaseManager?.GetAvailableDvqmPropertyList(voiceBankID, isAttack);
            if (properties == null)
            {
                return icons;
            }
            foreach (DvqmProperty property in properties)
            {
                var icon = new AttackReleaseEffectIcon(property);
                icon.Title = icon.ImageName;
                icon.ImagePath = Path.Combine(FolderLocation.PathSystemRscARIcon, icon.ImageName);
                Enum.TryParse(property.GetKeyword(1ul)?.Trim(), true, out AttackReleaseEffectCategory category);
                icon.Category = category;
                icons.Add(icon);
            }
            return icons;
        }
    }
}
