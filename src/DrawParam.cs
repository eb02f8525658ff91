using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// The state a drawable draws with: the model matrix, the colour and texture settings and the
	/// clipping step. Subclasses turn drawTexture calls into engine draws.
	/// </summary>
	public abstract class DrawParam
	{
		internal enum ClippingMethod
		{
			Alpha,
			BufferPre
		}

		/// <summary>
		/// BufferPre draws every mask into a shared render texture before the model; it is the
		/// method ClipManager implements.
		/// </summary>
		internal static ClippingMethod CLIP_METHOD = ClippingMethod.BufferPre;

		/// <summary>
		/// Column-major 4x4, identity at first.
		/// </summary>
		protected float[] matrix = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		protected int drawStep;
		protected bool culling;
		protected int colorGroupNo = -1;
		internal int clippingProcess;
		protected float baseRed = 1;
		protected float baseGreen = 1;
		protected float baseBlue = 1;
		protected float baseAlpha = 1;
		/// <summary>
		/// 0 leaves the textures' own anisotropic level alone.
		/// </summary>
		internal int anisotropy;
		protected Dictionary<int, ColorConverter> colorConverterList = new Dictionary<int, ColorConverter>();
		internal List<TextureInfo> texturesInfo = new List<TextureInfo>();
		protected bool isTextureColorDirty;

		internal class TextureInfo
		{
			internal float r = 1;
			internal float g = 1;
			internal float b = 1;
		}

		public void setMatrix(float[] m)
		{
			System.Array.Copy(m, matrix, 16);
		}

		public float[] getMatrix()
		{
			return matrix;
		}

		public void setCulling(bool culling)
		{
			this.culling = culling;
		}

		/// <summary>
		/// Sets the colour group of the drawables that follow; -1 is none.
		/// </summary>
		public void setColorGroupNo(int colorGroupNo)
		{
			this.colorGroupNo = colorGroupNo;
		}

		/// <summary>
		/// The converter of a colour group, or null when it has none.
		/// </summary>
		internal virtual ColorConverter GetColorConverter(int colorGroupNo)
		{
			ColorConverter converter;
			colorConverterList.TryGetValue(colorGroupNo, out converter);
			return converter;
		}

		/// <summary>
		/// Makes sure texture slot no has its info, and marks the vertex colours to be written
		/// again.
		/// </summary>
		protected void createTextureInfo(int no)
		{
			while (texturesInfo.Count <= no)
			{
				texturesInfo.Add(new TextureInfo());
			}
			isTextureColorDirty = true;
		}

		protected void releaseDrawParam()
		{
			colorConverterList.Clear();
			texturesInfo.Clear();
		}

		public abstract void setupDraw();

		public abstract void drawLast();

		public abstract void setCurrentDDID(DrawDataID id);

		public abstract void releaseModelTextureNo(int no);

		public abstract void drawTexture(int textureNo, int vertexCount, ushort[] indexArray, float[] vertexArray, float[] uvArray, float opacity, int colorType);
	}
}
