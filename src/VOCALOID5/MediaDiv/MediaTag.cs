/*
 * Builds per-category tag sets used to filter media. Each MediaTagSet holds the strings for one
 * TagType and can take in the matching values from a VMM.Filter, be intersected with another set
 * of the same type, or test whether a filter carries any of its strings. Language values arrive as
 * numeric ids and go through LanguageInfo.GetLanguageString before they are stored or compared, so
 * language tags are kept and matched as text. CreateMediaTagSets gives one empty set per TagType
 * value, in the order AllTagTypes returns.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
    public struct MediaTag
    {
        /// <summary>
        /// Enum.GetValues builds a new array on every read, so callers may change the result
        /// without affecting others; the values come sorted by their underlying numbers.
        /// </summary>
        public static TagType[] AllTagTypes { get { return (TagType[])System.Enum.GetValues(typeof(TagType)); } }
    }
    
    public class MediaTagSet
    {
        public TagType tagType;
        /// <summary>
        /// The constructor never leaves this null: it puts an empty set in place when none is
        /// passed.
        /// </summary>
        public System.Collections.Generic.HashSet<string> items;

        public MediaTagSet(TagType tagType, System.Collections.Generic.HashSet<string> items = null)
        {
            this.tagType = tagType;
            // A passed set is stored by reference, so later changes the caller makes to it show up
            // in this tag set.
            if (items != null)
                this.items = items;
            else
                this.items = new HashSet<string>();
        }

        /// <summary>
        /// Adds the filter's values for this set's category. A null filter, or a TagType outside
        /// the four handled cases, leaves the set unchanged, and duplicates collapse because items
        /// is a HashSet.
        /// </summary>
        public void UnionWith(VMM.Filter filter)
        {
            if (filter == null)
                return;

            switch (tagType)
            {
                case TagType.kSingerGroup:
                    this.items.UnionWith(filter.SingerGroupEnumerator());
                    break;
                case TagType.kLanguage:
                    // Ids are cast to VSMLanguageID and turned into strings so they can sit beside
                    // tag text taken from the list boxes.
                    this.items.UnionWith(System.Linq.Enumerable.Select(filter.LanguageEnumerator(),
                        langid => LanguageInfo.GetLanguageString((Ralleria.VOCALOID.VSM.VSMLanguageID)langid)));
                    break;
                case TagType.kType:
                    this.items.UnionWith(filter.TypeEnumerator());
                    break;
                case TagType.kGenre:
                    this.items.UnionWith(filter.GenreEnumerator());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the two types differ, so callers must check. The
        /// result is a new set and neither input changes; for example {A,B,C} with {B,C,D} gives
        /// {B,C}.
        /// </summary>
        public MediaTagSet IntersectionWith(MediaTagSet tagset)
        {
            if (tagset.tagType != tagType)
                return null;

            // The copy is needed because IntersectWith changes the set it is called on; without it
            // this set would be narrowed too.
            var newItems = new System.Collections.Generic.HashSet<string>(System.Linq.Enumerable.ToList(items));
            newItems.IntersectWith(tagset.items);
            return new MediaTagSet(tagType, newItems);
        }
        /// <summary>
        /// True when any stored string equals any filter value of this category. An empty set, a
        /// null filter or an unhandled TagType match everything; for example genres {Pop, Rock}
        /// against a filter with [Jazz, Rock] return true on Rock.
        /// </summary>
        public bool Match(VMM.Filter filter)
        {
            if (items.Count == 0)
                return true;

            if (filter == null)
                return true;

            switch (tagType)
            {
                case TagType.kSingerGroup:
                    foreach (var tagItem in items)
                    {
                        foreach (var singerGroupItem in filter.SingerGroupEnumerator())
                        {
                            if (tagItem == singerGroupItem)
                                return true;
                        }
                    }
                    return false;
                case TagType.kLanguage:
                    foreach (var tagItem in items)
                    {
                        foreach (var langid in filter.LanguageEnumerator())
                        {
                            // The filter's language ids are walked again and converted again for
                            // each stored tag.
                            if (LanguageInfo.GetLanguageString((Ralleria.VOCALOID.VSM.VSMLanguageID)langid) == tagItem)
                                return true;
                        }
                    }
                    return false;
                case TagType.kType:
                    foreach (var tagItem in items)
                    {
                        foreach (var typeItem in filter.TypeEnumerator())
                        {
                            if (tagItem == typeItem)
                                return true;
                        }
                    }
                    return false;
                case TagType.kGenre:
                    foreach (var tagItem in items)
                    {
                        foreach (var genre in filter.GenreEnumerator())
                        {
                            if (tagItem == genre)
                                return true;
                        }
                    }
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Sets are added in AllTagTypes order, so a set's list position equals the position of its
        /// TagType there.
        /// </summary>
        public static System.Collections.Generic.List<MediaTagSet> CreateMediaTagSets()
        {
            var tagSets = new System.Collections.Generic.List<MediaTagSet>();
            foreach (TagType tagType in MediaTag.AllTagTypes)
            {
                tagSets.Add(new MediaTagSet(tagType, null));
            }
            return tagSets;
        }
    }
}
