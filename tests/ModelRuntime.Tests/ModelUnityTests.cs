/*
 * Tests that build model bytes with ModelWriter, load and draw them through Script and ModelUnity,
 * then read the draws that Graphics.record holds. They check each draw's call, shader, property
 * values, vertices, colours and render target. Between frames they change parameters, parts
 * opacity, colour converters and anisotropy. The last test releases a model, disposes Live2D and
 * loads the sample again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using live2d;
using UnityEngine;
using Xunit;

namespace ModelRuntime.Tests
{
	/// <summary>
	/// Loads, poses and draws models through ModelUnity, and reads the stand-in's record.
	/// </summary>
	public class ModelUnityTests : ModelTests
	{
		[Fact]
		public void LoadsTheSampleAndRefusesBadFiles()
		{
			// The sample file on disk must match ModelWriter.Sample() byte for byte, and it draws
			// four meshes: the mask, the base, the clipped mesh and the multiply mesh.
			byte[] sample = File.ReadAllBytes(Script.Sample);
			Assert.Equal(ModelWriter.Sample(), sample);
			Assert.Equal(4, new Script(sample).Frame().Count);
			// ModelWriter(12) writes 12 as the version, and the error text must name it.
			Assert.Contains("version: 12", Assert.Throws<FormatException>(() => ModelUnity.loadModel(new ModelWriter(12).Params().List(0).End())).Message);
			// End(false) leaves out the end-of-file value, so loading must fail.
			Assert.Throws<FormatException>(() => ModelUnity.loadModel(new ModelWriter().Params().List(0).End(false)));
			// Index 4 points past the quad's four points, 0 to 3.
			byte[] pastPoints = ModelWriter.OnePart(1, w => w.Mesh("MESH", "DST_BASE", ModelWriter.Axis("PARAM_MOVE", 0), new[] { ModelWriter.Quad(0, 1) }, new[] { 500 }, new float[] { 1 }, indices: new[] { 0, 1, 4 }));
			Assert.Contains("index out of range: 4", Assert.Throws<FormatException>(() => ModelUnity.loadModel(pastPoints)).Message);
		}

		[Fact]
		public void PosesByParameters()
		{
			Script script = new Script(ModelWriter.Sample());
			// Draw 1 is MESH_BASE: the inner 0.25 corner on the grid's -0.5..0.5 quad lands at
			// -0.25, and each unit of PARAM_MOVE shifts it by 0.25.
			Assert.Equal(-0.25f, script.Frame()[1].vertices[0].x, 4);
			script.model.setParamFloat("PARAM_MOVE", 0.5f);
			Assert.Equal(-0.125f, script.Frame()[1].vertices[0].x, 4);
			// At 5 the result is the same as at 1, the top of the range and the last pivot, so x
			// is 0.
			script.model.setParamFloat("PARAM_MOVE", 5);
			Assert.Equal(0f, script.Frame()[1].vertices[0].x, 4);

			// PARAM_SHOW has no definition, so it starts at 0, below the mesh's keys.
			Script hidden = new Script(ModelWriter.OnePart(1, w => w.Mesh("MESH", "DST_BASE", ModelWriter.Axis("PARAM_SHOW", 1, 2), new[] { ModelWriter.Quad(0, 1), ModelWriter.Quad(0, 1) }, new[] { 500, 500 }, new float[] { 1, 1 })));
			Assert.Empty(hidden.Frame());
			hidden.model.setParamFloat("PARAM_SHOW", 1);
			Assert.Single(hidden.Frame());
		}

		[Fact]
		public void DrawsNowWithTheBlendModeShaders()
		{
			// Normal, screen, and multiply with culling off (option bit 5).
			Script script = new Script(ModelWriter.OnePart(3, w => w.Plain("NORMAL").Plain("SCREEN", flags: 2).Plain("MULTIPLY", flags: 4 | 32)));
			// With no render mode given, every draw goes through DrawMeshNow.
			var draws = script.Frame();
			Assert.All(draws, draw => Assert.Equal("DrawMeshNow", draw.call));
			// Flags 0 gives NormalCull and flags 2 gives the screen shader AddCull; with bit 32
			// set, multiply draws with Mult instead of MultCull.
			Assert.Equal(new[] { "Live2D/NormalCull", "Live2D/AddCull", "Live2D/Mult" }, draws.Select(draw => draw.shader));

			// The flag is set by reflection before the two draw() calls, and the check below
			// expects exactly one error from them.
			typeof(ClipDrawParam).GetField("firstError_drawMeshNowInUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			StringWriter errors = new StringWriter();
			TextWriter console = Console.Error;
			Console.SetError(errors);
			try
			{
				script.model.draw();
				script.model.draw();
			}
			finally
			{
				// The console's error writer is restored in finally, so a failing draw cannot
				// leave it redirected.
				Console.SetError(console);
			}
			// Splitting on the text and skipping the first piece counts how many times it occurs.
			Assert.Single(errors.ToString().Split("OnRenderObject()").Skip(1));
		}

		[Fact]
		public void DrawsMeshesQueuedAlongDepth()
		{
			Script script = new Script(ModelWriter.Sample(), RenderMode.DrawMesh);
			// Mask draws have a render target, so keeping the null targets leaves base, clipped
			// and multiply.
			var draws = script.Frame().Where(draw => draw.target == null).ToList();
			Assert.All(draws, draw => Assert.Equal("DrawMesh", draw.call));
			Assert.Same(script.textures[0], draws[0].blockValues["_MainTex"]);
			Assert.Same(script.textures[1], draws[2].blockValues["_MainTex"]);
			// Each later draw sits 0.01 further along z.
			Assert.Equal(new[] { 0f, 0.01f, 0.02f }, draws.Select(draw => (float)Math.Round(draw.vertices[0].z, 4)));
		}

		[Fact]
		public void ClipsThroughTheMaskTexture()
		{
			var draws = new Script(ModelWriter.Sample()).Frame();
			DrawRecord mask = draws[0];
			DrawRecord clipped = draws[2];
			Assert.Equal("Live2D/SetupMask", mask.shader);
			Assert.NotNull(mask.target);
			Assert.Equal(new Color(1, 0, 0, 0), mask.values["_ChannelFlag"]);
			Assert.Null(clipped.target);
			Assert.Equal("Live2D/NormalCullMasked", clipped.shader);
			Assert.Same(mask.target, clipped.values["_ClipTex"]);
			// The clipped mesh spans -0.4..0.4; grown by 5% a side it fills the mask texture, so its
			// left edge lands 0.04/0.88 in.
			Matrix4x4 clip = (Matrix4x4)clipped.values["_ClipMatrix"];
			// The grown span -0.44..0.44 is 0.88 wide, and x = -0.4 lies 0.04 inside it.
			Assert.Equal(0.04f / 0.88f, clip.m00 * clipped.vertices[0].x + clip.m03, 4);
		}

		[Fact]
		public void ConvertsColourGroupsByHsl()
		{
			Script script = new Script(ModelWriter.OnePart(1, w => w.Plain("MESH", flags: 1, colorGroup: 0)));
			ColorConverter converter = script.model.getColorConverter(0);
			Assert.Equal("Live2D/NormalCull", script.Frame()[0].shader);
			converter.data.methodType = ColorConvertMethod.HSL;
			converter.data.mainLineHigh = 0.75f;
			// Index 4 of the column-major matrix is m01.
			converter.data.getMatrix()[4] = 2;
			DrawRecord draw = script.Frame()[0];
			Assert.Equal("Live2D/HSLNormalCull", draw.shader);
			Assert.Equal(2f, ((Matrix4x4)draw.values["_ConvertMat"]).m01);
			Assert.Equal(0.75f, draw.values["_MainLineHigh"]);
			// Only mainLineHigh was set, so 0.5 is the value mainLineLow already held.
			Assert.Equal(0.5f, draw.values["_MainLineLow"]);
		}

		[Fact]
		public void ScalesByPartsOpacityAndSortsByDrawOrder()
		{
			Script script = new Script(ModelWriter.Sample());
			script.Frame();
			script.model.setPartsOpacity("PARTS_BODY", 0.5f);
			// MESH_BASE has opacity 1, so half the part's opacity gives alpha 0.5.
			Assert.Equal(0.5f, script.Frame()[1].colors[0].a);

			// SECOND's draw order goes from 400 to 600 with PARAM_MOVE; FIRST stays at 500.
			Script order = new Script(ModelWriter.OnePart(2, w => w.Plain("FIRST").Plain("SECOND", texture: 1, orders: new[] { 400, 600 })));
			Func<object> firstTexture = () => order.Frame()[0].values["_MainTex"];
			Assert.Same(order.textures[0], firstTexture());
			// At -1, SECOND's order is 400, below FIRST's 500, so texture 1 is drawn first; at 1
			// it is 600 and FIRST leads again.
			order.model.setParamFloat("PARAM_MOVE", -1);
			Assert.Same(order.textures[1], firstTexture());
			order.model.setParamFloat("PARAM_MOVE", 1);
			Assert.Same(order.textures[0], firstTexture());
		}

		[Fact]
		public void SetsAnisotropyOnTheTextures()
		{
			Script script = new Script(ModelWriter.Sample());
			script.model.setAnisotropy(4);
			script.Frame();
			script.Frame();
			Assert.Equal(4, script.textures[0].anisoLevel);
			Assert.Equal(4, script.textures[1].anisoLevel);
		}

		[Fact]
		public void ReleasesAllAndLoadsAgain()
		{
			// Objects alive before the test are excluded, so only those made here are checked.
			var before = UnityEngine.Object.live.ToList();
			Script script = new Script(ModelWriter.Sample());
			script.Frame();
			ParamID id = ParamID.getID("PARAM_MOVE");
			script.model.release();
			Live2D.dispose();
			Assert.DoesNotContain(UnityEngine.Object.live.Except(before), o => o is Mesh || o is Material || o is RenderTexture);
			// After dispose, the same text yields a new ID object.
			Assert.NotSame(id, ParamID.getID("PARAM_MOVE"));
			// Loading again after dispose still draws the sample's four shaders in order.
			Assert.Equal(new[] { "Live2D/SetupMask", "Live2D/NormalCull", "Live2D/NormalCullMasked", "Live2D/MultCull" }, new Script(ModelWriter.Sample()).Frame().Select(draw => draw.shader));
		}
	}
}
