using System.IO;
using System.Text;
using live2d;

namespace ModelRuntime.Tests
{
	/// <summary>
	/// Writes model files in BReader's format, each object in the order its readV2 reads it.
	/// </summary>
	internal class ModelWriter
	{
		private readonly BinaryWriter writer = new BinaryWriter(new MemoryStream());

		internal ModelWriter(int version = FileFormat.LIVE2D_FORMAT_VERSION_AVAILABLE)
		{
			writer.Write(version);
		}

		internal ModelWriter Int(params int[] values)
		{
			foreach (int value in values)
			{
				writer.Write(value);
			}
			return this;
		}

		internal ModelWriter Float(params float[] values)
		{
			foreach (float value in values)
			{
				writer.Write(value);
			}
			return this;
		}

		/// <summary>
		/// An object list of count objects, which the caller writes next.
		/// </summary>
		internal ModelWriter List(int count)
		{
			return Int(FileFormat.ARRAY_NO, count);
		}

		internal ModelWriter Id(int type, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			Int(type, bytes.Length);
			writer.Write(bytes);
			return this;
		}

		internal ModelWriter Floats(float[] values)
		{
			return Int(FileFormat.FLOAT_ARRAY_NO, values.Length).Float(values);
		}

		/// <summary>
		/// The ParamDefSet, each parameter as (id, min, max, default).
		/// </summary>
		internal ModelWriter Params(params (string id, float min, float max, float def)[] defs)
		{
			Int(FileFormat.PARAM_DEF_SET_NO).List(defs.Length);
			foreach (var def in defs)
			{
				Int(FileFormat.PARAM_DEF_FLOAT_NO).Float(def.min, def.max, def.def).Id(FileFormat.PARAM_ID_NO, def.id);
			}
			return this;
		}

		/// <summary>
		/// A part; its deformerCount deformers follow, then List(n) and its n meshes.
		/// </summary>
		internal ModelWriter Part(string id, int deformerCount)
		{
			return Int(FileFormat.PARTS_DATA_NO).Id(FileFormat.PARTS_DATA_ID_NO, id).List(deformerCount);
		}

		/// <summary>
		/// A PivotManager; its keys count the first axis fastest.
		/// </summary>
		internal ModelWriter Pivots((string param, float[] values)[] axes)
		{
			Int(FileFormat.PIVOT_MANAGER_NO).List(axes.Length);
			foreach (var axis in axes)
			{
				Int(FileFormat.PARAM_PIVOTS_NO).Id(FileFormat.PARAM_ID_NO, axis.param).Int(axis.values.Length).Floats(axis.values);
			}
			return this;
		}

		private ModelWriter Keys(float[][] keys)
		{
			List(keys.Length);
			foreach (float[] key in keys)
			{
				Floats(key);
			}
			return this;
		}

		internal ModelWriter Grid(string id, string target, (string, float[])[] axes, float[][] keys, float[] opacities, int row = 1, int col = 1)
		{
			Int(FileFormat.BOX_GRID_DEFORMER_NO).Id(FileFormat.BASE_DATA_ID_NO, id).Id(FileFormat.BASE_DATA_ID_NO, target);
			return Int(row, col).Pivots(axes).Keys(keys).Int(opacities.Length).Float(opacities);
		}

		/// <summary>
		/// A quad mesh (two triangles over its four points) with the unit square as its UV map.
		/// </summary>
		internal ModelWriter Mesh(string id, string target, (string, float[])[] axes, float[][] keys, int[] orders, float[] opacities, string clip = null, int texture = 0, int flags = 0, int colorGroup = 0, int[] indices = null)
		{
			Int(FileFormat.TEXTURE_MESH_NO).Id(FileFormat.DRAW_DATA_ID_NO, id).Id(FileFormat.BASE_DATA_ID_NO, target).Pivots(axes);
			Int(DrawableBase.DEFAULT_ORDER, orders.Length).Int(orders).Int(opacities.Length).Float(opacities);
			if (clip == null)
			{
				Int(FileFormat.NULL_NO);
			}
			else
			{
				Id(FileFormat.DRAW_DATA_ID_NO, clip);
			}
			indices = indices ?? new[] { 0, 1, 2, 1, 3, 2 };
			Int(texture, 4, indices.Length / 3, FileFormat.INT_ARRAY_NO, indices.Length).Int(indices);
			Keys(keys).Floats(Quad(0, 1)).Int(flags);
			return (flags & 1) != 0 ? Int(colorGroup) : this;
		}

		/// <summary>
		/// A still quad over the unit square in the destination space, keyed on PARAM_MOVE.
		/// </summary>
		internal ModelWriter Plain(string id, string clip = null, int texture = 0, int flags = 0, int colorGroup = 0, int[] orders = null)
		{
			return Mesh(id, "DST_BASE", Axis("PARAM_MOVE", -1, 1), new[] { Quad(0, 1), Quad(0, 1) }, orders ?? new[] { 500, 500 }, new float[] { 1, 1 }, clip, texture, flags, colorGroup);
		}

		/// <summary>
		/// A model with PARAM_MOVE (-1 to 1) and one part, PARTS, of meshCount meshes that
		/// meshes writes.
		/// </summary>
		internal static byte[] OnePart(int meshCount, System.Func<ModelWriter, ModelWriter> meshes)
		{
			return meshes(new ModelWriter().Params(("PARAM_MOVE", -1, 1, 0)).List(1).Part("PARTS", 0).List(meshCount)).End();
		}

		internal byte[] End(bool eof = true)
		{
			if (eof)
			{
				Int(FileFormat.LIVE2D_FORMAT_EOF_VALUE);
			}
			return ((MemoryStream)writer.BaseStream).ToArray();
		}

		/// <summary>
		/// The corners (lo, lo), (hi, lo), (lo, hi), (hi, hi), shifted by dx along x.
		/// </summary>
		internal static float[] Quad(float lo, float hi, float dx = 0)
		{
			return new[] { lo + dx, lo, hi + dx, lo, lo + dx, hi, hi + dx, hi };
		}

		internal static (string, float[])[] Axis(string param, params float[] values)
		{
			return new[] { (param, values) };
		}

		/// <summary>
		/// examples/DrawModel/sample.moc: a 1x1 grid that PARAM_MOVE shifts by 0.25 per unit, a
		/// mesh under it, a mesh clipped by that one whose opacity follows PARAM_FADE, and a
		/// multiply mesh on texture 1 on top.
		/// </summary>
		internal static byte[] Sample()
		{
			var still = Axis("PARAM_MOVE", -1, 1);
			float[] inner = Quad(0.25f, 0.75f);
			float[] outer = Quad(0.1f, 0.9f);
			float[] top = Quad(-0.4f, 0.4f);
			return new ModelWriter()
				.Params(("PARAM_MOVE", -1, 1, 0), ("PARAM_FADE", 0, 1, 1))
				.List(1).Part("PARTS_BODY", 1)
				.Grid("GRID", "DST_BASE", Axis("PARAM_MOVE", -1, 0, 1), new[] { Quad(-0.5f, 0.5f, -0.25f), Quad(-0.5f, 0.5f), Quad(-0.5f, 0.5f, 0.25f) }, new float[] { 1, 1, 1 })
				.List(3)
				.Mesh("MESH_BASE", "GRID", still, new[] { inner, inner }, new[] { 500, 500 }, new float[] { 1, 1 })
				.Mesh("MESH_CLIPPED", "GRID", Axis("PARAM_FADE", 0, 1), new[] { outer, outer }, new[] { 510, 510 }, new float[] { 0, 1 }, "MESH_BASE")
				.Mesh("MESH_MULTIPLY", "DST_BASE", still, new[] { top, top }, new[] { 600, 600 }, new float[] { 1, 1 }, texture: 1, flags: TextureMesh.COLOR_COMPOSITION_MULTIPLY << 1)
				.End();
		}
	}
}
