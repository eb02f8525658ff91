/*
 * Static helpers for the renderer: the Set*Value methods route one shader property either into a
 * Material or into a MaterialPropertyBlock by a flag, disposal picks Destroy or DestroyImmediate
 * by play state, a stack-trace check tells whether the caller runs inside a render callback, and a
 * one-time probe caches whether render textures can be created.
 */
using UnityEngine;

namespace live2d {
internal partial class MaterialUtil
{
	private static bool isCheckedClippingMaskAvailable;
	private static bool isPro;

	/// <summary>
	/// True writes to the material itself, false only to the block; the three setters below follow
	/// the same pattern.
	/// </summary>
	internal static void SetTextureValue(bool useMaterial, Material material, MaterialPropertyBlock block, string name, Texture value)
	{
		if (useMaterial)
		{
			material.SetTexture(name, value);
			return;
		}
		block.SetTexture(name, value);
	}

	internal static void SetMatrixValue(bool useMaterial, Material material, MaterialPropertyBlock block, string name, Matrix4x4 value)
	{
		if (useMaterial)
		{
			material.SetMatrix(name, value);
			return;
		}
		block.SetMatrix(name, value);
	}

	internal static void SetFloatValue(bool useMaterial, Material material, MaterialPropertyBlock block, string name, float value)
	{
		if (useMaterial)
		{
			material.SetFloat(name, value);
			return;
		}
		block.SetFloat(name, value);
	}

	internal static void SetColorValue(bool useMaterial, Material material, MaterialPropertyBlock block, string name, Color value)
	{
		if (useMaterial)
		{
			material.SetColor(name, value);
			return;
		}
		block.SetColor(name, value);
	}

	/// <summary>
	/// Destroy waits for the end of the frame, which only a playing engine reaches.
	/// </summary>
	internal static void DestroyObject(Object obj)
	{
		if (Application.isPlaying)
		{
			Object.Destroy(obj);
			return;
		}
		Object.DestroyImmediate(obj);
	}

	internal static void DestroyMesh(Mesh mesh)
	{
		DestroyObject(mesh);
	}

	internal static bool IsCalledFromRenderEvent()
	{
		string stackTrace = StackTraceUtility.ExtractStackTrace();
		// Matches the frame text Unity writes for these callbacks, so the result depends on stack
		// trace formatting.
		if (stackTrace.IndexOf(":OnPostRender() (at") >= 0 || stackTrace.IndexOf(":OnRenderObject() (at") >= 0)
		{
			return true;
		}
		return false;
	}

	internal static bool IsRenderTextureSupported()
	{
		if (isCheckedClippingMaskAvailable)
		{
			return isPro;
		}
		// The flag is set before probing, so the 1x1 test texture is created at most once and
		// later calls return the cached result.
		isCheckedClippingMaskAvailable = true;
		RenderTexture testTexture = new RenderTexture(1, 1, 0, RenderTextureFormat.ARGB32);
		isPro = testTexture.Create();
		DestroyObject(testTexture);
		return isPro;
	}
}
}
