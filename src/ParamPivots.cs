/*
 * Reads a parameter's pivot values from a stream and caches that parameter's index. The index is
 * tagged with a version number, so a stale one is discarded. Callers also store a scratch pivot
 * index and t value here.
 */
using live2d;
namespace live2d
{
	public class ParamPivots:ISerializableV2
	{
		internal ParamPivots()
		{
		}
		
		public void  readV2(BReader br)
		{
			paramID = (ParamID) br.readObject();
			pivotCount = br.readInt();
			pivotValue = (float[]) br.readObject();
		}
		
		internal int GetParamIndex(int version)
		{
			// A version mismatch resets the index to PARAM_INDEX_NOT_INIT. Example: an index
			// stored at version 3 and requested at version 4 returns -2 until SetParamIndex stores
			// it again.
			if (indexInitVersion != version)
			{
				_paramIndex = PARAM_INDEX_NOT_INIT;
			}
			return _paramIndex;
		}
		
		internal void  SetParamIndex(int idx, int version)
		{
			_paramIndex = idx;
			indexInitVersion = version;
		}

		internal const int PARAM_INDEX_NOT_INIT = - 2;
		private int _paramIndex = PARAM_INDEX_NOT_INIT;
		private int indexInitVersion = - 1;
		private int pivotCount;
		private ParamID paramID;
		private float[] pivotValue;
		/// <summary>
		/// Scratch values that callers set and read back through the accessors below.
		/// </summary>
		private int tmpPivotIndex;
		private float tmpT;
		
		internal ParamID GetParamID()
		{
			return this.paramID;
		}
		
		internal int GetPivotCount()
		{
			return pivotCount;
		}
		
		internal float[] GetPivotValues()
		{
			return this.pivotValue;
		}
		
		internal int GetTmpPivotIndex()
		{
			return this.tmpPivotIndex;
		}
		internal void  SetTmpPivotIndex(int pivotIndex)
		{
			this.tmpPivotIndex = pivotIndex;
		}

		
		internal float GetTmpT()
		{
			return this.tmpT;
		}
		internal void  SetTmpT(float t)
		{
			this.tmpT = t;
		}
	}
}
