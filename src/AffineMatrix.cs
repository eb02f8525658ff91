/*
 * Stores a 2D affine transform as six floats and, on construction, sorts it into bit flags for
 * translation, scale and shear, plus a coarser mode.
 */
namespace live2d
{
	class AffineMatrix
	{
		/// <summary>
		/// Mode only separates identity from pure translation; every other combination stays
		/// MODE_UNKNOWN.
		/// </summary>
		private const int MODE_UNKNOWN = -1;
		private const int MODE_IDENTITY = 0;
		private const int MODE_TRANSLATION = 1;
		/// <summary>
		/// State values are bit flags joined with |: scale plus translation gives 3, and all three
		/// give 7.
		/// </summary>
		private const int STATE_IDENTITY = 0;
		private const int STATE_TRANSLATE = 1;
		private const int STATE_SCALE = 2;
		private const int STATE_SHEAR = 4;
		internal AffineMatrix(float m00, float m10, float m01, float m11, float m02, float m12)
		{
			this.m00 = m00;
			this.m10 = m10;
			this.m01 = m01;
			this.m11 = m11;
			this.m02 = m02;
			this.m12 = m12;
			UpdateState();
		}
		
		private float m10;
		private float m01;
		private float m02;
		private float m12;
		private int state = STATE_IDENTITY;
		/// <summary>
		/// Compares exactly against 0 and 1, so m00 = 0.9999 counts as scaled. Example: (1, 0, 0,
		/// 1, 5, 0) gives STATE_TRANSLATE, and (2, 0, 0, 2, 0, 0) gives STATE_SCALE.
		/// </summary>
		internal void UpdateState()
		{
			if (m01 == 0.0 && m10 == 0.0)
			{
				if (m00 == 1 && m11 == 1)
				{
					if (m02 == 0 && m12 == 0)
					{
						state = STATE_IDENTITY;
						mode = MODE_IDENTITY;
					}
					else
					{
						state = STATE_TRANSLATE;
						mode = MODE_TRANSLATION;
					}
				}
				else
				{
					if (m02 == 0 && m12 == 0)
					{
						state = STATE_SCALE;
						mode = MODE_UNKNOWN;
					}
					else
					{
						state = STATE_SCALE | STATE_TRANSLATE;
						mode = MODE_UNKNOWN;
					}
				}
			}
			else
			{
				if (m00 == 0.0 && m11 == 0.0)
				{
					if (m02 == 0 && m12 == 0)
					{
						state = STATE_SHEAR;
						mode = MODE_UNKNOWN;
					}
					else
					{
						state = STATE_SHEAR | STATE_TRANSLATE;
						mode = MODE_UNKNOWN;
					}
				}
				else
				{
					if (m02 == 0 && m12 == 0)
					{
						state = STATE_SCALE | STATE_SHEAR;
						mode = MODE_UNKNOWN;
					}
					else
					{
						state = STATE_SCALE | STATE_SHEAR | STATE_TRANSLATE;
						mode = MODE_UNKNOWN;
					}
				}
			}
		}
		

		

		private int mode = MODE_UNKNOWN;
		/// <summary>
		/// Field initializers run before the constructor body, so these defaults of 1 are
		/// overwritten there.
		/// </summary>
		private float m00 = 1;
		private float m11 = 1;
	}
}
