// Stand-in for Unity's Sprite (UnityEngine): a rectangle of a texture with a pivot, and its quad mesh.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		// A blank placeholder sprite (for art that is not shipped).
		internal Sprite()
		{
			rect = new Rect(0, 0, 0, 0);
			pixelsPerUnit = 100f;
		}

		// pivot is normalised (0..1 of the rect), as in Sprite.Create.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			sprite.name = texture != null ? texture.name : "";
			return sprite;
		}

		// Local bounds in world units, around the pivot.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				Vector3 center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		// The full-rect quad: bottom-left, top-left, top-right, bottom-right, in world units from the pivot.
		public Vector2[] vertices
		{
			get
			{
				float x0 = -pivot.x / pixelsPerUnit, y0 = -pivot.y / pixelsPerUnit;
				float x1 = (rect.width - pivot.x) / pixelsPerUnit, y1 = (rect.height - pivot.y) / pixelsPerUnit;
				return new Vector2[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
			}
		}

		public ushort[] triangles
		{
			get { return new ushort[] { 0, 1, 2, 2, 3, 0 }; }
		}

		// Texture coordinates of the vertices.
		public Vector2[] uv
		{
			get
			{
				float w = texture != null && texture.width > 0 ? texture.width : 1f;
				float h = texture != null && texture.height > 0 ? texture.height : 1f;
				float u0 = rect.x / w, v0 = rect.y / h, u1 = rect.xMax / w, v1 = rect.yMax / h;
				return new Vector2[] { new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0) };
			}
		}
	}
}
