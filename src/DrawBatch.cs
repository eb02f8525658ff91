/*
 * Holds the render state shared by a run of draw commands, together with those commands.
 * MatchesState decides whether the next command can join, and GetCombineInstances gathers the
 * commands' meshes for combining.
 */
using System.Collections.Generic;
using UnityEngine;
namespace live2d
{
	internal class DrawBatch
	{
		public Mesh mesh;
		public int textureNo;
		public int colorGroupNo;
		public int clippingProcess;
		public bool culling;
		public int colorType;
		public ClipManager.ClipContext clipBufPre_clipContextMask;
		public ClipManager.ClipContext clipBufPre_clipContextDraw;
		public List<DrawCommand> commands;
		private CombineInstance[] combinesCache;

		public DrawBatch()
		{
			this.mesh = new Mesh();
			this.mesh.MarkDynamic();
			this.mesh.Optimize();
			this.commands = new List<DrawCommand>();
			// Starts at -1 so a fresh batch matches no real texture until its state is written.
			this.textureNo = -1;
			this.culling = false;
			this.colorType = 0;
			this.clippingProcess = 0;
		}

		public void DisposeMesh()
		{
			MaterialUtil.DestroyMesh(this.mesh);
		}

		/// <summary>
		/// The array is reallocated only when the command count changes; three commands followed by
		/// three reuse it. The returned array is overwritten by the next call.
		/// </summary>
		public CombineInstance[] GetCombineInstances()
		{
			int count = this.commands.Count;
			int cacheLength;
			if (this.combinesCache == null)
			{
				cacheLength = 0;
			}
			else
			{
				cacheLength = this.combinesCache.Length;
			}
			if (count != cacheLength)
			{
				this.combinesCache = new CombineInstance[count];
			}
			for (int i = 0; i < count; i++)
			{
				this.combinesCache[i] = this.commands[i].combine;
			}
			return this.combinesCache;
		}

		/// <summary>
		/// Clip contexts compare by reference, so only the same context objects match.
		/// </summary>
		public bool MatchesState(int textureNo, bool culling, int colorType, int colorGroupNo, int clippingProcess, ClipManager.ClipContext clipContextMask, ClipManager.ClipContext clipContextDraw)
		{
			return this.textureNo == textureNo && this.culling == culling && this.colorType == colorType && this.colorGroupNo == colorGroupNo && this.clippingProcess == clippingProcess && this.clipBufPre_clipContextMask == clipContextMask && this.clipBufPre_clipContextDraw == clipContextDraw;
		}
	}
}
