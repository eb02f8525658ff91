using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using live2d;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModelRuntime.Tests
{
	/// <summary>
	/// Drives a model as a Unity script does and hands back what the engine stand-in recorded.
	/// </summary>
	internal class Script
	{
		internal readonly ModelUnity model;
		internal readonly Texture2D[] textures = new Texture2D[8];

		internal Script(byte[] data, RenderMode mode = RenderMode.DrawMeshNow)
		{
			model = ModelUnity.loadModel(data);
			if (mode == RenderMode.DrawMesh)
			{
				model.setRenderMode(mode);
			}
			for (int no = 0; no < textures.Length; no++)
			{
				textures[no] = new Texture2D(1, 1);
				model.setTexture(no, textures[no]);
			}
			model.setMatrix(Matrix4x4.identity);
		}

		/// <summary>
		/// One update and one draw from a render event; the draws they recorded.
		/// </summary>
		internal List<DrawRecord> Frame()
		{
			Graphics.record.Clear();
			model.update();
			OnRenderObject();
			return new List<DrawRecord>(Graphics.record);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRenderObject()
		{
			model.draw();
		}

		internal static string Sample
		{
			get
			{
				string dir = AppContext.BaseDirectory;
				while (!Directory.Exists(Path.Combine(dir, "examples")))
				{
					dir = Path.GetDirectoryName(dir);
				}
				return Path.Combine(dir, "examples", "DrawModel", "sample.moc");
			}
		}
	}

	/// <summary>
	/// Each test starts without the shared state an earlier one left.
	/// </summary>
	public abstract class ModelTests
	{
		protected ModelTests()
		{
			Live2D.dispose();
		}
	}
}
