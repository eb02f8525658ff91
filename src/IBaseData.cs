namespace live2d
{
	/// <summary>
	/// A deformer: it is posed by its keys and moves the points of what targets it.
	/// </summary>
	public abstract class IBaseData : ISerializableV2
	{
		private BaseDataID baseDataID;
		private BaseDataID targetBaseDataID;
		private float[] pivotOpacity;

		public virtual void readV2(BReader br)
		{
			baseDataID = (BaseDataID)br.readObject();
			targetBaseDataID = (BaseDataID)br.readObject();
		}

		/// <summary>
		/// The per-key opacities, stored from format version 7 on; older data has none.
		/// </summary>
		protected void readV2_opacity(BReader br)
		{
			if (br.getFormatVersion() >= FileFormat.LIVE2D_FORMAT_VERSION_V2_7_OPACITY)
			{
				pivotOpacity = br.readArrayFloat();
			}
		}

		public abstract IBaseContext init(ModelContext mdc);

		public abstract void setupInterpolate(ModelContext mdc, IBaseContext cdata);

		public abstract void setupTransform(ModelContext mdc, IBaseContext cdata);

		public abstract void transformPoints(ModelContext mdc, IBaseContext cdata, float[] srcPoints, float[] dstPoints, int numPoint, int pt_offset, int pt_step);

		public abstract int getType();

		public BaseDataID getBaseDataID()
		{
			return baseDataID;
		}

		public BaseDataID getTargetBaseDataID()
		{
			return targetBaseDataID;
		}

		/// <summary>
		/// False when the target is the destination base, so the points are already in final
		/// space.
		/// </summary>
		public bool needTransform()
		{
			return targetBaseDataID != null && targetBaseDataID != BaseDataID.DST_BASE_ID();
		}

		protected void interpolateOpacity(ModelContext mdc, PivotManager pivotMgr, IBaseContext cdata, bool[] ret_paramOutside)
		{
			if (pivotOpacity == null)
			{
				cdata.interpolatedOpacity = 1;
			}
			else
			{
				cdata.interpolatedOpacity = PivotInterpolator.InterpolateFloats(mdc, pivotMgr, ret_paramOutside, pivotOpacity);
			}
		}
	}
}
