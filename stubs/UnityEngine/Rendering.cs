// Stand-in for Unity's UnityEngine.Rendering types (SortingGroup, CommandBuffer, CameraEvent, BuiltinRenderTextureType, RenderTargetIdentifier).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Only two of Unity's camera events are declared here.
	/// </summary>
	public enum CameraEvent
	{
		BeforeForwardOpaque,
		AfterEverything
	}

	public enum BuiltinRenderTextureType
	{
		PropertyName = -4,
		RenderTexture = -2,
		None = 0
	}

	// Names a render target: a built-in one, a shader property id or a texture.
	public struct RenderTargetIdentifier
	{
		public readonly BuiltinRenderTextureType type;
		public readonly int nameID;
		public readonly Texture texture;

		public RenderTargetIdentifier(BuiltinRenderTextureType type)
		{
			this.type = type;
			nameID = -1;
			texture = null;
		}

		public RenderTargetIdentifier(int nameID)
		{
			type = BuiltinRenderTextureType.PropertyName;
			this.nameID = nameID;
			texture = null;
		}

		public RenderTargetIdentifier(Texture texture)
		{
			type = BuiltinRenderTextureType.RenderTexture;
			nameID = -1;
			this.texture = texture;
		}

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
		public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
		public static implicit operator RenderTargetIdentifier(Texture texture) { return new RenderTargetIdentifier(texture); }

		public override string ToString()
		{
			return type == BuiltinRenderTextureType.PropertyName ? "nameID " + nameID : type.ToString();
		}
	}

	// A list of rendering commands; nothing is drawn, the commands are recorded so they can be read back.
	public class CommandBuffer
	{
		public struct Command
		{
			public string name;
			public object[] args;
			public override string ToString() { return name + "(" + string.Join(", ", args) + ")"; }
		}

		readonly List<Command> commands = new List<Command>();
		readonly Dictionary<int, (int width, int height)> temporaryRTs = new Dictionary<int, (int width, int height)>();

		public string name = "";

		void record(string command, params object[] args)
		{
			commands.Add(new Command { name = command, args = args });
		}

		public void Clear()
		{
			commands.Clear();
		}

		public void GetTemporaryRT(int nameID, int width, int height)
		{
			temporaryRTs[nameID] = (width, height);
			record("GetTemporaryRT", nameID, width, height);
		}

		public void ReleaseTemporaryRT(int nameID)
		{
			temporaryRTs.Remove(nameID);
			record("ReleaseTemporaryRT", nameID);
		}

		public void SetRenderTarget(RenderTargetIdentifier rt)
		{
			record("SetRenderTarget", rt);
		}

		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat)
		{
			record("Blit", source, dest, mat);
		}

		public void SetGlobalFloat(int nameID, float value)
		{
			record("SetGlobalFloat", nameID, value);
		}

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
		{
			record("DrawMesh", mesh, matrix, material, submeshIndex, shaderPass, properties);
		}
	}

	// Groups the renderers below it under one sorting layer and order.
	public class SortingGroup : Behaviour
	{
		public string sortingLayerName = "Default";
		public int sortingOrder;
	}
}
