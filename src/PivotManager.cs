using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// The parameter axes a drawable or deformer is keyed on. Its keys form a table with the first
	/// ParamPivots counting fastest: key index = sum of pivot index k times the pivot counts of the
	/// ParamPivots before k.
	/// </summary>
	public class PivotManager : ISerializableV2
	{
		/// <summary>
		/// The most ParamPivots of any PivotManager read so far; ModelContext sizes its pivot
		/// buffers from it. Like the draw-order range, it widens and never shrinks.
		/// </summary>
		private static int maxParamPivotsCount;
		private List<ParamPivots> paramPivotTable;

		public void readV2(BReader br)
		{
			paramPivotTable = (br.readObject() as List<object>).ConvertAll(o => (ParamPivots)o);
			if (paramPivotTable.Count > maxParamPivotsCount)
			{
				maxParamPivotsCount = paramPivotTable.Count;
			}
		}

		internal static int GetMaxParamPivotsCount()
		{
			return maxParamPivotsCount;
		}

		private int getParamIndex(ModelContext mdc, ParamPivots pivots)
		{
			int index = pivots.GetParamIndex(mdc.getInitVersion());
			if (index == ParamPivots.PARAM_INDEX_NOT_INIT)
			{
				index = mdc.getParamIndex(pivots.GetParamID());
				pivots.SetParamIndex(index, mdc.getInitVersion());
			}
			return index;
		}

		/// <summary>
		/// True when a parameter of any axis changed since the model's last update, so the keys
		/// must be interpolated again.
		/// </summary>
		internal bool checkParamUpdated(ModelContext mdc)
		{
			for (int i = 0; i < paramPivotTable.Count; i++)
			{
				if (mdc.isParamUpdated(getParamIndex(mdc, paramPivotTable[i])))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds where each parameter's value lies among its pivot values and keeps it with
		/// SetTmpPivotIndex and SetTmpT: on a pivot gives that pivot and t = 0; between pivots i
		/// and i+1 gives i and t in (0,1); past either end gives the end pivot, t = 0, and sets
		/// paramOutside[0]. Returns how many axes lie between pivots.
		/// </summary>
		internal int calcPivotValues(ModelContext mdc, bool[] paramOutside)
		{
			int interpolateCount = 0;
			for (int i = 0; i < paramPivotTable.Count; i++)
			{
				ParamPivots pivots = paramPivotTable[i];
				float value = mdc.getParamFloat(getParamIndex(mdc, pivots));
				float[] pivotValues = pivots.GetPivotValues();
				int last = pivots.GetPivotCount() - 1;
				int pivotIndex = 0;
				float t = 0;
				if (value < pivotValues[0])
				{
					paramOutside[0] = true;
				}
				else if (value > pivotValues[last])
				{
					pivotIndex = last;
					paramOutside[0] = true;
				}
				else
				{
					// Stops on the pivot the value equals, or before the first pivot above it; the
					// checks above keep it within the last pivot.
					for (pivotIndex = 0; value != pivotValues[pivotIndex]; pivotIndex++)
					{
						if (value < pivotValues[pivotIndex + 1])
						{
							t = (value - pivotValues[pivotIndex]) / (pivotValues[pivotIndex + 1] - pivotValues[pivotIndex]);
							interpolateCount++;
							break;
						}
					}
				}
				pivots.SetTmpPivotIndex(pivotIndex);
				pivots.SetTmpT(t);
			}
			return interpolateCount;
		}

		/// <summary>
		/// Fills indices[0 .. 2^axes) with the keys around the current values: bit k of j takes
		/// the next pivot on the k-th axis that lies between pivots, whose fraction goes to t[k].
		/// </summary>
		internal void calcPivotIndices(short[] indices, float[] t, int axes)
		{
			// The offsets from the base key double with each axis: the keys found so far, then
			// the same keys one pivot further on the new axis.
			int baseIndex = 0;
			int stride = 1;
			int axis = 0;
			indices[0] = 0;
			for (int i = 0; i < paramPivotTable.Count; i++)
			{
				ParamPivots pivots = paramPivotTable[i];
				baseIndex += pivots.GetTmpPivotIndex() * stride;
				if (pivots.GetTmpT() != 0)
				{
					int count = 1 << axis;
					for (int j = 0; j < count; j++)
					{
						indices[count + j] = (short)(indices[j] + stride);
					}
					t[axis++] = pivots.GetTmpT();
				}
				stride *= pivots.GetPivotCount();
			}
			for (int j = 0; j < (1 << axes); j++)
			{
				indices[j] += (short)baseIndex;
			}
		}
	}
}
