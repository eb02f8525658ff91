/*
 * Shared base for drawables. readV2 loads the ID, parent deformer ID, pivot manager, per-pivot
 * draw orders and opacities and, from format V2_11 on, clip mask IDs. setupInterpolate blends the
 * draw order and opacity for the current parameters into the draw context. A static minimum and
 * maximum draw order is widened by every drawable read, and subclasses supply init, draw and
 * preDraw.
 */
namespace live2d
{
	abstract partial class DrawableBase : IDrawData, ISerializableV2
	{
		/// <summary>
		/// Both start at DEFAULT_ORDER and are not reset here, so the range always contains 500 and
		/// grows over every drawable loaded.
		/// </summary>
		private static int totalMinOrder = DEFAULT_ORDER;
		private static int totalMaxOrder = DEFAULT_ORDER;
	
		internal DrawableBase()
		{
		}

		/// <summary>
		/// Marks a context's parent index as not yet looked up; callers treat any other negative
		/// index as a failed lookup.
		/// </summary>
		internal const int BASE_INDEX_NOT_INIT = -2;
		protected DrawDataID drawDataID;
		protected BaseDataID targetBaseDataID;
		protected PivotManager pivotManager;
		internal const int DEFAULT_ORDER = 500;
		protected int averageDrawOrder;
		protected int[] pivotDrawOrder;
		protected float[] pivotOpacity;
		internal const int TYPE_DD_TEXTURE = 2;
		protected DrawDataID[] clipIDList;
		internal const int TYPE_DD_PATH = 3;
		internal const int TYPE_DD_PATH_STROKE = 4;

		public virtual void readV2(BReader br)
		{
			drawDataID = (DrawDataID)br.readObject();
			targetBaseDataID = (BaseDataID)br.readObject();
			pivotManager = (PivotManager)br.readObject();
			averageDrawOrder = br.readInt();
			pivotDrawOrder = br.readArrayInt();
			pivotOpacity = br.readArrayFloat();
			// Older streams carry no clip field, so clipIDList stays null and preDraw treats the
			// drawable as unclipped.
			if (br.getFormatVersion() >= FileFormat.LIVE2D_FORMAT_VERSION_V2_11_SDK2_1)
			{
				DrawDataID clipID = br.readObject() as DrawDataID;
				clipIDList = SplitClipIDs(clipID);
			}
			else
			{
				clipIDList = null;
			}
			UpdateOrderRange(pivotDrawOrder);
		}

		public abstract IDrawContext init(ModelContext mdc);

		public virtual void setupInterpolate(ModelContext mdc, IDrawContext _cdata)
		{
			_cdata.paramOutside[0] = false;
			_cdata.interpolatedDrawOrder = PivotInterpolator.InterpolateInts(mdc, pivotManager, _cdata.paramOutside, pivotDrawOrder);
			// When outside parameters are not allowed and the draw order fell outside the pivot
			// ranges, opacity is not updated and keeps its previous value.
			if (!Live2D.L2D_OUTSIDE_PARAM_AVAILABLE && _cdata.paramOutside[0])
			{
				return;
			}
			_cdata.interpolatedOpacity = PivotInterpolator.InterpolateFloats(mdc, pivotManager, _cdata.paramOutside, pivotOpacity);
		}

		public abstract void draw(DrawParam dp, ModelContext mdc, IDrawContext cdata);

		public DrawDataID getDrawDataID()
		{
			return drawDataID;
		}
		
		public void setDrawDataID(DrawDataID id)
		{
			drawDataID = id;
		}
		
		public float getOpacity(ModelContext mdc, IDrawContext cdata)
		{
			return cdata.interpolatedOpacity;
		}

		public int getDrawOrder(ModelContext mdc, IDrawContext cdata)
		{
			return cdata.interpolatedDrawOrder;
		}

		public DrawDataID[] GetClipIDs()
		{
			return clipIDList;
		}

		/// <summary>
		/// The clip ID's text names the mask drawables, separated by commas; no clip ID means no
		/// clipping.
		/// </summary>
		protected static DrawDataID[] SplitClipIDs(DrawDataID clipID)
		{
			if (clipID == null)
			{
				return null;
			}
			return System.Array.ConvertAll(clipID.ToString().Split(','), DrawDataID.getID);
		}

		/// <summary>
		/// Example: with the range still at 500 to 500, orders {300, 700} widen it to 300 to 700.
		/// </summary>
		public static void UpdateOrderRange(int[] orders)
		{
			for (int i = orders.Length - 1; i >= 0; i--)
			{
				int order = orders[i];
				if (order < totalMinOrder)
				{
					totalMinOrder = order;
				}
				else
				{
					if (order > totalMaxOrder)
					{
						totalMaxOrder = order;
					}
				}
			}
		}

		public BaseDataID getTargetBaseDataID()
		{
			return targetBaseDataID;
		}
		
		public bool needTransform()
		{
			// A parent equal to DST_BASE_ID counts the same as having no parent.
			return targetBaseDataID != null && targetBaseDataID != BaseDataID.DST_BASE_ID();
		}

		public static int GetTotalMinOrder()
		{
			return totalMinOrder;
		}

		public static int GetTotalMaxOrder()
		{
			return totalMaxOrder;
		}

		public abstract void preDraw(DrawParam dp, ModelContext mdc, IDrawContext cdata);

		public virtual void setupTransform(ModelContext mdc)
		{
		}

		public virtual void setupTransform(ModelContext mdc, IDrawContext cdata)
		{
		}

		public override string ToString()
		{
			string strTmp = string.Format("Drawable id:{0}", drawDataID.ToString());
			if (targetBaseDataID != null)
			{
				strTmp += " parentDeformer:" + targetBaseDataID.ToString();
			}
			if (clipIDList != null)
			{
				strTmp += " clip:" + string.Join(",", System.Array.ConvertAll(clipIDList, id => id.ToString()));
			}
			return strTmp;
		}
	}
}
