using System;
using System.Collections.Generic;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.VOCALOID5.MusicalEditorDiv
{
    /// <summary>
    /// The attack and release effect icons of every DVQM database, listed on first use.
    /// Keyword 1 of a property names its category; an icon whose keyword names none keeps Pitch.
    /// </summary>
    public class AttackReleaseEffectManager
    {
        private List<AttackReleaseEffectIcon> _attackIcons;
        private List<AttackReleaseEffectIcon> _releaseIcons;

        public int NumAttackEffect => GetIcons(true).Count;

        public int NumReleaseEffect => GetIcons(false).Count;

        public AttackReleaseEffectIcon GetIconByIndex(bool isAttack, int index)
        {
            List<AttackReleaseEffectIcon> icons = GetIcons(isAttack);
            return (0 <= index && index < icons.Count) ? icons[index] : null;
        }

        private List<AttackReleaseEffectIcon> GetIcons(bool isAttack)
        {
            if (_attackIcons == null)
            {
                if (App.DatabaseManager == null)
                {
                    return new List<AttackReleaseEffectIcon>();
                }
                _attackIcons = LoadIcons(true);
                _releaseIcons = LoadIcons(false);
            }
            return isAttack ? _attackIcons : _releaseIcons;
        }

        private static List<AttackReleaseEffectIcon> LoadIcons(bool isAttack)
        {
            var icons = new List<AttackReleaseEffectIcon>();
            for (ulong i = 0; i < App.DatabaseManager.NumDvqmDBs; i++)
            {
                DvqmDB db = App.DatabaseManager.GetDvqmDBByIndex(i);
                if (db == null)
                {
                    continue;
                }
                for (ulong j = 0; j < db.NumDvqmProperties(isAttack); j++)
                {
                    DvqmProperty property = db.GetDvqmPropertyByIndex(isAttack, j);
                    if (property == null)
                    {
                        continue;
                    }
                    var icon = new AttackReleaseEffectIcon(property);
                    icon.Title = icon.ImageName;
                    Enum.TryParse(property.GetKeyword(1ul)?.Trim(), true, out AttackReleaseEffectCategory category);
                    icon.Category = category;
                    icons.Add(icon);
                }
            }
            return icons;
        }
    }
}
