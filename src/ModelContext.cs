using System;
using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// One posed model: its parameter values, the deformers and drawables of its parts, and the
	/// contexts that hold their state from frame to frame.
	/// </summary>
	public class ModelContext
	{
		/// <summary>
		/// Each init takes the next number, so indices cached under an earlier one are looked up
		/// again.
		/// </summary>
		private static int lastInitVersion;
		private int initVersion;

		private List<ParamID> paramIDList = new List<ParamID>();
		private List<float> paramValues = new List<float>();
		private List<float> paramMinValues = new List<float>();
		private List<float> paramMaxValues = new List<float>();
		private List<bool> paramUpdated = new List<bool>();

		private List<PartsData> partsDataList;
		private List<float> partsOpacity = new List<float>();
		private List<IBaseData> baseDataList = new List<IBaseData>();
		private List<IBaseContext> baseContextList = new List<IBaseContext>();
		private List<IDrawData> drawDataList = new List<IDrawData>();
		private List<IDrawContext> drawContextList = new List<IDrawContext>();
		/// <summary>
		/// Indices into drawDataList in the order update sorted them for drawing.
		/// </summary>
		private int[] drawOrderList;
		private short[] pivotIndices;
		private float[] pivotT;

		/// <summary>
		/// Every defined parameter starts at its default.
		/// </summary>
		public ModelContext(ParamDefSet paramDefSet, List<PartsData> parts)
		{
			foreach (ParamDefFloat def in paramDefSet.getParamDefFloatList())
			{
				addParam(def.getParamID(), def.getMinValue(), def.getMaxValue(), def.getDefaultValue());
			}
			partsDataList = parts;
		}

		private int addParam(ParamID id, float min, float max, float value)
		{
			paramIDList.Add(id);
			paramMinValues.Add(min);
			paramMaxValues.Add(max);
			paramValues.Add(value);
			// A new parameter counts as changed until the next update.
			paramUpdated.Add(true);
			return paramIDList.Count - 1;
		}

		/// <summary>
		/// Makes the contexts, orders the deformers so that a parent comes before those that
		/// target it, and sizes the pivot buffers for the largest pivot table read.
		/// </summary>
		public void init()
		{
			initVersion = ++lastInitVersion;
			List<IBaseData> unordered = new List<IBaseData>();
			for (int i = 0; i < partsDataList.Count; i++)
			{
				partsOpacity.Add(1);
				unordered.AddRange(partsDataList[i].getBaseData());
				foreach (IDrawData drawData in partsDataList[i].getDrawData())
				{
					IDrawContext drawContext = drawData.init(this);
					drawContext.partsIndex = i;
					drawDataList.Add(drawData);
					drawContextList.Add(drawContext);
				}
			}
			while (unordered.Count > 0)
			{
				int orderedCount = baseDataList.Count;
				for (int i = 0; i < unordered.Count; i++)
				{
					BaseDataID target = unordered[i].getTargetBaseDataID();
					if (!unordered.Exists(baseData => baseData.getBaseDataID() == target))
					{
						baseDataList.Add(unordered[i]);
						unordered.RemoveAt(i--);
					}
				}
				// Deformers that target each other in a ring keep their file order.
				if (baseDataList.Count == orderedCount)
				{
					baseDataList.AddRange(unordered);
					unordered.Clear();
				}
			}
			foreach (IBaseData baseData in baseDataList)
			{
				baseContextList.Add(baseData.init(this));
			}
			int maxAxes = PivotManager.GetMaxParamPivotsCount();
			pivotIndices = new short[1 << maxAxes];
			pivotT = new float[maxAxes];
			drawOrderList = new int[drawDataList.Count];
		}

		/// <summary>
		/// Poses the model from its parameters: deformers first, parents before children, then
		/// the drawables, which are then sorted by draw order, ties keeping file order.
		/// </summary>
		public void update()
		{
			for (int i = 0; i < baseDataList.Count; i++)
			{
				baseDataList[i].setupInterpolate(this, baseContextList[i]);
			}
			for (int i = 0; i < baseDataList.Count; i++)
			{
				baseDataList[i].setupTransform(this, baseContextList[i]);
			}
			int minOrder = DrawableBase.GetTotalMinOrder();
			// starts[order - minOrder] becomes the first sorted position of that order.
			int[] starts = new int[DrawableBase.GetTotalMaxOrder() - minOrder + 2];
			for (int i = 0; i < drawDataList.Count; i++)
			{
				IDrawContext drawContext = drawContextList[i];
				drawDataList[i].setupInterpolate(this, drawContext);
				drawDataList[i].setupTransform(this, drawContext);
				drawContext.partsOpacity = partsOpacity[drawContext.partsIndex];
				starts[drawContext.interpolatedDrawOrder - minOrder + 1]++;
			}
			for (int i = 1; i < starts.Length; i++)
			{
				starts[i] += starts[i - 1];
			}
			for (int i = 0; i < drawDataList.Count; i++)
			{
				drawOrderList[starts[drawContextList[i].interpolatedDrawOrder - minOrder]++] = i;
			}
			for (int i = 0; i < paramUpdated.Count; i++)
			{
				paramUpdated[i] = false;
			}
		}

		/// <summary>
		/// Draws the available drawables in the order of the last update.
		/// </summary>
		public void draw(DrawParam dp)
		{
			foreach (int i in drawOrderList)
			{
				IDrawContext drawContext = drawContextList[i];
				if (drawContext.isAvailable())
				{
					drawDataList[i].preDraw(dp, this, drawContext);
					drawDataList[i].draw(dp, this, drawContext);
				}
			}
		}

		public int getInitVersion()
		{
			return initVersion;
		}

		/// <summary>
		/// A parameter with no definition is added at 0, with no bounds.
		/// </summary>
		public int getParamIndex(ParamID id)
		{
			int index = paramIDList.IndexOf(id);
			if (index < 0)
			{
				index = addParam(id, float.MinValue, float.MaxValue, 0);
			}
			return index;
		}

		public float getParamFloat(int index)
		{
			return paramValues[index];
		}

		/// <summary>
		/// Clamps the value to the parameter's bounds and marks it changed.
		/// </summary>
		public void setParamFloat(ParamID id, float value)
		{
			int index = getParamIndex(id);
			paramValues[index] = Math.Max(paramMinValues[index], Math.Min(paramMaxValues[index], value));
			paramUpdated[index] = true;
		}

		/// <summary>
		/// True when the parameter changed since the last update.
		/// </summary>
		public bool isParamUpdated(int index)
		{
			return paramUpdated[index];
		}

		/// <summary>
		/// The next update hands the opacity to the part's drawables.
		/// </summary>
		public void setPartsOpacity(PartsDataID id, float opacity)
		{
			for (int i = 0; i < partsDataList.Count; i++)
			{
				if (partsDataList[i].getPartsDataID() == id)
				{
					partsOpacity[i] = opacity;
				}
			}
		}

		public int getBaseDataIndex(BaseDataID id)
		{
			return baseDataList.FindIndex(baseData => baseData.getBaseDataID() == id);
		}

		public IBaseData getBaseData(int index)
		{
			return baseDataList[index];
		}

		public IBaseContext getBaseContext(int index)
		{
			return baseContextList[index];
		}

		public int getDrawDataIndex(DrawDataID id)
		{
			return drawDataList.FindIndex(drawData => drawData.getDrawDataID() == id);
		}

		public IDrawData getDrawData(int index)
		{
			return drawDataList[index];
		}

		public IDrawContext getDrawContext(int index)
		{
			return drawContextList[index];
		}

		public List<IDrawData> getDrawDataList()
		{
			return drawDataList;
		}

		public List<IDrawContext> getDrawContextList()
		{
			return drawContextList;
		}

		public short[] getPivotIndices()
		{
			return pivotIndices;
		}

		public float[] getPivotT()
		{
			return pivotT;
		}
	}
}
