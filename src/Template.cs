/*
 * Holds a named template with a parent link and a PropertySet mapping property names to lists of
 * Flex values. Property lookups search this template first, case-insensitively, then walk up the
 * Parent chain. CollectArgs gathers arguments from the root ancestor down, so this template's
 * properties are collected after its parent's.
 */
using System;
using System.Collections.Generic;

namespace Valvilio
{
    public class Template
    {
        public Template Parent = null;

        public void AddProperty(string prop, string val)
        {
            // String values are wrapped as string Flex values before the shared overload stores
            // them.
            AddProperty(prop, Flex.From(val, Flex.NativeType.String));
        }

        public void AddProperty(string prop, int val)
        {
            AddProperty(prop, Flex.From(val));
        }

        public void AddProperty(string prop, double val)
        {
            AddProperty(prop, Flex.From(val));
        }

        /// <summary>
        /// A blank value removes an existing property and never stores anything; otherwise a
        /// one-element list is added under the name.
        /// </summary>
        public void AddProperty(string prop, Flex val)
        {
            if (String.IsNullOrEmpty(val.Text))
            {
                if (Properties.ContainsKey(prop))
                {
                    Log.Info("AddProperty " + prop + " with blank value on existing values; removing");
                    Properties.Remove(prop);
                }
                return;
            }
            Properties.Add(prop, new List<Flex> { val });
        }

        public void CollectArgs(ref Dictionary<string, List<Flex>> args)
        {
            // Recurses to the parent first, so ancestors' arguments enter args before this
            // template's own.
            if (Parent != null) Parent.CollectArgs(ref args);
            Properties.CollectArgs(ref args);
        }

        // This is only used by the GUI.
        public Flex[] GetFinalProperties(string prop)
        {
            // Returns an empty array for an empty name or when neither this template nor any
            // ancestor has the property.
            if (String.IsNullOrEmpty(prop)) return new Flex[0];
            foreach (var p in Properties.Keys)
            {
                if (p.Equals(prop, StringComparison.InvariantCultureIgnoreCase)) return Properties[p].ToArray();
            }
            if (Parent != null) return Parent.GetFinalProperties(prop);
            return new Flex[0];
        }

        /// <summary>
        /// Returns only the first value, or null when there is none.
        /// </summary>
        public Flex GetFinalProperty(string prop)
        {
            var vals = GetFinalProperties(prop);
            if (vals == null || vals.Length == 0) return null;
            return vals[0];
        }

        /// <summary>
        /// Read here only by ToString; Parent holds the linked template itself.
        /// </summary>
        public string ParentName = String.Empty;
        public string Name = String.Empty;
        public List<Template> Children = new List<Template>();
        public PropertySet Properties = new PropertySet();

        public override string ToString()
        {
            return Name + " (" + ParentName + ") " + Properties.Count + " properties";
        }
    }
}
