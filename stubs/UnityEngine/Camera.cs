// Stand-in for Unity's Camera (UnityEngine): an orthographic camera looking down +z from its transform's position.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float _aspect = -1f;
		readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		public bool orthographic = true;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;

		// The first enabled camera tagged "MainCamera" on an active object, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera cam in Object.FindObjectsOfType<Camera>())
				{
					if (!cam.enabled || !cam.gameObject.activeInHierarchy)
						continue;
					if (cam.gameObject.CompareTag("MainCamera"))
						return cam;
					if (first == null)
						first = cam;
				}
				return first;
			}
		}

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// Width over height of the target, unless set.
		public float aspect
		{
			get { return _aspect > 0f ? _aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { _aspect = value; }
		}

		float halfHeight { get { return orthographicSize; } }
		float halfWidth { get { return orthographicSize * aspect; } }

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
		}

		// Viewport (0..1 across the view, z = distance in front of the camera) to world.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - 0.5f) * 2f * halfWidth, p.y + (position.y - 0.5f) * 2f * halfHeight, p.z + position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (!commandBuffers.TryGetValue(evt, out List<CommandBuffer> list))
			{
				list = new List<CommandBuffer>();
				commandBuffers[evt] = list;
			}
			list.Add(buffer);
		}

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (commandBuffers.TryGetValue(evt, out List<CommandBuffer> list))
				list.Remove(buffer);
		}
	}
}
