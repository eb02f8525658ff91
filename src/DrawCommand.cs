/*
 * Holds one drawable's mesh in a CombineInstance with an identity transform, plus vertex and color
 * arrays that updates rewrite in place before assigning them back.
 */
using UnityEngine;
namespace live2d
{
	internal class DrawCommand
	{
		public string name;
		public CombineInstance combine;
		public int opacity;
		public Color color;
		public Vector3[] vertices;
		public Color[] colors;

		public DrawCommand()
		{
			this.combine = default(CombineInstance);
			this.combine.transform = Matrix4x4.identity;
			this.color.a = 0f;
			this.opacity = -1;
		}

		public void SetMesh(Mesh mesh)
		{
			this.combine.mesh = mesh;
			// DontSave keeps the mesh out of scene saving and unloading, so it is destroyed only
			// through ReleaseMesh.
			this.combine.mesh.hideFlags = HideFlags.DontSave;
			// The mesh getters return copies, so these arrays are edited and assigned back rather
			// than changed through the mesh.
			this.vertices = mesh.vertices;
			this.colors = mesh.colors;
		}

		public void ReleaseMesh()
		{
			MaterialUtil.DestroyMesh(this.combine.mesh);
			// Nulling the mesh makes the next drawTexture for this command rebuild it.
			this.combine.mesh = null;
		}
	}
}
