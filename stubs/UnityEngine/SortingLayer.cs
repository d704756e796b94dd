// Stand-in for UnityEngine.SortingLayer: the project's sorting layers in drawing order, "Default" first. The engine reads
// them from the project settings; here a name joins the list, after the others, the first time NameToID (or a renderer's
// sortingLayerName setter) meets it, so the host sets the order by naming its layers first.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct SortingLayer
    {
        private static readonly List<string> Names = new List<string> { "Default" };

        private SortingLayer(int id)
        {
            this.id = id;
        }

        public int id { get; }

        public string name => IDToName(id);

        public static SortingLayer[] layers => Enumerable.Range(0, Names.Count).Select(i => new SortingLayer(i)).ToArray();

        /// <summary>The id of the named layer; an unknown name is added after the known layers.</summary>
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            var id = Names.IndexOf(name);
            if (id < 0)
            {
                Names.Add(name);
                id = Names.Count - 1;
            }
            return id;
        }

        public static string IDToName(int id) => id >= 0 && id < Names.Count ? Names[id] : null;

        /// <summary>The value of the named layer; an unknown (or null) name gives the value of "Default", 0.</summary>
        public static int GetLayerValueFromName(string name) => name is null ? 0 : Mathf.Max(0, Names.IndexOf(name));

        /// <summary>The layer's place in the drawing order: a layer with a higher value draws over a lower one.</summary>
        public static int GetLayerValueFromID(int id) => id >= 0 && id < Names.Count ? id : 0;
    }
}
