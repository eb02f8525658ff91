/*
 * Draws a textured triangle mesh whose vertices move with the model's parameters. readV2 loads and
 * checks the texture number, point and polygon counts, triangle indices, per-pivot vertex arrays,
 * UVs and option flags, and init allocates the context with vertices seeded from the UVs. Each
 * frame, setupInterpolate blends the pivot vertex arrays, setupTransform maps them through the
 * parent deformer, and draw hands indices, points, UVs and combined opacity to DrawParam. Under
 * alpha clipping, preDraw draws the mesh and its masks in stages.
 */
using System;
using System.Collections.Generic;

namespace live2d
{
	class TextureMesh : DrawableBase
	{
		private int numPts;
		private static int INSTANCE_COUNT;
		private ushort[] indexArray;
		private List<float[]> pivotPoints;
		private float[] uvmap;
		private int textureNo = -1;
		private UvmapInfo uvmapInfo = new UvmapInfo();
		private int numPolygons;
		private int optionFlag;
		private bool culling = true;
		private int colorCompositionType;
		private int colorGroupNo = -1;
		private Dictionary<string, object> optionData;
		internal const int COLOR_COMPOSITION_NORMAL = 0;
		internal const int COLOR_COMPOSITION_SCREEN = 1;
		internal const int COLOR_COMPOSITION_MULTIPLY = 2;
		internal const int MASK_COLOR_COMPOSITION = 0x1e;
		internal TextureMesh()
		{
			INSTANCE_COUNT++;
		}

		public override void readV2(BReader br)
		{
			base.readV2(br);
			textureNo = br.readInt();
			numPts = br.readInt();
			numPolygons = br.readInt();
			int[] indices = (int[])br.readObject();
			// Capping numPts at int.MaxValue / 2 keeps numPts * 2 in init from overflowing, and
			// the long cast does the same for numPolygons * 3. A null index array passes only when
			// there are no polygons.
			if (numPts < 0 || numPts > int.MaxValue / 2 || numPolygons < 0 || (long)numPolygons * 3 > (indices == null ? 0 : indices.Length))
			{
				throw new FormatException("Invalid mesh size: points " + numPts + ", polygons " + numPolygons);
			}
			indexArray = new ushort[numPolygons * 3];
			for (int i = numPolygons * 3 - 1; i >= 0; i--)
			{
				int index = indices[i];
				// Indices must point at real vertices, and fit the ushort cast: a value of 65536 or
				// more would be truncated by it.
				if (index < 0 || index >= numPts || index > ushort.MaxValue)
				{
					throw new FormatException("Mesh index out of range: " + index);
				}
				indexArray[i] = (ushort)index;
			}
			List<object> xyArray = br.readObject() as List<object>;
			pivotPoints = new List<float[]>(xyArray.Count);
			for (int i = 0; i < xyArray.Count; i++)
			{
				float[] pt = (float[])xyArray[i];
				// As in the grid deformer, null entries pass, and non-null ones need at least
				// numPts x, y pairs.
				if (pt != null && pt.Length < numPts * 2)
				{
					throw new FormatException("Mesh pivot points do not match point count");
				}
				pivotPoints.Add(pt);
			}
			uvmap = (float[])br.readObject();
			// Bit 0 of optionFlag means a colour group number follows. Bits 1 to 4 hold the colour
			// composition, so 0x2 gives 1 (screen) and 0x4 gives 2 (multiply). Bit 5 turns culling
			// off.
			if (br.getFormatVersion() >= FileFormat.LIVE2D_FORMAT_VERSION_V2_8_TEX_OPTION)
			{
				optionFlag = br.readInt();
				if (optionFlag != 0)
				{
					if ((optionFlag & 1) != 0)
					{
						int colorGroup_no = br.readInt();
						if (optionData == null)
						{
							optionData = new Dictionary<string, object>();
						}
						colorGroupNo = colorGroup_no;
						optionData.Add("BK_OPTION_COLOR", colorGroup_no);
					}
					if ((optionFlag & MASK_COLOR_COMPOSITION) != 0)
					{
						colorCompositionType = (optionFlag & MASK_COLOR_COMPOSITION) >> 1;
					}
					else
					{
						colorCompositionType = COLOR_COMPOSITION_NORMAL;
					}
					if ((optionFlag & 32) != 0)
					{
						culling = false;
						return;
					}
				}
			}
			else
			{
				optionFlag = 0;
			}
		}

		public override IDrawContext init(ModelContext mdc)
		{
			TextureMeshContext _data = new TextureMeshContext(this);
			// Allocates numPts * 2 floats, one x, y pair per vertex. transformedPoints exists only
			// when a parent deformer will map them.
			int ptNum = numPts * 2;
			bool isTransformArray = needTransform();
			_data.interpolatedPoints = new float[ptNum];
			if (isTransformArray)
			{
				_data.transformedPoints = new float[ptNum];
			}
			else
			{
				_data.transformedPoints = null;
			}
			// The copy needs uvmap to hold at least numPts * 2 values. Since uvmapInfo is created
			// with the object, ComputeTransformedUvmap fills transformedUvmap here, and draw then
			// prefers it over uvmap.
			CopyUvToPoints(_data);
			ComputeTransformedUvmap(_data);
			return _data;
		}

		/// <summary>
		/// Gives the mesh its UV layout as its shape until the first interpolation.
		/// </summary>
		public void CopyUvToPoints(TextureMeshContext context)
		{
			Array.Copy(uvmap, context.interpolatedPoints, context.interpolatedPoints.Length);
		}

		public override void setupInterpolate(ModelContext mdc, IDrawContext _cdata)
		{
			TextureMeshContext data = (TextureMeshContext)_cdata;
			if (!pivotManager.checkParamUpdated(mdc))
			{
				return;
			}
			// The base call fills draw order, opacity and paramOutside. If the parameters are
			// outside, the vertices keep their previous values and draw skips the mesh.
			base.setupInterpolate(mdc, data);
			if (data.paramOutside[0])
			{
				return;
			}
			// Static scratch flag, reset to false before each use.
			bool[] paramOutside = tmpParamOutside;
			paramOutside[0] = false;
			PivotInterpolator.InterpolatePoints(mdc, pivotManager, paramOutside, numPts, pivotPoints, data.interpolatedPoints, 0, 2);
		}
		private static bool[] tmpParamOutside = new bool[1];
		
		public override void setupTransform(ModelContext mdc, IDrawContext _cdata)
		{
			try
			{
				TextureMeshContext data = (TextureMeshContext)_cdata;
				if (!_cdata.paramOutside[0])
				{
					base.setupTransform(mdc);
					if (needTransform())
					{
						BaseDataID tbid = getTargetBaseDataID();
						// The parent index is cached on first use. A failed lookup is logged on
						// every frame and leaves available and baseOpacity unchanged.
						if (data.tmpBaseDataIndex == BASE_INDEX_NOT_INIT)
						{
							data.tmpBaseDataIndex = mdc.getBaseDataIndex(tbid);
						}
						if (data.tmpBaseDataIndex < 0)
						{
							UtDebug.error("Invalid deformer:: {0}", tbid.ToString());
						}
						else
						{
							IBaseData baseData = mdc.getBaseData(data.tmpBaseDataIndex);
							IBaseContext baseContext = mdc.getBaseContext(data.tmpBaseDataIndex);
							if (baseData != null && !baseContext.isOutsideParam())
							{
								baseData.transformPoints(mdc, baseContext, data.interpolatedPoints, data.transformedPoints, numPts, 0, 2);
								data.available = true;
							}
							else
							{
								data.available = false;
							}
							// Parent opacity is taken even when the parent is outside its
							// parameter range and this mesh is marked unavailable.
							data.baseOpacity = baseContext.getTotalOpacity();
						}
					}
				}
			}
			catch (Live2DException e1)
			{
				throw e1;
			}
			catch (Exception e)
			{
				throw new Live2DException(e, getDrawDataID().ToString(), "DDTexture/catch@setupTransform");
			}
		}

		public override void draw(DrawParam dp, ModelContext mdc, IDrawContext cdata)
		{
			if (cdata.paramOutside[0])
			{
				return;
			}
			TextureMeshContext data = cdata as TextureMeshContext;
			int textureNumber = textureNo;
			// A converted texture number replaces textureNo only while the UV remap is enabled,
			// and a negative result falls back to texture 0.
			if (uvmapInfo.enabled && uvmapInfo.convertedTextureNo >= 0)
			{
				textureNumber = uvmapInfo.convertedTextureNo;
			}
			if (textureNumber < 0)
			{
				textureNumber = 0;
			}
			// Example: interpolated opacity 0.8, parts opacity 1 and parent opacity 0.5 give 0.4.
			float opacity = getOpacity(mdc, data) * cdata.partsOpacity * cdata.baseOpacity;
			float[] points = data.GetTransformedPoints();
			float[] uv = (data.transformedUvmap != null) ? data.transformedUvmap : uvmap;
			// Buffer-based clipping needs dp to be a BatchedDrawParam, since the cast throws
			// otherwise.
			if (DrawParam.CLIP_METHOD == DrawParam.ClippingMethod.BufferPre)
			{
				((BatchedDrawParam)dp).SetClipContextDraw(cdata.clipBufPre_clipContext);
			}
			dp.setCurrentDDID(drawDataID);
			dp.setCulling(culling);
			dp.setColorGroupNo(colorGroupNo);
			// Three indices are drawn per triangle.
			dp.drawTexture(textureNumber, 3 * numPolygons, indexArray, points, uv, opacity, colorCompositionType);
		}

		public override string ToString()
		{
			string str = string.Format("Mesh ID:{0} Deformer:{1} Texture:{2} Polygon:{3}", drawDataID.ToString(), targetBaseDataID.ToString(), textureNo, numPolygons);
			if (colorCompositionType != COLOR_COMPOSITION_NORMAL)
			{
				if (colorCompositionType == COLOR_COMPOSITION_MULTIPLY)
				{
					str += " Color:Multiply";
				}
				else if (colorCompositionType == COLOR_COMPOSITION_SCREEN)
				{
					str += " Color:Screen";
				}
			}
			if (optionData != null && optionData.ContainsKey("MASK_CULLING"))
			{
				str += " Culling:" + optionData["MASK_CULLING"];
			}
			if (colorGroupNo != -1)
			{
				str += string.Format("Color group: {0}", colorGroupNo);
			}
			if (clipIDList != null)
			{
				str += " Clipping:" + string.Join(",", Array.ConvertAll(clipIDList, id => id.ToString()));
			}
			return str;
		}

		public override void preDraw(DrawParam dp, ModelContext mdc, IDrawContext _cdata)
		{
			// Only alpha clipping uses this pass. With masks, it draws itself with clippingProcess
			// 4, each mask with 1, itself again with 2, and leaves 3 set. A mask ID that cannot be
			// found resets the stage to 0 and returns, leaving later masks undrawn.
			if (DrawParam.CLIP_METHOD != DrawParam.ClippingMethod.Alpha)
			{
				return;
			}
			if (clipIDList == null)
			{
				dp.clippingProcess = 0;
				return;
			}
			dp.clippingProcess = 4;
			draw(dp, mdc, _cdata);
			dp.clippingProcess = 1;
			for (int i = 0; i < clipIDList.Length; i++)
			{
				int drawDataIndex = mdc.getDrawDataIndex(clipIDList[i]);
				if (drawDataIndex < 0)
				{
					dp.clippingProcess = 0;
					return;
				}
				IDrawData drawData = mdc.getDrawData(drawDataIndex);
				IDrawContext drawContext = mdc.getDrawContext(drawDataIndex);
				drawData.draw(dp, mdc, drawContext);
			}
			dp.clippingProcess = 2;
			draw(dp, mdc, _cdata);
			dp.clippingProcess = 3;
		}
		
		internal void ComputeTransformedUvmap(IDrawContext data)
		{
			if (uvmapInfo == null)
			{
				return;
			}
			TextureMeshContext meshData = data as TextureMeshContext;
			if (meshData == null)
			{
				return;
			}
			// The array is allocated once per context and reused on later calls.
			if (meshData.transformedUvmap == null)
			{
				meshData.transformedUvmap = new float[uvmap.Length];
			}
			float[] transformedUvmap = meshData.transformedUvmap;
			int num = uvmap.Length / 2;
			int index = 0;
			float offsetX = uvmapInfo.offsetX;
			float offsetY = uvmapInfo.offsetY;
			float scaleX = uvmapInfo.scaleX;
			float scaleY = uvmapInfo.scaleY;
			bool transposition = uvmapInfo.transposition;
			// Example: offset (0.5, 0), scale (0.5, 1) and UV (0.2, 0.4) give (0.6, 0.4), or (0.4,
			// 0.6) when transposition swaps the axes.
			for (int i = 0; i < num; i++)
			{
				index = i << 1;
				float x = offsetX + uvmap[index] * scaleX;
				float y = offsetY + uvmap[index + 1] * scaleY;
				if (transposition)
				{
					transformedUvmap[index] = y;
					transformedUvmap[index + 1] = x;
				}
				else
				{
					transformedUvmap[index] = x;
					transformedUvmap[index + 1] = y;
				}
			}
		}

		public class TextureMeshContext : IDrawContext
		{
			internal int tmpBaseDataIndex = BASE_INDEX_NOT_INIT;
			internal float[] interpolatedPoints;
			internal float[] transformedPoints;
			internal float[] transformedUvmap;
			internal TextureMeshContext(IDrawData owner):
				base(owner)
			{
				this.tmpBaseDataIndex = BASE_INDEX_NOT_INIT;
			}

			/// <summary>
			/// The points that draw uses.
			/// </summary>
			public float[] GetTransformedPoints()
			{
				return (transformedPoints != null) ? transformedPoints : interpolatedPoints;
			}
		}
		internal class UvmapInfo
		{
			/// <summary>
			/// The defaults leave the UVs unchanged: scale 1, offset 0 and no transposition.
			/// convertedTextureNo is used only while enabled is true.
			/// </summary>
			public bool enabled;
			public float scaleX = 1f;
			public float scaleY = 1f;
			public float offsetX = 0f;
			public float offsetY = 0f;
			public bool transposition = false;
			public int convertedTextureNo = -1;
			public UvmapInfo()
			{
			}
		}
	}
}
