/*
 * Stores a unit's tags as a set of strings and answers include and exclude queries against other
 * tag sets. When built from a template list, it keeps that list so SaveTags writes only the
 * differences: tags added beyond the template, plus template tags now missing, marked with remove.
 * Deserialize replays such records onto the current set, using only entries whose self flag equals
 * the requested one.
 */
using GalsaNia.BW.Game.Core.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.BW.Game.Core.Units
{
    /**
     * holds group/class/race/armor/damage type tags for a unit and determines if some other tags match.
     * */
    public class TagCollection : HashSet<string>
    {
        public TagCollection()
        {
        }

        /// <summary>
        /// Base tags given to the list constructor; stays null for the empty constructor, in which
        /// case SaveTags writes every tag and no remove records.
        /// </summary>
        private List<string> _template;

        public TagCollection(List<string> list)
            : base(list)
        {
            _template = list;
        }

        public bool Has(string tag)
        {
            return base.Contains(tag);
        }

        /**
         * returns true, if one of the tags in the other collection is also
         * present in this one
         * */
        internal bool HasAny(TagCollection otherTags)
        {
            // Stops at the first tag of this set that is found in the other set; an empty set on
            // either side yields false.
            return this.Any((tag) =>
            {
                return otherTags.Contains(tag);
            });
        }

        /**
         * returns true if the tags matches the include condition and not the exclude condition
         * */
        internal bool AreMatching(TagCollection includeTags, TagCollection excludeTags)
        {
            // Both flags start true, so a null or empty include set matches everything and a null
            // or empty exclude set rejects nothing; e.g. tags {infantry} with include {armor,
            // infantry} and exclude {flying} give true.
            bool include = true;
            bool exclude = true;

            if (includeTags != null && includeTags.Count > 0)
            {
                include = HasAny(includeTags);
            }
            if (excludeTags != null && excludeTags.Count > 0)
            {
                exclude = !HasAny(excludeTags);
            }

            return include && exclude;
        }

        /**
         * loads tags from a state file
         * */
        public static TagCollection LoadTags(IGraphSerializer parentNode, string tagName, bool self)
        {
            var tags = new TagCollection();
            tags.Deserialize(parentNode, tagName, self);
            // An empty result comes back as null rather than an empty collection, so callers must
            // check for null.
            if (tags.Count > 0)
            {
                return tags;
            }
            return null;
        }

        /**
         * applies tags from a state file
         * */
        public void Deserialize(IGraphSerializer parentNode, string tagName, bool self)
        {
            foreach (IGraphSerializer child in parentNode.GetChildNodes(tagName))
            {
                string tag = child.GetAttribute("tag", "");
                bool onlySelf = child.GetAttribute<bool>("self", false);
                // Entries with an empty tag, or with a self flag that differs from the requested
                // one, are skipped, so one parent node can hold two separate tag lists.
                if (!string.IsNullOrEmpty(tag) && onlySelf == self)
                {
                    bool remove = child.GetAttribute<bool>("remove", false);
                    if (remove)
                    {
                        if (this.Contains(tag))
                        {
                            this.Remove(tag);
                        }
                    }
                    else
                    {
                        this.Add(tag);
                    }
                }
            }
        }

        public override String ToString()
        {
            string ret = "";
            foreach (string tag in this)
            {
                // Each tag is followed by ", ", including the last, in set enumeration order.
                ret += tag + ", ";
            }
            return ret;
        }

        public void SaveTags(IGraphSerializer parentNode, string tagName, bool self)
        {
            foreach (var tag in this)
            {
                // ignore if template
                if (_template != null && _template.Contains(tag))
                {
                    continue;
                }
                IGraphSerializer tmp = parentNode.CreateChildNode(tagName);
                tmp.SetAttribute("tag", tag);
                if (self)
                {
                    tmp.SetAttribute("self", true);
                }
            }

            // Template tags no longer in the set are written with remove set to true, and
            // Deserialize applies those by removing the tag.
            if (_template != null)
            {
                foreach (var tag in _template)
                {
                    if (!this.Contains(tag))
                    {
                        IGraphSerializer tmp = parentNode.CreateChildNode(tagName);
                        tmp.SetAttribute("tag", tag);
                        if (self)
                        {
                            tmp.SetAttribute("self", true);
                        }
                        tmp.SetAttribute("remove", true);
                    }
                }
            }



        }
    }
}
