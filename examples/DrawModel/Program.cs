// Plays the part of a Unity script: loads a model file, poses it from the command line, draws it
// once and prints what the engine stand-in was asked to draw.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using live2d;
using UnityEngine;

class DrawModel
{
	private ModelUnity model;

	static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: DrawModel FILE [DrawMesh] [ID=value ...]");
			return 2;
		}
		DrawModel script = new DrawModel();
		script.model = ModelUnity.loadModel(File.ReadAllBytes(args[0]));
		if (args.Contains("DrawMesh"))
		{
			script.model.setRenderMode(RenderMode.DrawMesh);
		}
		for (int no = 0; no < 8; no++)
		{
			script.model.setTexture(no, new Texture2D(1, 1));
		}
		script.model.setMatrix(Matrix4x4.identity);
		foreach (string[] pair in args.Skip(1).Where(arg => arg.Contains('=')).Select(arg => arg.Split('=')))
		{
			script.model.setParamFloat(pair[0], float.Parse(pair[1], CultureInfo.InvariantCulture));
		}
		script.model.update();
		script.OnRenderObject();
		script.model.release();
		Live2D.dispose();
		foreach (DrawRecord draw in Graphics.record)
		{
			Console.WriteLine(Describe(draw));
			Console.WriteLine("  " + string.Join(" ", draw.vertices.Select(v => string.Format(CultureInfo.InvariantCulture, "({0:0.000}, {1:0.000})", v.x, v.y))));
		}
		return 0;
	}

	/// <summary>
	/// DrawMeshNow mode draws at once, which the engine allows only in a render event.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRenderObject()
	{
		model.draw();
	}

	private static string Describe(DrawRecord draw)
	{
		Color color = draw.colors[0];
		string text = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} vertices {3} triangles {4} colour ({5:0.###}, {6:0.###}, {7:0.###}, {8:0.###})",
			draw.call, draw.target != null ? "mask" : "screen", draw.shader, draw.vertices.Length, draw.triangles.Length / 3, color.r, color.g, color.b, color.a);
		object channel;
		if (draw.values.TryGetValue("_ChannelFlag", out channel) || (draw.blockValues != null && draw.blockValues.TryGetValue("_ChannelFlag", out channel)))
		{
			Color flag = (Color)channel;
			text += string.Format(CultureInfo.InvariantCulture, " _ChannelFlag ({0}, {1}, {2}, {3})", flag.r, flag.g, flag.b, flag.a);
		}
		return text;
	}
}
