/*
 * Draws clip-mask shapes with z flattened to 0, rendering each non-empty batch through the
 * material cache on layer 0 with unityMatrix. When it is not the mask-setup instance and the
 * application is playing, the first drawLast checks once whether it runs inside a render event and
 * logs an error if not. GetColorConverter creates one converter per non-negative color group on
 * first request.
 */
using UnityEngine;
namespace live2d
{
	internal class ClipDrawParam : BatchedDrawParam
	{
		/// <summary>
		/// Static, so the render-event check runs at most once across all instances.
		/// </summary>
		private static bool firstError_drawMeshNowInUpdate = true;
		private bool drawParamForSetupClip;

		public ClipDrawParam(bool forSetupClip)
		{
			this.drawParamForSetupClip = forSetupClip;
		}

		public override void ReleaseResources()
		{
			base.ReleaseResources();
		}

		public override void setupDraw()
		{
			base.setupDraw();
			// Anisotropy is applied to the shared material cache only when positive.
			if (0 < this.anisotropy)
			{
				MaterialCache.GetInstance().SetAnisoLevel(this.anisotropy);
			}
		}

		/// <summary>
		/// Every mask vertex lies at z 0, so mask shapes are not ordered by depth.
		/// </summary>
		protected override void TransformVertices(Vector3[] vertices)
		{
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i].z = 0f;
			}
		}

		public override void drawLast()
		{
			// The instance built for mask setup skips the check.
			if (ClipDrawParam.firstError_drawMeshNowInUpdate && !this.drawParamForSetupClip && Application.isPlaying)
			{
				if (!MaterialUtil.IsCalledFromRenderEvent())
				{
					Debug.LogError("Live2D Cubism 2.1 / RenderMode.DrawMeshNow Error\nlive2dmodel.draw() must be called in OnPostRender() or OnRenderObject() .\n-------------------\n");
				}
				ClipDrawParam.firstError_drawMeshNowInUpdate = false;
			}
			MaterialCache materialCache = MaterialCache.GetInstance();
			int i = 0;
			int count = this.batches.Count;
			while (i < count)
			{
				DrawBatch batch = this.batches[i];
				if (batch.commands.Count != 0)
				{
					int textureNo = batch.textureNo;
					// Batches whose texture number has no slot are not drawn.
					if (this.textures.Count > textureNo)
					{
						Texture2D texture = this.textures[textureNo];
						materialCache.SetupDrawMaterial(this, batch, texture);
						materialCache.DrawMesh(batch, this.unityMatrix, null, 0);
					}
				}
				i++;
			}
		}

		internal override ColorConverter GetColorConverter(int colorGroupNo)
		{
			// A negative group has no converter. Group 3 gets a new converter on its first request
			// and the same one afterwards.
			if (colorGroupNo < 0)
			{
				return null;
			}
			if (!this.colorConverterList.ContainsKey(colorGroupNo))
			{
				this.colorConverterList[colorGroupNo] = new ColorConverterUnity();
			}
			return this.colorConverterList[colorGroupNo];
		}
	}
}
