// A plain stand-in for the Unity engine, which cannot run here. It holds only what src calls,
// stores what it is given and renders nothing. Graphics records each draw instead, so the example
// and the tests can read what the engine would have been asked to draw.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public enum HideFlags
	{
		None,
		DontSave
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		Android,
		IPhonePlayer
	}

	public enum FilterMode
	{
		Bilinear
	}

	public enum RenderTextureFormat
	{
		ARGB32
	}

	public enum RenderTextureReadWrite
	{
		Default
	}

	public class Object
	{
		/// <summary>
		/// Objects made and not yet destroyed, kept only for the tests' record.
		/// </summary>
		public static readonly HashSet<Object> live = new HashSet<Object>();
		public HideFlags hideFlags;

		public Object()
		{
			live.Add(this);
		}

		public static void Destroy(Object obj)
		{
			live.Remove(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			live.Remove(obj);
		}
	}

	public class Shader
	{
		public string name;

		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	/// <summary>
	/// The values set by name, as Material and MaterialPropertyBlock both keep them.
	/// </summary>
	public class ShaderProperties : Object
	{
		public readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void SetTexture(string name, Texture value)
		{
			values[name] = value;
		}

		public void SetMatrix(string name, Matrix4x4 value)
		{
			values[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			values[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			values[name] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			values[name] = value;
		}
	}

	public class MaterialPropertyBlock : ShaderProperties
	{
	}

	public class Material : ShaderProperties
	{
		internal static Material passMaterial;
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Texture mainTexture
		{
			get
			{
				object texture;
				values.TryGetValue("_MainTex", out texture);
				return texture as Texture;
			}
		}

		/// <summary>
		/// Binds this material for the DrawMeshNow calls that follow.
		/// </summary>
		public bool SetPass(int pass)
		{
			passMaterial = this;
			return true;
		}
	}

	public class Texture : Object
	{
		public int anisoLevel = 1;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}
	}

	/// <summary>
	/// Temporaries are not pooled: GetTemporary makes one, ReleaseTemporary destroys it.
	/// </summary>
	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public FilterMode filterMode;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
		}

		public bool Create()
		{
			return true;
		}

		public void DiscardContents(bool discardColor, bool discardDepth)
		{
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture texture)
		{
			Object.DestroyImmediate(texture);
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];

		public void MarkDynamic()
		{
		}

		public void Optimize()
		{
		}

		/// <summary>
		/// Replaces this mesh with the instances' meshes one after another, each triangle index
		/// offset by the vertices before it. The transforms are left out: src passes identity.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> allVertices = new List<Vector3>();
			List<int> allTriangles = new List<int>();
			List<Vector2> allUv = new List<Vector2>();
			List<Color> allColors = new List<Color>();
			foreach (CombineInstance instance in combine)
			{
				int offset = allVertices.Count;
				allTriangles.AddRange(instance.mesh.triangles.Select(index => index + offset));
				allVertices.AddRange(instance.mesh.vertices);
				allUv.AddRange(instance.mesh.uv);
				allColors.AddRange(instance.mesh.colors);
			}
			vertices = allVertices.ToArray();
			triangles = allTriangles.ToArray();
			uv = allUv.ToArray();
			colors = allColors.ToArray();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Camera : Object
	{
	}

	/// <summary>
	/// One draw as the stand-in saw it; values and blockValues are copies taken at that moment.
	/// </summary>
	public class DrawRecord
	{
		public string call;
		public Vector3[] vertices;
		public Color[] colors;
		public int[] triangles;
		public string shader;
		public Dictionary<string, object> values;
		public Dictionary<string, object> blockValues;
		public RenderTexture target;
	}

	public static class Graphics
	{
		/// <summary>
		/// Every draw so far, in order, for the example and the tests to read; they clear it.
		/// </summary>
		public static readonly List<DrawRecord> record = new List<DrawRecord>();

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
		{
			Record("DrawMesh", mesh, material, properties);
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
			Record("DrawMeshNow", mesh, Material.passMaterial, null);
		}

		private static void Record(string call, Mesh mesh, Material material, MaterialPropertyBlock properties)
		{
			DrawRecord draw = new DrawRecord();
			draw.call = call;
			draw.vertices = (Vector3[])mesh.vertices.Clone();
			draw.colors = (Color[])mesh.colors.Clone();
			draw.triangles = (int[])mesh.triangles.Clone();
			draw.shader = material.shader.name;
			draw.values = new Dictionary<string, object>(material.values);
			if (properties != null)
			{
				draw.blockValues = new Dictionary<string, object>(properties.values);
			}
			draw.target = RenderTexture.active;
			record.Add(draw);
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white
		{
			get { return new Color(1f, 1f, 1f, 1f); }
		}
	}

	public struct Vector2
	{
		public float x;
		public float y;
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;
	}

	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}

	/// <summary>
	/// mRC is row R, column C; the single index is column-major, so index 4 is m01.
	/// </summary>
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new System.IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new System.IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 matrix = new Matrix4x4();
				matrix.m00 = matrix.m11 = matrix.m22 = matrix.m33 = 1f;
				return matrix;
			}
		}
	}

	public static class Application
	{
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			System.Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			System.Console.Error.WriteLine(message);
		}
	}

	public static class StackTraceUtility
	{
		/// <summary>
		/// The caller's frames, one a line, as "Type:Method(ParamTypes) (at file:line)".
		/// </summary>
		public static string ExtractStackTrace()
		{
			StringBuilder text = new StringBuilder();
			foreach (StackFrame frame in new StackTrace(1, true).GetFrames())
			{
				System.Reflection.MethodBase method = frame.GetMethod();
				string parameters = string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name));
				text.AppendFormat("{0}:{1}({2}) (at {3}:{4})\n", method.DeclaringType, method.Name, parameters, frame.GetFileName(), frame.GetFileLineNumber());
			}
			return text.ToString();
		}
	}

	public static class Time
	{
		public static int frameCount { get; private set; }

		/// <summary>
		/// Moves on to the next frame; only for the example and the tests, where no engine loop
		/// runs.
		/// </summary>
		public static void NextFrame()
		{
			frameCount++;
		}
	}
}
