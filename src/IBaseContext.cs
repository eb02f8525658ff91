/*
 * Holds one deformer's per-context flags and factors: available starts true, outside-parameter
 * false, and the opacity and scale values at 1; each has a getter, and each but the interpolated
 * opacity has a setter.
 */
namespace live2d
{
	/// <summary>
	/// A deformer's state in one model context, made by its init.
	/// </summary>
	public class IBaseContext : IContextData
	{
		public IBaseData srcPtr;
		private bool available = true;
		private bool outsideParam;
		/// <summary>
		/// Written directly by IBaseData.interpolateOpacity, which sets 1 when the deformer has no
		/// per-key opacities and the interpolated value otherwise.
		/// </summary>
		internal float interpolatedOpacity = 1;
		private float totalOpacity = 1;
		private float totalScale = 1;

		public IBaseContext(IBaseData src)
		{
			srcPtr = src;
		}

		public bool isAvailable()
		{
			return available;
		}

		public void setAvailable(bool available)
		{
			this.available = available;
		}

		public bool isOutsideParam()
		{
			return outsideParam;
		}

		public void setOutsideParam(bool outsideParam)
		{
			this.outsideParam = outsideParam;
		}

		public float getInterpolatedOpacity()
		{
			return interpolatedOpacity;
		}

		public float getTotalOpacity()
		{
			return totalOpacity;
		}

		public void setTotalOpacity(float totalOpacity)
		{
			this.totalOpacity = totalOpacity;
		}

		public float getTotalScale()
		{
			return totalScale;
		}

		public void setTotalScale_notForClient(float totalScale)
		{
			this.totalScale = totalScale;
		}
	}
}
