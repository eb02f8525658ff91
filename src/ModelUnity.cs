using System;
using System.Collections.Generic;
using UnityEngine;

namespace live2d
{
	/// <summary>
	/// How ModelUnity.draw reaches the engine. DrawMeshNow draws at once, so draw() must be called
	/// from OnRenderObject or OnPostRender; DrawMesh queues the meshes through Graphics.DrawMesh.
	/// </summary>
	public enum RenderMode
	{
		DrawMesh,
		DrawMeshNow
	}

	/// <summary>
	/// A loaded model as a Unity script drives it: load it once, give it its textures and matrix,
	/// then each frame set its parameters, update and draw.
	/// </summary>
	public class ModelUnity
	{
		private ModelContext modelContext;
		private ClipManager clipManager = new ClipManager();
		private BatchedDrawParam drawParam = new ClipDrawParam(false);

		private ModelUnity()
		{
		}

		/// <summary>
		/// Reads a model file (see BReader) and makes it ready to draw in DrawMeshNow mode.
		/// </summary>
		public static ModelUnity loadModel(byte[] data)
		{
			BReader br = new BReader(data);
			ParamDefSet paramDefSet = (ParamDefSet)br.readObject();
			List<object> parts = (List<object>)br.readObject();
			if (br.readInt() != FileFormat.LIVE2D_FORMAT_EOF_VALUE)
			{
				throw new FormatException("No end-of-data marker after the model");
			}
			ModelUnity model = new ModelUnity();
			model.modelContext = new ModelContext(paramDefSet, parts.ConvertAll(o => (PartsData)o));
			model.modelContext.init();
			model.clipManager.AssignClipContexts(model.modelContext, model.modelContext.getDrawDataList(), model.modelContext.getDrawContextList());
			return model;
		}

		/// <summary>
		/// The textures, matrix and anisotropy already set carry over to the new mode.
		/// </summary>
		public void setRenderMode(RenderMode mode)
		{
			BatchedDrawParam next = (mode == RenderMode.DrawMesh) ? (BatchedDrawParam)new DepthDrawParam() : new ClipDrawParam(false);
			List<Texture2D> textures = drawParam.GetTextures();
			for (int i = 0; i < textures.Count; i++)
			{
				next.SetTexture(i, textures[i]);
			}
			next.setMatrix(drawParam.getMatrix());
			next.anisotropy = drawParam.anisotropy;
			drawParam.ReleaseResources();
			drawParam = next;
		}

		public void setTexture(int no, Texture2D texture)
		{
			drawParam.SetTexture(no, texture);
		}

		public void setMatrix(Matrix4x4 matrix)
		{
			drawParam.SetMatrix(matrix);
		}

		/// <summary>
		/// The value is clamped to the parameter's range.
		/// </summary>
		public void setParamFloat(string paramId, float value)
		{
			modelContext.setParamFloat(ParamID.getID(paramId), value);
		}

		public void setPartsOpacity(string partsId, float opacity)
		{
			modelContext.setPartsOpacity(PartsDataID.getID(partsId), opacity);
		}

		public void setAnisotropy(int level)
		{
			drawParam.anisotropy = level;
		}

		/// <summary>
		/// In DrawMeshNow mode each colour group gets its own converter on first use; in DrawMesh
		/// mode there are none.
		/// </summary>
		public ColorConverter getColorConverter(int colorGroupNo)
		{
			return drawParam.GetColorConverter(colorGroupNo);
		}

		public void update()
		{
			modelContext.update();
		}

		public void draw()
		{
			drawParam.setupDraw();
			clipManager.DrawMasks(modelContext, drawParam);
			modelContext.draw(drawParam);
			drawParam.drawLast();
		}

		/// <summary>
		/// Destroys this model's meshes. The shared materials and mask textures stay until
		/// Live2D.dispose().
		/// </summary>
		public void release()
		{
			drawParam.ReleaseResources();
			clipManager.Release();
		}
	}
}
