/*
 * A dictionary from property names to lists of Flex values, where lookups and replacements match
 * names without regard to case and the contents can be merged into another dictionary under
 * normalized keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvilio
{
    public class PropertySet : Dictionary<string, List<Flex>>
    {
        /// <summary>
        /// Appends every list to args under its trimmed, lower-cased key rather than replacing, so
        /// "Speed " and "speed" both end up concatenated in args["speed"].
        /// </summary>
        public void CollectArgs(ref Dictionary<string, List<Flex>> args)
        {
            foreach (var styKey in this.Keys)
            {
                string k = styKey.Trim().ToLowerInvariant();
                List<Flex> v;
                if (!args.ContainsKey(k))
                {
                    v = new List<Flex>();
                    args.Add(k, v);
                }
                else v = args[k];
                v.AddRange(this[styKey]);
            }
        }

        /// <summary>
        /// Scans the keys one by one because the dictionary compares keys case-sensitively. A null,
        /// empty or unmatched name yields an empty array.
        /// </summary>
        public virtual Flex[] GetProperties(string prop)
        {
            if (!string.IsNullOrEmpty(prop))
            {
                foreach (var k in this.Keys)
                {
                    if (k.Equals(prop, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return this[k].ToArray();
                    }
                }
            }
            return new Flex[] { };
        }

        public Flex GetProperty(string prop)
        {
            var a = GetProperties(prop);
            // A missing property reads as Flex.From(0), the same as a stored zero.
            return (a == null || a.Length == 0) ? Flex.From(0) : a[0];
        }

        /// <summary>
        /// Reuses the list under a matching key (the last match if several differ only by case),
        /// which keeps that key's spelling. Otherwise it stores a new list under prop. The old
        /// values are cleared before vals are added.
        /// </summary>
        public virtual void SetProperties(string prop, Flex[] vals)
        {
            List<Flex> l = null;
            if (!string.IsNullOrEmpty(prop))
            {
                foreach (var k in this.Keys)
                {
                    if (k.Equals(prop, StringComparison.InvariantCultureIgnoreCase))
                    {
                        l = this[k];
                    }
                }
            }
            if (l == null)
            {
                l = new List<Flex>();
                this[prop] = l;
            }
            l.Clear();
            l.AddRange(vals);
        }

        public void SetProperty(string prop, Flex val)
        {
            SetProperties(prop, new Flex[] { val });
        }
    }
}
