/*
 * Interns draw-data identifiers. getID returns the stored instance for a string, or creates and
 * stores a new one, so equal strings share one DrawDataID until ClearCache empties the static map.
 */
using System.Collections.Generic;

namespace live2d
{
    public class DrawDataID : ID
    {
        private DrawDataID(string str)
        {
            id = str;
        }

        private static Dictionary<string, DrawDataID> id_hashmap = new Dictionary<string, DrawDataID>();
        static readonly object syncObject = new object();

        internal static void ClearCache()
        {
            // After clearing, getID builds new instances, so IDs obtained before this no longer
            // match later ones by reference.
            id_hashmap.Clear();
        }

        public static DrawDataID getID(string tmp_idstr)
        {
            if (id_hashmap.ContainsKey(tmp_idstr)) return id_hashmap[tmp_idstr];
            else
            {
                DrawDataID ret = new DrawDataID(tmp_idstr);
                id_hashmap.Add(tmp_idstr, ret);
                return ret;
            }
        }
    }
}
