using System;
using System.Collections.Generic;
using System.Linq;
using live2d;
using UnityEngine;
using Xunit;

namespace ModelRuntime.Tests
{
	/// <summary>
	/// The rules and error paths that loading, posing and drawing rest on.
	/// </summary>
	public class RuleTests : ModelTests
	{
		private static readonly float[] Pivots = { 0, 1, 3 };

		/// <summary>
		/// A model context with parameters P0.. (-10 to 10) and a PivotManager keyed on each, with
		/// pivots 0, 1 and 3.
		/// </summary>
		private static (ModelContext, PivotManager) Keyed(int axes)
		{
			var names = Enumerable.Range(0, axes).Select(k => "P" + k).ToArray();
			BReader br = new BReader(new ModelWriter()
				.Params(names.Select(name => (name, -10f, 10f, 0f)).ToArray())
				.Pivots(names.Select(name => (name, Pivots)).ToArray()).End(false));
			ModelContext mdc = new ModelContext((ParamDefSet)br.readObject(), new List<PartsData>());
			PivotManager pivots = (PivotManager)br.readObject();
			mdc.init();
			return (mdc, pivots);
		}

		/// <summary>
		/// Key values that are linear in each parameter, so interpolation must give back the
		/// function: the sum over axes k of the key's pivot value times 10^k.
		/// </summary>
		private static float[] LinearKeys(int axes)
		{
			int count = (int)Math.Pow(Pivots.Length, axes);
			return Enumerable.Range(0, count).Select(key => Enumerable.Range(0, axes)
				.Sum(k => Pivots[key / (int)Math.Pow(Pivots.Length, k) % Pivots.Length] * (float)Math.Pow(10, k))).ToArray();
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(5)]
		public void InterpolatesBetweenPivotsOnEveryAxis(int axes)
		{
			var (mdc, pivots) = Keyed(axes);
			float expected = 0;
			for (int k = 0; k < axes; k++)
			{
				float value = k % 2 == 0 ? 0.5f : 2f;
				mdc.setParamFloat(ParamID.getID("P" + k), value);
				expected += value * (float)Math.Pow(10, k);
			}
			bool[] outside = new bool[1];
			float[] keys = LinearKeys(axes);
			Assert.Equal(expected, PivotInterpolator.InterpolateFloats(mdc, pivots, outside, keys), 1);
			float[] points = new float[2];
			PivotInterpolator.InterpolatePoints(mdc, pivots, outside, 1, keys.Select(key => new[] { key, -key }).ToList(), points, 0, 2);
			Assert.Equal(-expected, points[1], 1);
			Assert.False(outside[0]);
		}

		[Fact]
		public void TakesThePivotOnItAndTheEndOutside()
		{
			var (mdc, pivots) = Keyed(2);
			bool[] outside = new bool[1];
			mdc.setParamFloat(ParamID.getID("P0"), 1);
			mdc.setParamFloat(ParamID.getID("P1"), 2);
			Assert.Equal(1, pivots.calcPivotValues(mdc, outside));
			Assert.Equal(21f, PivotInterpolator.InterpolateFloats(mdc, pivots, outside, LinearKeys(2)), 4);
			Assert.False(outside[0]);

			mdc.setParamFloat(ParamID.getID("P0"), 5);
			mdc.setParamFloat(ParamID.getID("P1"), -1);
			Assert.Equal(3f, PivotInterpolator.InterpolateFloats(mdc, pivots, outside, LinearKeys(2)), 4);
			Assert.True(outside[0]);

			// Keys are interpolated again only after one of their parameters changed.
			Assert.True(pivots.checkParamUpdated(mdc));
			mdc.update();
			Assert.False(pivots.checkParamUpdated(mdc));
			mdc.setParamFloat(ParamID.getID("P1"), 0);
			Assert.True(pivots.checkParamUpdated(mdc));
		}

		[Fact]
		public void ReadsReferencesAndRefusesUnknownTypes()
		{
			BReader br = new BReader(new ModelWriter().List(2).Floats(new float[] { 1 }).Int(FileFormat.OBJECT_REF, 1).Int(99).End(false));
			List<object> list = (List<object>)br.readObject();
			Assert.Same(list[0], list[1]);
			Assert.Contains("99", Assert.Throws<FormatException>(() => br.readObject()).Message);
		}

		[Fact]
		public void WarpsInsideTheBorderBandAndFarOutside()
		{
			// A 2x2 grid laid out by an affine map, which every region must reproduce.
			Func<float, float, float[]> map = (x, y) => new[] { 2 * x + 0.5f * y + 1, -x + 3 * y - 2 };
			float[] grid = new float[18];
			for (int i = 0; i < 9; i++)
			{
				map(i % 3 / 2f, i / 3 / 2f).CopyTo(grid, i * 2);
			}
			float[] src = { 0.3f, 0.2f, 0.7f, 0.6f, -1, -1, -1, 0.5f, -1, 2, 2, -1, 2, 0.5f, 2, 2, 0.5f, -1, 0.5f, 2, 5, -7 };
			float[] dst = new float[src.Length];
			BoxGridDeformer.ComputeWarpedPoints(src, dst, src.Length / 2, 0, 2, grid, 2, 2);
			for (int i = 0; i < src.Length; i += 2)
			{
				float[] expected = map(src[i], src[i + 1]);
				Assert.Equal(expected[0], dst[i], 4);
				Assert.Equal(expected[1], dst[i + 1], 4);
			}
		}

		[Fact]
		public void PosesAChildGridAfterItsParent()
		{
			// CHILD comes first in the file and halves what its parent, the unit square moved
			// by 1 + PARAM_MOVE, places.
			var still = ModelWriter.Axis("PARAM_MOVE", -1, 1);
			float[] half = ModelWriter.Quad(0, 0.5f);
			byte[] model = new ModelWriter().Params(("PARAM_MOVE", -1, 1, 0)).List(1).Part("PARTS", 2)
				.Grid("CHILD", "PARENT", still, new[] { half, half }, new float[] { 1, 1 })
				.Grid("PARENT", "DST_BASE", still, new[] { ModelWriter.Quad(0, 1), ModelWriter.Quad(0, 1, 2) }, new float[] { 1, 0.5f })
				.List(1).Mesh("MESH", "CHILD", still, new[] { ModelWriter.Quad(0, 1), ModelWriter.Quad(0, 1) }, new[] { 500, 500 }, new float[] { 1, 1 })
				.End();
			DrawRecord draw = new Script(model).Frame()[0];
			Assert.Equal(new[] { 1f, 0f, 1.5f, 0.5f }, new[] { draw.vertices[0].x, draw.vertices[0].y, draw.vertices[3].x, draw.vertices[3].y });
			Assert.Equal(0.75f, draw.colors[0].a, 4);
		}

		[Fact]
		public void LaysMasksOverTheChannels()
		{
			// Six masks, each clipping its own mesh, make six contexts: 2, 2, 1 and 1 a channel.
			byte[] model = ModelWriter.OnePart(12, w =>
			{
				for (int i = 0; i < 6; i++)
				{
					w.Plain("MASK" + i).Plain("CLIPPED" + i, "MASK" + i);
				}
				return w;
			});
			var masks = new Script(model).Frame().Where(draw => draw.target != null).ToList();
			Color red = new Color(1, 0, 0, 0), green = new Color(0, 1, 0, 0), blue = new Color(0, 0, 1, 0), alpha = new Color(0, 0, 0, 1);
			Assert.Equal(new[] { red, red, green, green, blue, alpha }, masks.Select(mask => (Color)mask.values["_ChannelFlag"]));
			// Two in a channel take its left and right halves; one alone takes all of it.
			Assert.Equal(new[] { new Vector4(-1, -1, 0, 1), new Vector4(0, -1, 1, 1), new Vector4(-1, -1, 1, 1) }, new[] { 0, 1, 4 }.Select(i => (Vector4)masks[i].values["_Bounds"]));

			// HIDDEN is keyed past PARAM_SHOW's 0, so its context is not in use and VISIBLE's takes
			// the whole red channel: its unit quad, grown by 5% a side, is scaled by 1/1.1.
			byte[] hidden = ModelWriter.OnePart(4, w => w.Plain("M1").Plain("M2")
				.Mesh("HIDDEN", "DST_BASE", ModelWriter.Axis("PARAM_SHOW", 1, 2), new[] { ModelWriter.Quad(0, 1), ModelWriter.Quad(0, 1) }, new[] { 500, 500 }, new float[] { 1, 1 }, "M1")
				.Plain("VISIBLE", "M2"));
			DrawRecord visible = new Script(hidden).Frame().Last();
			Assert.Equal(1 / 1.1f, ((Matrix4x4)visible.values["_ClipMatrix"]).m00, 4);
		}

		[Fact]
		public void GroupsMeshesClippedByTheSameMasks()
		{
			// "M1,M2" and "M2,M1" name the same masks, so both meshes share one context.
			var draws = new Script(ModelWriter.OnePart(4, w => w.Plain("M1").Plain("M2").Plain("C1", "M1,M2").Plain("C2", "M2,M1"))).Frame();
			Assert.Equal(new[] { 8, 8, 8 }, draws.Select(draw => draw.vertices.Length));
			Assert.NotNull(draws[0].target);
		}

		[Fact]
		public void KeepsTheMaskTextureFromOneFrameToTheNext()
		{
			Script first = new Script(ModelWriter.Sample());
			Script second = new Script(ModelWriter.Sample());
			RenderTexture texture = first.Frame()[0].target;
			RenderTexture unused = second.Frame()[0].target;
			Assert.NotSame(texture, unused);
			Time.NextFrame();
			Assert.Same(texture, first.Frame()[0].target);
			Time.NextFrame();
			Time.NextFrame();
			Assert.NotSame(texture, second.Frame()[0].target);
			Assert.DoesNotContain(texture, UnityEngine.Object.live);
			// Unused for three frames, not just two, it goes back to the pool as well.
			Assert.DoesNotContain(unused, UnityEngine.Object.live);
		}

		[Fact]
		public void BatchesOnlyNeighboursOfTheSameState()
		{
			var draws = new Script(ModelWriter.OnePart(4, w => w.Plain("A").Plain("B").Plain("C", texture: 1).Plain("D"))).Frame();
			Assert.Equal(new[] { 8, 4, 4 }, draws.Select(draw => draw.vertices.Length));
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2, 4, 5, 6, 5, 7, 6 }, draws[0].triangles);
		}

		[Fact]
		public void SharesOneIdPerText()
		{
			Assert.Same(DrawDataID.getID("A"), DrawDataID.getID("A"));
			Assert.Same(BaseDataID.getID("DST_BASE"), BaseDataID.DST_BASE_ID());
			Assert.Same(PartsDataID.getID("P"), PartsDataID.getID("P"));
			Assert.Null(PartsDataID.CreateId("P"));
		}
	}
}
