namespace live2d
{
	public static class Live2D
	{
		/// <summary>
		/// False: a drawable whose parameters fall outside its keys keeps its last opacity and is
		/// not drawn.
		/// </summary>
		public const bool L2D_OUTSIDE_PARAM_AVAILABLE = false;

		private const int CLIPPING_MASK_BUFFER_SIZE = 256;

		/// <summary>
		/// The side, in pixels, of the square render texture that holds the clipping masks.
		/// </summary>
		public static int getClippingMaskBufferSize()
		{
			return CLIPPING_MASK_BUFFER_SIZE;
		}

		/// <summary>
		/// Releases the state that all models share: the materials, the mask textures and the ID
		/// tables. Models loaded before this are not to be drawn again; load them anew.
		/// </summary>
		public static void dispose()
		{
			MaterialCache.Release();
			ClipManager.ReleaseAllMaskTextures();
			ID.releaseStored_notForClientCall();
		}
	}
}
