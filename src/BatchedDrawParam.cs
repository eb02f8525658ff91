/*
 * Groups the meshes passed to drawTexture into batches that share texture, culling, color type,
 * color group, clipping process and both clip contexts, so that a subclass's drawLast can issue
 * one draw per batch. setupDraw must run at the start of each pass: it empties every batch's
 * command list, rewinds the batch cursor and copies the flat matrix into unityMatrix. On each
 * drawTexture call, the DrawCommand cached under the current draw-data ID is reused. Its mesh is
 * built on first use; after that only positions and colors are rewritten. The command is then
 * appended to the batch at the cursor, or to the next batch if the state differs. Subclasses
 * supply TransformVertices to set each vertex's z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace live2d
{
	internal abstract class BatchedDrawParam : DrawParam
	{
		internal const int MAX_TEXTURE = 9999;
		/// <summary>
		/// One command per draw-data ID string, kept across passes so a drawable's mesh is reused
		/// instead of rebuilt every frame.
		/// </summary>
		protected Dictionary<string, DrawCommand> commandsCache;
		/// <summary>
		/// Batches persist across passes and setupDraw only clears their command lists, so this
		/// list only grows; entries the cursor does not reach keep empty lists, which drawLast
		/// skips.
		/// </summary>
		protected List<DrawBatch> batches;
		protected DrawDataID currentDDID;
		/// <summary>
		/// Index into batches of the batch being filled; consecutive draws with matching state
		/// share it.
		/// </summary>
		protected int batchIndex;
		/// <summary>
		/// Indexed by texture number; slots never given a texture stay null.
		/// </summary>
		protected List<Texture2D> textures;
		protected Dictionary<int, bool> reserveTextureNo;
		/// <summary>
		/// Column-major copy of the flat matrix, made in setupDraw and used by the subclasses' mesh
		/// draws.
		/// </summary>
		protected Matrix4x4 unityMatrix;

		/// <summary>
		/// The mask context is set while masks are drawn and the draw context while clipped parts
		/// are drawn; both are part of batch state, so a change in either starts a new batch.
		/// </summary>
		protected ClipManager.ClipContext clipBufPre_clipContextMask;
		protected ClipManager.ClipContext clipBufPre_clipContextDraw;

		protected abstract void TransformVertices(Vector3[] vertices);

		public abstract override void drawLast();

		public BatchedDrawParam()
		{
			this.commandsCache = new Dictionary<string, DrawCommand>();
			this.batches = new List<DrawBatch>();
			this.textures = new List<Texture2D>();
			this.reserveTextureNo = new Dictionary<int, bool>();
			this.unityMatrix = default(Matrix4x4);
			this.clipBufPre_clipContextMask = null;
			this.clipBufPre_clipContextDraw = null;
		}

		/// <summary>
		/// Destroys the meshes of every cached command and every batch. Commands stay in the cache
		/// with a null mesh, so a later drawTexture builds a fresh mesh for them.
		/// </summary>
		public virtual void ReleaseResources()
		{
			base.releaseDrawParam();
			foreach (DrawCommand current in this.commandsCache.Values)
			{
				current.ReleaseMesh();
			}
			int i = 0;
			int count = this.batches.Count;
			while (i < count)
			{
				this.batches[i].DisposeMesh();
				i++;
			}
		}

		internal void SetClipContextMask(ClipManager.ClipContext clipContext)
		{
			this.clipBufPre_clipContextMask = clipContext;
		}

		internal void SetClipContextDraw(ClipManager.ClipContext clipContext)
		{
			this.clipBufPre_clipContextDraw = clipContext;
		}

		public void SetMatrix(Matrix4x4 matrix4x4)
		{
			// Uses the same flat index order as the copy in setupDraw, so element i of the matrix
			// given here lands at element i of unityMatrix.
			for (int i = 0; i < 16; i++)
			{
				this.matrix[i] = matrix4x4[i];
			}
		}

		public override void setupDraw()
		{
			// Only the command lists are cleared; the batch objects and their meshes stay for
			// reuse.
			int i = 0;
			int count = batches.Count;
			while (i < count)
			{
				DrawBatch batch = batches[i];
				batch.commands.Clear();
				i++;
			}
			drawStep = 0;
			batchIndex = 0;
			// setCurrentDDID must be called before drawTexture in each pass, because drawTexture
			// calls ToString on this value.
			currentDDID = null;
			for (int j = 0; j < 16; j++)
			{
				unityMatrix[j] = matrix[j];
			}
		}

		public List<Texture2D> GetTextures()
		{
			return this.textures;
		}

		protected bool ShouldDraw(int textureNo, int vertexCount, ushort[] indexArray, float[] vertexArray, float[] uvArray, float opacity, int colorType)
		{
			// Near-transparent parts (opacity below 0.01) are skipped only when no mask context is
			// set and clippingProcess is 0; otherwise they are still drawn.
			if (opacity < 0.01 && this.clipBufPre_clipContextMask == null && this.clippingProcess == 0)
			{
				return false;
			}
			// With two texture slots, texture number 2 is skipped. A slot that exists but holds
			// null still passes.
			if (this.textures.Count <= textureNo)
			{
				return false;
			}
			return true;
		}

		public void SetTexture(int textureNo, Texture2D texture)
		{
			// Pads with nulls up to the requested slot. For example, with one slot and textureNo
			// 3, nulls are added at 1, 2 and 3, then slot 3 is set.
			if (this.textures.Count < textureNo + 1)
			{
				for (int i = this.textures.Count; i < textureNo + 1; i++)
				{
					this.textures.Add(null);
				}
			}
			this.textures[textureNo] = texture;
			this.createTextureInfo(textureNo);
		}

		public override void setCurrentDDID(DrawDataID id)
		{
			this.currentDDID = id;
		}

		public override void releaseModelTextureNo(int no)
		{
			this.ClearTexture(no);
			// Only flips an existing key; a texture number never reserved gains no entry.
			if (this.reserveTextureNo.ContainsKey(no))
			{
				this.reserveTextureNo[no] = false;
			}
		}

		internal void ClearTexture(int textureNo)
		{
			// The list length is kept and an out-of-range number is ignored, so later texture
			// numbers keep their slots.
			if (this.textures.Count > textureNo)
			{
				this.textures[textureNo] = null;
			}
		}

		protected DrawBatch GetOrCreateBatch(int textureNo, int colorType)
		{
			// Only reached with an empty list or after the cursor has moved past the last batch,
			// so a new batch is added at the cursor.
			if (this.batches.Count <= this.batchIndex)
			{
				this.batches.Add(new DrawBatch());
			}
			else
			{
				DrawBatch current = this.batches[this.batchIndex];
				// A batch left from the previous pass still holds that pass's state; if it
				// differs, the cursor moves on and this batch stays empty for the pass.
				if (!current.MatchesState(textureNo, this.culling, colorType, this.colorGroupNo, this.clippingProcess, this.clipBufPre_clipContextMask, this.clipBufPre_clipContextDraw))
				{
					this.batchIndex++;
					if (this.batches.Count <= this.batchIndex)
					{
						this.batches.Add(new DrawBatch());
					}
				}
			}
			// The state is written every time, so a reused or new batch records the current state
			// for the next MatchesState check.
			DrawBatch batch = this.batches[this.batchIndex];
			batch.textureNo = textureNo;
			batch.colorGroupNo = this.colorGroupNo;
			batch.colorType = colorType;
			batch.culling = this.culling;
			batch.clippingProcess = this.clippingProcess;
			batch.clipBufPre_clipContextMask = this.clipBufPre_clipContextMask;
			batch.clipBufPre_clipContextDraw = this.clipBufPre_clipContextDraw;
			return batch;
		}

		protected DrawCommand GetOrCreateCommand(string key)
		{
			DrawCommand command;
			if (!this.commandsCache.ContainsKey(key))
			{
				command = new DrawCommand();
				this.commandsCache.Add(key, command);
			}
			else
			{
				command = this.commandsCache[key];
			}
			return command;
		}

		public override void drawTexture(int textureNo, int vertexCount, ushort[] indexArray, float[] vertexArray, float[] uvArray, float opacity, int colorType)
		{
			if (!this.ShouldDraw(textureNo, vertexCount, indexArray, vertexArray, uvArray, opacity, colorType))
			{
				return;
			}
			// The key ties each drawable to one cached command and so to one mesh.
			string str = this.currentDDID.ToString();
			DrawParam.TextureInfo textureInfo = this.texturesInfo[textureNo];
			// Tinted by the texture's color info; opacity is applied later, in CreateCommandMesh.
			Color baseColor = new Color(this.baseRed * textureInfo.r, this.baseGreen * textureInfo.g, this.baseBlue * textureInfo.b, this.baseAlpha);
			DrawCommand command = this.GetOrCreateCommand(str);
			// A null mesh means either first use or a mesh destroyed by ReleaseResources; both
			// rebuild from the arrays.
			if (command.combine.mesh == null)
			{
				command.SetMesh(this.CreateCommandMesh(vertexArray, uvArray, indexArray, opacity, baseColor));
			}
			else
			{
				this.UpdateCommandMesh(command, vertexArray, uvArray, indexArray, opacity, baseColor, textureInfo);
			}
			// Looked up after the mesh is ready, so the command joins the batch whose state
			// matches this call.
			DrawBatch batch = this.GetOrCreateBatch(textureNo, colorType);
			batch.commands.Add(command);
			this.drawStep++;
		}

		/// <summary>
		/// Rewrites positions from vertexArray, two floats per vertex, into the cached array and
		/// the mesh. Colors are replaced only when the dirty flag is set or the stored color
		/// differs from the base color and opacity. UVs and triangles are left as built.
		/// </summary>
		private void UpdateCommandMesh(DrawCommand command, float[] vertexArray, float[] uvArray, ushort[] indexArray, float opacity, Color baseColor, DrawParam.TextureInfo textureInfo)
		{
			Mesh mesh = command.combine.mesh;
			Color gainColor = command.color;
			Vector3[] vertices = command.vertices;
			// The count comes from the cached array, so vertexArray must hold at least twice that
			// many floats.
			int vertexCount = vertices.Length;
			int j = 0;
			while (j < vertexCount)
			{
				vertices[j].x = vertexArray[j * 2];
				vertices[j].y = vertexArray[j * 2 + 1];
				j++;
			}
			// The subclass sets z here; in DepthDrawParam this also advances the depth for the
			// next mesh.
			TransformVertices(vertices);
			mesh.vertices = vertices;
			if (this.isTextureColorDirty || gainColor.a != this.baseAlpha * opacity || gainColor.r != this.baseRed || gainColor.g != this.baseGreen || gainColor.b != this.baseBlue)
			{
				Color[] vertexColors = command.colors;
				int colorCount = vertexColors.Length;
				gainColor.a = this.baseAlpha * opacity;
				gainColor.r = this.baseRed * textureInfo.r;
				gainColor.g = this.baseGreen * textureInfo.g;
				gainColor.b = this.baseBlue * textureInfo.b;
				for (int k = 0; k < colorCount; k++)
				{
					vertexColors[k] = gainColor;
				}
				mesh.colors = vertexColors;
				this.isTextureColorDirty = false;
			}
		}

		/// <summary>
		/// Builds one vertex per float pair, so 8 floats give 4 vertices. UV v is flipped, so 0.25
		/// becomes 0.75. Indices are widened from ushort to int. Every vertex gets one color whose
		/// alpha is baseColor.a times opacity.
		/// </summary>
		public Mesh CreateCommandMesh(float[] vertexArray, float[] uvArray, ushort[] indexArray, float opacity, Color baseColor)
		{
			Mesh mesh = new Mesh();
			// Marks the mesh for frequent updates, since UpdateCommandMesh rewrites its vertices
			// and colors.
			mesh.MarkDynamic();
			mesh.Optimize();
			Vector3[] vertices = new Vector3[vertexArray.Length / 2];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].x = vertexArray[i * 2];
				vertices[i].y = vertexArray[i * 2 + 1];
			}
			TransformVertices(vertices);
			// The UV count follows vertexArray, so uvArray must hold at least as many floats.
			Vector2[] uvs = new Vector2[vertexArray.Length / 2];
			for (int j = 0; j < uvs.Length; j++)
			{
				uvs[j].x = uvArray[j * 2];
				uvs[j].y = 1f - uvArray[j * 2 + 1];
			}
			int[] triangles = new int[indexArray.Length];
			for (int k = 0; k < indexArray.Length; k++)
			{
				triangles[k] = indexArray[k];
			}
			Color color = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a * opacity);
			Color[] colors = new Color[vertexArray.Length / 2];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = color;
			}
			// Vertices are assigned before triangles, because the mesh rejects triangle indices
			// beyond its current vertex count.
			mesh.vertices = vertices;
			mesh.triangles = triangles;
			mesh.uv = uvs;
			mesh.colors = colors;
			return mesh;
		}
	}
}
