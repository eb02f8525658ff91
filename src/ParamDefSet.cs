/*
 * Reads a list of float parameter definitions from a stream and copies it into a typed list.
 */
using System;
using System.Collections.Generic;
using live2d;
namespace live2d
{
	public class ParamDefSet:ISerializableV2
	{
		private List<ParamDefFloat> paramDefList;
		
		public ParamDefSet()
		{
		}
		
		public List<ParamDefFloat> getParamDefFloatList()
		{
			return paramDefList;
		}
		
		public void  readV2(BReader br)
		{
			// If the object read is not a List<object>, tmpList is null and Count throws; an
			// element that is not a ParamDefFloat fails at the cast.
			List<object> tmpList = br.readObject() as List<object>;
            paramDefList = new List<ParamDefFloat>(tmpList.Count);
            for (int i = 0; i < tmpList.Count; i++)
				paramDefList.Add((ParamDefFloat) tmpList[i]);
		}
	}
}
