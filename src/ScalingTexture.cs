using UnityEngine;

// Stretches a tiled sprite (and its collider, in subclasses) to a scale given in tiles.
public class ScalingTexture : MonoBehaviour
{
	protected Vector2 scale = Vector2.one;
	protected BoxCollider2D col;
	private SpriteRenderer spriteRenderer;

	protected virtual void Awake()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
		col = GetComponent<BoxCollider2D>();
	}

	public void SetScale(Vector2 newScale)
	{
		scale = newScale;
		scaleObject();
	}

	protected virtual void scaleObject()
	{
		if (spriteRenderer == null)
		{
			spriteRenderer = GetComponent<SpriteRenderer>();
		}

		if (spriteRenderer != null)
		{
			spriteRenderer.size = scale;
		}
	}
}
