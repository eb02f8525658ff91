/*
 * Gives each mesh passed to it its own z, starting at 0 each pass and rising by 0.01 per mesh,
 * then draws every non-empty batch with the shared material cache on its layer. setupDraw resets
 * the depth and applies a positive anisotropy level to the cache.
 */
using UnityEngine;
namespace live2d
{
	internal class DepthDrawParam : BatchedDrawParam
	{
		private const float DELTA_Z = 0.01f;
		protected MaterialCache materialCache;
		private int layer;
		private float depth;

		public DepthDrawParam()
		{
			this.materialCache = MaterialCache.GetInstance();
		}

		private static bool firstError_drawMeshInNotUpdate = true;

		public override void ReleaseResources()
		{
			base.ReleaseResources();
		}

		public override void setupDraw()
		{
			base.setupDraw();
			this.depth = 0f;
			if (0 < this.anisotropy)
			{
				this.materialCache.SetAnisoLevel(this.anisotropy);
			}
		}

		/// <summary>
		/// The third mesh of a pass gets z 0.02, so later meshes sit further along z.
		/// </summary>
		protected override void TransformVertices(Vector3[] vertices)
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].z = this.depth;
			}
			this.depth += DELTA_Z;
		}

		public override void drawLast()
		{
			int i = 0;
			int count = batches.Count;
			while (i < count)
			{
				DrawBatch batch = batches[i];
				if (batch.commands.Count != 0)
				{
					int textureNo = batch.textureNo;
					// Batches whose texture number has no slot are not drawn.
					if (textures.Count > textureNo)
					{
						Texture2D texture = textures[textureNo];
						this.materialCache.SetupDrawMaterial(this, batch, texture);
						this.materialCache.DrawMesh(batch, unityMatrix, null, this.layer);
					}
				}
				i++;
			}
		}
	}
}
