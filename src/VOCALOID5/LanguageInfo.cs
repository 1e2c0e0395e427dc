/*
 * Maps a VSMLanguageID to its abbreviation and English name, using the ID's integer value as an
 * index into a fixed read-only table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.VOCALOID5
{
    public static class LanguageInfo
    {
        /// <summary>
        /// An ID whose integer value is outside 0–4 makes the collection indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string GetLanguageAbbreviation(VSMLanguageID id)
        {
            return LanguageList[(int)id].Abbreviation;
        }

        public static string GetLanguageString(VSMLanguageID id)
        {
            return LanguageList[(int)id].String;
        }


        /// <summary>
        /// Lookups ignore the ID stored in each entry and go by position, so the entries must stay
        /// in the enum's value order.
        /// </summary>
        private static System.Collections.ObjectModel.ReadOnlyCollection<Ralleria.VOCALOID.VSM.LanguageInfo> LanguageList = Array.AsReadOnly(new Ralleria.VOCALOID.VSM.LanguageInfo[]
        {
            new Ralleria.VOCALOID.VSM.LanguageInfo(VSMLanguageID.Japanese, "JPN", "Japanese" ),
            new Ralleria.VOCALOID.VSM.LanguageInfo(VSMLanguageID.English, "ENG", "English" ),
            new Ralleria.VOCALOID.VSM.LanguageInfo(VSMLanguageID.Korean, "KOR", "Korean" ),
            new Ralleria.VOCALOID.VSM.LanguageInfo(VSMLanguageID.Spanish, "ESP", "Spanish" ),
            new Ralleria.VOCALOID.VSM.LanguageInfo(VSMLanguageID.Chinese, "CHS", "Chinese" ),
        });
    }
}
