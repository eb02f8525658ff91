/*
 * Interns parts IDs by string: getID returns the cached instance or registers a new one through
 * CreateId.
 */
using System;
using System.Collections.Generic;
using live2d;
namespace live2d
{
	public class PartsDataID:ID
	{
		
		private PartsDataID(String str):base()
		{
			id = str;
		}
		
		private static Dictionary<String, PartsDataID> id_hashmap = new Dictionary<string, PartsDataID>();
		
		private static readonly System.Object syncObject = new System.Object();
		internal static void  ClearIdCache()
		{
		    // Once cleared, CreateId succeeds again for strings that were registered earlier.
		    id_hashmap.Clear();
		}
		
		public static PartsDataID getID(String id)
		{
			if (id_hashmap.ContainsKey(id))
			{
				return id_hashmap[id];
			}
			else
			{
				return CreateId(id);
			}
		}
		
		internal static bool IsIdRegistered(String id)
		{
			return id_hashmap.ContainsKey(id);
		}
		
		internal static PartsDataID CreateId(String str)
		{
			// Duplicates are logged and get null instead of replacing the cached instance. getID
			// only calls this for unregistered strings, so only direct callers must handle null.
			if (IsIdRegistered(str))
			{
				UtDebug.println("Parts ID already exist : {0}", new object[] { str });
				return null;
			}
			
			PartsDataID newID = new PartsDataID(str);
			id_hashmap.Add(str, newID);
			return newID;
		}
	}
}
