/*
 * Interns parameter IDs, so getID returns one shared ParamID per string and creates and caches it
 * on the first request.
 */
using System;
using System.Collections.Generic;

namespace live2d
{
	public class ParamID:ID
	{
		
		private ParamID(String str):base()
		{
			id = str;
		}


        private static Dictionary<String, ParamID> id_hashmap = new Dictionary<string, ParamID>();
		
		private static readonly System.Object syncObject = new System.Object();
		internal static void  ClearIdCache()
		{
		    // After clearing, later lookups create new instances, so IDs obtained earlier are no
		    // longer the cached ones.
		    id_hashmap.Clear();
		}
		
		public static ParamID getID(String tmp_idstr)
		{
			ParamID id;
			
			if (id_hashmap.ContainsKey(tmp_idstr))
			{
				id = id_hashmap[tmp_idstr];
			}
			else
			{
				id = new ParamID(tmp_idstr);
				id_hashmap.Add(tmp_idstr, id);
			}
			return id;
		}
	}
}
