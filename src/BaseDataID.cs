/*
 * Interns base-data identifiers so that each distinct string maps to one shared BaseDataID
 * instance. getID fills a static dictionary on first use of a string, DST_BASE_ID caches the
 * DST_BASE entry, and ClearCache resets both the dictionary and that cached entry.
 */
using System.Collections.Generic;

namespace live2d
{
    public class BaseDataID : ID
    {
        private BaseDataID(string str)
        {
            id = str;
        }

        private static BaseDataID dstBaseId = null;

        private static Dictionary<string, BaseDataID> id_hashmap = new Dictionary<string, BaseDataID>();
        static readonly object syncObject = new object();

        public static BaseDataID DST_BASE_ID()
        {
            // The DST_BASE instance is fetched through getID on first call, so it is the same
            // object stored in the dictionary.
            if (dstBaseId == null) dstBaseId = BaseDataID.getID("DST_BASE");
            return dstBaseId;
        }

        internal static void ClearCache()
        {
            id_hashmap.Clear();
            // This is reset with the dictionary so that a later DST_BASE_ID call re-registers
            // DST_BASE rather than returning an instance the map no longer holds.
            dstBaseId = null;
        }

        public static BaseDataID getID(string tmp_idstr)
        {
            // A null key makes Dictionary throw ArgumentNullException here.
            if (id_hashmap.ContainsKey(tmp_idstr)) return id_hashmap[tmp_idstr];
            else
            {
                BaseDataID ret = new BaseDataID(tmp_idstr);
                id_hashmap.Add(tmp_idstr, ret);
                return ret;
            }
        }
    }
}
