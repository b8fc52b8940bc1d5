// Stand-in for Unity's Renderer, SpriteRenderer, LineRenderer, ParticleSystem and ParticleSystemRenderer (UnityEngine): they keep what is set, nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _sharedMaterials = new Material[0];
		MaterialPropertyBlock propertyBlock;
		bool ownMaterial;

		public bool enabled = true;
		public string sortingLayerName = "Default";
		public int sortingOrder;

		// World bounds; a plain renderer is a point at its transform.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public Material sharedMaterial
		{
			get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
			set
			{
				if (_sharedMaterials.Length == 0)
					_sharedMaterials = new Material[1];
				_sharedMaterials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_sharedMaterials.Clone(); }
			set { _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				Material shared = sharedMaterial;
				if (shared == null)
					return null;
				if (!ownMaterial)
				{
					shared = new Material(shared) { name = shared.name + " (Instance)" };
					sharedMaterial = shared;
					ownMaterial = true;
				}
				return shared;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = false;
			}
		}

		// Copies this renderer's block into the given one (cleared when the renderer has none).
		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.Clear();
			if (propertyBlock != null)
				properties.values.CopyFrom(propertyBlock.values);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				propertyBlock = null;
				return;
			}
			propertyBlock = new MaterialPropertyBlock();
			propertyBlock.values.CopyFrom(properties.values);
		}

	}

	public class SpriteRenderer : Renderer
	{
		Vector2 customSize;
		bool hasCustomSize;

		public Sprite sprite;
		public Color color = Color.white;

		// The drawn size in local units (for tiled or sliced sprites): the sprite's own size until set.
		public Vector2 size
		{
			get
			{
				if (hasCustomSize)
					return customSize;
				return sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero;
			}
			set
			{
				customSize = value;
				hasCustomSize = true;
			}
		}

		// The sprite's bounds (stretched to size when set), scaled and moved to the transform.
		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
					return new Bounds(transform.position, Vector3.zero);
				Bounds local = sprite.bounds;
				if (hasCustomSize)
				{
					Vector3 own = local.size;
					Vector3 stretch = new Vector3(own.x != 0f ? customSize.x / own.x : 0f, own.y != 0f ? customSize.y / own.y : 0f, 1f);
					local = new Bounds(Vector3.Scale(local.center, stretch), new Vector3(customSize.x, customSize.y, 0f));
				}
				Vector3 scale = transform.lossyScale;
				Vector3 center = transform.position + Vector3.Scale(local.center, scale);
				Vector3 size = Vector3.Scale(local.size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				return new Bounds(center, size);
			}
		}
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public bool useWorldSpace = true;

		public int positionCount
		{
			get { return positions.Length; }
			set
			{
				Vector3[] resized = new Vector3[Mathf.Max(0, value)];
				System.Array.Copy(positions, resized, Mathf.Min(positions.Length, resized.Length));
				positions = resized;
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			positions[index] = position;
		}

		public override Bounds bounds
		{
			get
			{
				if (positions.Length == 0)
					return new Bounds(transform.position, Vector3.zero);
				Bounds b = new Bounds(world(positions[0]), Vector3.zero);
				for (int i = 1; i < positions.Length; i++)
					b.Encapsulate(world(positions[i]));
				return b;
			}
		}

		Vector3 world(Vector3 p)
		{
			return useWorldSpace ? p : transform.TransformPoint(p);
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	// Plays or not; no particles are simulated.
	public class ParticleSystem : Component
	{
		bool playing;
		bool paused;
		bool emissionEnabled = true;
		float shapeRadius = 1f;

		public int maxParticles = 1000;

		public bool isPlaying { get { return playing && !paused; } }

		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		// Like Unity's defaults, Play, Stop and Pause act on the child systems too.
		public void Play()
		{
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			{
				ps.playing = true;
				ps.paused = false;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			{
				ps.playing = false;
				ps.paused = false;
			}
		}

		public void Pause()
		{
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			{
				if (ps.playing)
					ps.paused = true;
			}
		}

		// Module handles: like Unity's, they are structs that write straight through to their system.
		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public bool enabled
			{
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float radius
			{
				get { return system.shapeRadius; }
				set { system.shapeRadius = value; }
			}
		}
	}
}
