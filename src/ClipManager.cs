/*
 * Builds clip contexts that group drawables by their set of clip IDs. Each frame, it renders the
 * mask drawables of every context into one shared render texture. AssignClipContexts must run
 * first: it creates or reuses a context per distinct ID set, records the clipped drawables and
 * points each clipped drawable's context at the context. DrawMasks then measures each context's
 * clipped area and spreads the contexts in use over the texture's four color channels in
 * sub-rectangles. It builds a matrix for drawing masks and one for drawing clipped parts, and
 * draws the masks through its own ClipDrawParam. Mask textures come from a static pool of
 * temporary render textures stamped with frame numbers.
 */
using System.Collections.Generic;
using UnityEngine;
namespace live2d
{
	internal class ClipManager
	{
		/// <summary>
		/// One set of mask regions per color channel, matching the four entries of CHANNEL_COLORS.
		/// </summary>
		internal const int CHANNEL_COUNT = 4;
		internal const bool RENDER_TEXTURE_USE_MIPMAP = false;
		internal const FilterMode RENDER_TEXTURE_FILTER_MODE = FilterMode.Bilinear;
		internal RenderTexture maskRenderTexture;
		internal List<ClipContext> clipContextList = new List<ClipContext>();
		/// <summary>
		/// Built for mask setup, so its drawLast skips the render-event check.
		/// </summary>
		private ClipDrawParam drawParamClip = new ClipDrawParam(true);

		internal void Release()
		{
			this.drawParamClip.ReleaseResources();
		}

		/// <summary>
		/// drawDataList and drawContextList must be parallel, with index i describing the same
		/// drawable, and every entry must be a DrawableBase. Drawables with null clip IDs are left
		/// unclipped.
		/// </summary>
		internal void AssignClipContexts(ModelContext modelContext, List<IDrawData> drawDataList, List<IDrawContext> drawContextList)
		{
			bool hasClipping = false;
			int i = 0;
			int count = drawDataList.Count;
			while (i < count)
			{
				DrawableBase drawable = (DrawableBase)drawDataList[i];
				DrawDataID[] clipIDs = drawable.GetClipIDs();
				if (clipIDs != null)
				{
					ClipContext clipContext = FindSameClipContext(clipIDs);
					if (clipContext == null)
					{
						clipContext = new ClipContext(this, modelContext, clipIDs);
						clipContextList.Add(clipContext);
					}
					DrawDataID drawDataID = drawable.getDrawDataID();
					int drawDataIndex = modelContext.getDrawDataIndex(drawDataID);
					clipContext.AddClippedDrawContext(drawDataID, drawDataIndex);
					IDrawContext drawContext = drawContextList[i];
					drawContext.clipBufPre_clipContext = clipContext;
					hasClipping = true;
				}
				i++;
			}
			// Render-texture support is checked once, on the first call that finds any clipping.
			if (ClipManager.firstError_isProIfUnity4)
			{
				if (hasClipping)
				{
					ClipManager.firstError_isProIfUnity4 = false;
					if (!MaterialUtil.IsRenderTextureSupported())
					{
						Debug.LogError("Clipping mask is not supported with Unity4 Free.\nPlease use Unity4 Pro or Unity5.");
					}
				}
			}
		}

		/// <summary>
		/// Matches regardless of order: each ID of an existing context is looked up among clipIDs,
		/// so {A,B} matches {B,A}. Lists of different lengths never match.
		/// </summary>
		private ClipContext FindSameClipContext(DrawDataID[] clipIDs)
		{
			int i = 0;
			int count = this.clipContextList.Count;
			while (i < count)
			{
				ClipContext clipContext = this.clipContextList[i];
				int idCount = clipContext.clipIDList.Length;
				if (idCount == clipIDs.Length)
				{
					int sameCount = 0;
					int j = 0;
					while (j < idCount)
					{
						DrawDataID id = clipContext.clipIDList[j];
						int k = 0;
						while (k < idCount)
						{
							if (clipIDs[k] == id)
							{
								sameCount++;
								break;
							}
							k++;
						}
						j++;
					}
					if (sameCount == idCount)
					{
						return clipContext;
					}
				}
				i++;
			}
			return null;
		}

		/// <summary>
		/// The first call in a frame releases textures unused for two frames. A texture stamped
		/// with the previous frame is reused and restamped; otherwise a new square ARGB32 temporary
		/// texture of the configured size is allocated. At frame 10, a texture stamped 9 becomes
		/// 10, and a second call in frame 10 allocates another.
		/// </summary>
		public static RenderTexture GetMaskTexture()
		{
			int frameCount = Time.frameCount;
			if (frameCount != ClipManager.lastFrameCount)
			{
				ClipManager.lastFrameCount = frameCount;
				ClipManager.ReleaseUnusedMaskTextures();
			}
			RenderTexture renderTexture = null;
			foreach (MaskTexture current in ClipManager.maskTextures)
			{
				if (current.Texture != null)
				{
					if (current.frameNo == frameCount - 1)
					{
						current.frameNo = frameCount;
						renderTexture = current.Texture;
						break;
					}
				}
			}
			if (renderTexture == null)
			{
				int clippingMaskBufferSize = Live2D.getClippingMaskBufferSize();
				renderTexture = RenderTexture.GetTemporary(clippingMaskBufferSize, clippingMaskBufferSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
				ClipManager.maskTextures.Add(new MaskTexture(frameCount, renderTexture));
				renderTexture.filterMode = RENDER_TEXTURE_FILTER_MODE;
				ClipManager.totalTexCount++;
			}
			return renderTexture;
		}

		/// <summary>
		/// Releases textures whose last use was two or more frames ago; for example at frame 10 a
		/// texture stamped 8 or earlier goes back to the pool, while one stamped 9 stays for reuse.
		/// </summary>
		public static void ReleaseUnusedMaskTextures()
		{
			int frameCount = Time.frameCount;
			foreach (MaskTexture current in ClipManager.maskTextures)
			{
				if (current.Texture != null && current.frameNo <= frameCount - 2)
				{
					RenderTexture.ReleaseTemporary(current.Texture);
					// NOT_USED_FRAME can never equal a recent frame number, so a cleared entry is
					// never handed out again while it stays in the list.
					current.frameNo = NOT_USED_FRAME;
					current.Texture = null;
					ClipManager.totalTexCount--;
				}
			}
		}

		/// <summary>
		/// Unlike the per-frame release, this also empties the list, so the pool starts over.
		/// </summary>
		public static void ReleaseAllMaskTextures()
		{
			foreach (MaskTexture current in ClipManager.maskTextures)
			{
				if (current.Texture != null)
				{
					RenderTexture.ReleaseTemporary(current.Texture);
					current.frameNo = NOT_USED_FRAME;
					current.Texture = null;
					ClipManager.totalTexCount--;
				}
			}
			ClipManager.maskTextures.Clear();
		}

		internal void DrawMasks(ModelContext modelContext, BatchedDrawParam drawParam)
		{
			// Bounds and isUsing are recomputed for every context before any layout, and nothing
			// is drawn when no context is in use.
			int usingCount = 0;
			for (int i = 0; i < this.clipContextList.Count; i++)
			{
				ClipContext clipContext = this.clipContextList[i];
				ClipManager.CalcClippedDrawTotalBounds(modelContext, clipContext);
				if (clipContext.isUsing)
				{
					usingCount++;
				}
			}
			if (usingCount > 0)
			{
				// The current render target is kept and restored after the masks are drawn.
				RenderTexture active = RenderTexture.active;
				this.maskRenderTexture = ClipManager.GetMaskTexture();
				float[] matrix = drawParam.getMatrix();
				// The main draw parameter's matrix and textures are copied in, so masks project
				// and sample the same way as the model.
				this.drawParamClip.setupDraw();
				this.drawParamClip.setMatrix(matrix);
				List<Texture2D> list = drawParam.GetTextures();
				for (int j = 0; j < list.Count; j++)
				{
					this.drawParamClip.SetTexture(j, list[j]);
				}
				// Regions go in list order to the usingCount contexts in use; the others get none.
				this.SetupLayoutBounds(usingCount);
				this.maskRenderTexture.DiscardContents(true, true);
				RenderTexture.active = this.maskRenderTexture;
				// Clears color only, to white, leaving depth untouched.
				GL.Clear(false, true, Color.white);
				for (int l = 0; l < this.clipContextList.Count; l++)
				{
					ClipContext context = this.clipContextList[l];
					LDRectF allClippedDrawRect = context.allClippedDrawRect;
					LDRectF layoutBounds = context.layoutBounds;
					// The model bounds are expanded by 5% of their width and height; a width of
					// 200 gives 10.
					float margin = 0.05f;
					ClipManager.tmpBoundsOnModel.setRect(allClippedDrawRect);
					ClipManager.tmpBoundsOnModel.expand(allClippedDrawRect.width * margin, allClippedDrawRect.height * margin);
					// Maps the expanded model bounds onto the layout rectangle; a layout width of
					// 0.5 over an expanded width of 220 gives 0.5/220.
					float scaleX = layoutBounds.width / ClipManager.tmpBoundsOnModel.width;
					float scaleY = layoutBounds.height / ClipManager.tmpBoundsOnModel.height;
					// The mask matrix adds a scale by 2 and a shift by -1, which turn the layout's
					// 0..1 range into -1..1. The draw matrix built next omits these steps and
					// stays in 0..1.
					ClipManager.tmpMatrix.Identity();
					ClipManager.tmpMatrix.Translate(-1f, -1f, 0f);
					ClipManager.tmpMatrix.Scale(2f, 2f, 1f);
					ClipManager.tmpMatrix.Translate(layoutBounds.x, layoutBounds.y, 0f);
					ClipManager.tmpMatrix.Scale(scaleX, scaleY, 1f);
					ClipManager.tmpMatrix.Translate(-ClipManager.tmpBoundsOnModel.x, -ClipManager.tmpBoundsOnModel.y, 0f);
					ClipManager.tmpMatrixForMask.CopyFrom(ClipManager.tmpMatrix);
					ClipManager.tmpMatrix.Identity();
					ClipManager.tmpMatrix.Translate(layoutBounds.x, layoutBounds.y, 0f);
					ClipManager.tmpMatrix.Scale(scaleX, scaleY, 1f);
					ClipManager.tmpMatrix.Translate(-ClipManager.tmpBoundsOnModel.x, -ClipManager.tmpBoundsOnModel.y, 0f);
					ClipManager.tmpMatrixForDraw.CopyFrom(ClipManager.tmpMatrix);
					// Copied by flat index, so the context matrices keep the element order of
					// GetElements.
					float[] maskElements = ClipManager.tmpMatrixForMask.GetElements();
					for (int m = 0; m < 16; m++)
					{
						context.matrixForMask[m] = maskElements[m];
					}
					float[] drawElements = ClipManager.tmpMatrixForDraw.GetElements();
					for (int n = 0; n < 16; n++)
					{
						context.matrixForDraw[n] = drawElements[n];
					}
					int[] clippingMaskDrawIndexList = context.clippingMaskDrawIndexList;
					int maskCount = clippingMaskDrawIndexList.Length;
					for (int k = 0; k < maskCount; k++)
					{
						int drawDataIndex = clippingMaskDrawIndexList[k];
						IDrawData drawData = modelContext.getDrawData(drawDataIndex);
						IDrawContext drawContext = modelContext.getDrawContext(drawDataIndex);
						// Setting the context as mask context puts each context's mask meshes in
						// batches of their own.
						this.drawParamClip.SetClipContextMask(context);
						drawData.draw(this.drawParamClip, modelContext, drawContext);
					}
				}
				// The masks of all contexts are drawn in this single call, then the mask context
				// is cleared so later batches do not carry it.
				this.drawParamClip.drawLast();
				RenderTexture.active = active;
				this.drawParamClip.SetClipContextMask(null);
			}
		}

		/// <summary>
		/// Unions the point bounds of every available clipped drawable; points are flat x,y pairs.
		/// Points (1,2) and (3,-1) give the rect (1,-1,2,3). Each clipped drawable's context must
		/// be a TextureMeshContext. When nothing is available the rect is zero and isUsing is
		/// false.
		/// </summary>
		private static void CalcClippedDrawTotalBounds(ModelContext modelContext, ClipContext clipContext)
		{
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = -float.MaxValue;
			float maxY = -float.MaxValue;
			int count = clipContext.clippedDrawContextList.Count;
			for (int i = 0; i < count; i++)
			{
				ClippedDrawInfo clippedDrawInfo = clipContext.clippedDrawContextList[i];
				int drawDataIndex = clippedDrawInfo.drawDataIndex;
				TextureMesh.TextureMeshContext drawContext = modelContext.getDrawContext(drawDataIndex) as TextureMesh.TextureMeshContext;
				if (drawContext.isAvailable())
				{
					float[] points = drawContext.GetTransformedPoints();
					int pointCount = points.Length;
					float localMinX = float.MaxValue;
					float localMinY = float.MaxValue;
					float localMaxX = -float.MaxValue;
					float localMaxY = -float.MaxValue;
					for (int j = 0; j < pointCount; j += 2)
					{
						float x = points[j];
						float y = points[j + 1];
						if (x < localMinX)
						{
							localMinX = x;
						}
						if (x > localMaxX)
						{
							localMaxX = x;
						}
						if (y < localMinY)
						{
							localMinY = y;
						}
						if (y > localMaxY)
						{
							localMaxY = y;
						}
					}
					// A drawable with no points leaves the totals as they are.
					if (localMinX != float.MaxValue)
					{
						if (localMinX < minX)
						{
							minX = localMinX;
						}
						if (localMinY < minY)
						{
							minY = localMinY;
						}
						if (localMaxX > maxX)
						{
							maxX = localMaxX;
						}
						if (localMaxY > maxY)
						{
							maxY = localMaxY;
						}
					}
				}
			}
			if (minX == float.MaxValue)
			{
				clipContext.allClippedDrawRect.setRect(0f, 0f, 0f, 0f);
				clipContext.isUsing = false;
			}
			else
			{
				clipContext.isUsing = true;
				float width = maxX - minX;
				float height = maxY - minY;
				clipContext.allClippedDrawRect.setRect(minX, minY, width, height);
			}
		}

		/// <summary>
		/// Spreads the contexts in use over the four channels, with the first remainder channels
		/// taking one more; for example 6 contexts give 2,2,1,1. Within a channel, 1 fills it, 2
		/// split it into halves, up to 4 use a 2×2 grid and up to 9 a 3×3 grid.
		/// </summary>
		private void SetupLayoutBounds(int usingClipCount)
		{
			int countPerChannel = usingClipCount / CHANNEL_COUNT;
			int remainder = usingClipCount % CHANNEL_COUNT;
			int contextIndex = 0;
			for (int i = 0; i < CHANNEL_COUNT; i++)
			{
				int layoutCount = countPerChannel + ((i < remainder) ? 1 : 0);
				if (layoutCount != 0)
				{
					if (layoutCount == 1)
					{
						ClipContext clipContext = this.NextUsingContext(ref contextIndex);
						clipContext.layoutChannelNo = i;
						clipContext.layoutBounds.setRect(0f, 0f, 1f, 1f);
					}
					else
					{
						if (layoutCount == 2)
						{
							for (int j = 0; j < layoutCount; j++)
							{
								int column = j % 2;
								ClipContext clipContext = this.NextUsingContext(ref contextIndex);
								clipContext.layoutChannelNo = i;
								clipContext.layoutBounds.setRect(column * 0.5f, 0f, 0.5f, 1f);
							}
						}
						else
						{
							if (layoutCount <= 4)
							{
								for (int k = 0; k < layoutCount; k++)
								{
									int column = k % 2;
									int row = k / 2;
									ClipContext clipContext = this.NextUsingContext(ref contextIndex);
									clipContext.layoutChannelNo = i;
									clipContext.layoutBounds.setRect(column * 0.5f, row * 0.5f, 0.5f, 0.5f);
								}
							}
							else
							{
								if (layoutCount <= 9)
								{
									for (int l = 0; l < layoutCount; l++)
									{
										int column = l % 3;
										int row = l / 3;
										ClipContext clipContext = this.NextUsingContext(ref contextIndex);
										clipContext.layoutChannelNo = i;
										// Cells are thirds; l=4 gives column 1, row 1, which
										// starts at (1/3,1/3).
										clipContext.layoutBounds.setRect(column / 3f, row / 3f, 0.333333343f, 0.333333343f);
									}
								}
								else
								{
									// More than 9 in one channel (over 36 contexts in use) gets an
									// error and those contexts receive no bounds.
									UtDebug.error("not supported mask count : " + layoutCount);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The context in use at index or after it; index moves past it.
		/// </summary>
		private ClipContext NextUsingContext(ref int index)
		{
			// SetupLayoutBounds asks at most usingCount times, so an in-use context is always
			// found.
			while (!this.clipContextList[index].isUsing)
			{
				index++;
			}
			return this.clipContextList[index++];
		}

		/// <summary>
		/// Channels 0 to 3 map to red, green, blue and alpha; channelNo must be in that range.
		/// </summary>
		internal static Color GetChannelColor(int channelNo)
		{
			return ClipManager.CHANNEL_COLORS[channelNo];
		}

		/// <summary>
		/// Scratch values shared by every DrawMasks call, across all instances.
		/// </summary>
		private static Matrix44 tmpModelToViewMatrix = new Matrix44();
		private static Matrix44 tmpMatrix = new Matrix44();
		private static Matrix44 tmpMatrixForMask = new Matrix44();
		private static Matrix44 tmpMatrixForDraw = new Matrix44();
		private static LDPointF tmpPt = default(LDPointF);
		private static LDRectF tmpBoundsOnView = default(LDRectF);
		private static LDRectF tmpBoundsOnModel = default(LDRectF);
		private static List<MaskTexture> maskTextures = new List<MaskTexture>();
		/// <summary>
		/// Starts at -1, so the first GetMaskTexture call always runs the release.
		/// </summary>
		private static int lastFrameCount = -1;
		private static int totalTexCount = 0;
		private static bool firstError_clipInNotUpdate = true;

		private const int NOT_USED_FRAME = -100;
		private static bool firstError_isProIfUnity4 = true;
		private static Color[] CHANNEL_COLORS = new Color[]
		{
			new Color(1f, 0f, 0f, 0f),
			new Color(0f, 1f, 0f, 0f),
			new Color(0f, 0f, 1f, 0f),
			new Color(0f, 0f, 0f, 1f)
		};

		/// <summary>
		/// A pooled texture and the frame it was last handed out in.
		/// </summary>
		internal class MaskTexture
		{
			internal RenderTexture Texture;
			internal int frameNo = NOT_USED_FRAME;

			internal MaskTexture(int frameNo, RenderTexture texture)
			{
				this.Texture = texture;
				this.frameNo = frameNo;
			}
		}

		/// <summary>
		/// One per distinct clip-ID set. clippingMaskDrawIndexList is parallel to clipIDList and
		/// holds the mask drawables' indices.
		/// </summary>
		internal class ClipContext
		{
			private ClipManager owner;
			internal DrawDataID[] clipIDList;
			internal int[] clippingMaskDrawIndexList;
			/// <summary>
			/// The drawables clipped by this context's masks.
			/// </summary>
			internal List<ClippedDrawInfo> clippedDrawContextList = new List<ClippedDrawInfo>();
			/// <summary>
			/// Recomputed by CalcClippedDrawTotalBounds on each DrawMasks call.
			/// </summary>
			internal bool isUsing;
			/// <summary>
			/// Channel and 0..1 rectangle assigned by SetupLayoutBounds.
			/// </summary>
			internal int layoutChannelNo;
			internal LDRectF layoutBounds = default(LDRectF);
			internal LDRectF allClippedDrawRect = default(LDRectF);
			/// <summary>
			/// Filled in DrawMasks on each pass.
			/// </summary>
			internal Matrix4x4 matrixForMask;
			internal Matrix4x4 matrixForDraw;

			public ClipContext(ClipManager manager, ModelContext modelContext, DrawDataID[] clipIDs)
			{
				this.owner = manager;
				this.clipIDList = clipIDs;
				this.clippingMaskDrawIndexList = new int[clipIDs.Length];
				for (int i = 0; i < clipIDs.Length; i++)
				{
					this.clippingMaskDrawIndexList[i] = modelContext.getDrawDataIndex(clipIDs[i]);
				}
			}

			public void AddClippedDrawContext(DrawDataID drawDataID, int drawDataIndex)
			{
				ClippedDrawInfo clippedDrawInfo = new ClippedDrawInfo(drawDataID, drawDataIndex);
				this.clippedDrawContextList.Add(clippedDrawInfo);
			}

			public ClipManager GetOwner()
			{
				return this.owner;
			}
		}

		internal class ClippedDrawInfo
		{
			public DrawDataID drawDataID;
			public int drawDataIndex;
			public LDRectF rect = default(LDRectF);

			internal ClippedDrawInfo(DrawDataID drawDataID, int drawDataIndex)
			{
				this.drawDataID = drawDataID;
				this.drawDataIndex = drawDataIndex;
			}
		}
	}
}
