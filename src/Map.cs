/*
 * Tracks fog of war on a grid of whole world units, with an explored layer and a visible layer
 * held as textures. Initialize must run first: it sizes the grid to the level bounds plus a
 * camera-sized margin on each side, fills both layers and publishes shader globals. Clear marks
 * cells as seen, and Apply pushes pixel changes to both layers. BFSCleared floods outward over
 * cleared, unobstructed cells. Only the explored layer is saved, as a base64 PNG; the visible
 * layer starts black again after loading.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using FullSerializer;
using TextureMaps;
using GameEvents;

[fsObject(Processor = typeof(SerializableProcessor))]
public class Map : ISerializable
{
	[SerializeField] private string serializedMap;
	private UnityEngine.Color[] blackBitmap;
	private UnityEngine.Color[] whiteBitmap;
	private bool isInitialized;
	/// <summary>
	/// Scratch sets and queue for BFSCleared, reused between calls to avoid reallocating them.
	/// </summary>
	private HashSet <GridVector> result;
	private HashSet<GridVector> visited;
	private Queue<GridVector> queue;

	private TextureMap exploredMap;
	private BufferedMap visibleMap;

	[field: SerializeField]
	public int Width { get; private set; }
	[field: SerializeField]
	public int Height { get; private set; }

	public void Initialize ()
	{
		if (isInitialized) {
			return;
		}

		// Expects an object tagged "Mission Manager" that carries an IMission component.
		IMission mission = GameObject.FindGameObjectWithTag ("Mission Manager").GetComponent <IMission> ();
		Vector2 cameraExtents = CameraFollow.GetCameraExtents (Camera.main);

		float left = Mathf.Abs (mission.LevelBounds.min.x - mission.MapOrigin.x);
		float top = Mathf.Abs (mission.LevelBounds.max.y - mission.MapOrigin.y);
		// Rounding the extents up keeps the margin a whole number of cells.
		cameraExtents = new Vector2 (Mathf.CeilToInt (cameraExtents.x), Mathf.CeilToInt (cameraExtents.y));

		// Origin is the grid's top-left corner. For example, a level 20 wide with camera extents
		// of 8.3 (rounded to 9) gives Width = ceil(20 + 18) = 38.
		Origin = mission.MapOrigin + new Vector3 (-left - cameraExtents.x, top + cameraExtents.y);
		Width = Mathf.CeilToInt (mission.LevelBounds.size.x + cameraExtents.x * 2f);
		Height = Mathf.CeilToInt (mission.LevelBounds.size.y + cameraExtents.y * 2f);
		Debug.Log (string.Format ("fog map is {0} x {1} and at {2}", Width, Height, Origin));

		exploredMap = new TextureMap (Width, Height);
		visibleMap = new BufferedMap (Width, Height);

		blackBitmap = Utils.Repeat (Color.black, Width * Height);
		whiteBitmap = Utils.Repeat (Color.white, Width * Height);

		ResetMap(Layer.Visible);

		// The demo scene, or the setting fow_start_explored equal to "1", starts the explored
		// layer fully white.
		if (GameManager.IsDemoScene || (GameState.instance != null &&
		    GameState.instance.GetSetting("fow_start_explored", "0") == "1"))
		{
			ClearMap(Layer.Explored);
		}
		else
		{			
			ResetMap(Layer.Explored);
		}
		Apply ();
		isInitialized = true;
		// The shader globals reference the textures, so this runs after the maps are built.
		ExposeFogParams ();
		initBfsElements();
	}
		
	[field: SerializeField]
	public Vector3 Origin { get; private set; }

	public bool IsAlive { get { return isInitialized; } }

	public void Dispose ()
	{
		isInitialized = false;
		if (exploredMap != null) {
			exploredMap.Dispose();
		}

		if (visibleMap != null) {
			visibleMap.Dispose();
		}
	}
		
	public void BindImage (Image image)
	{
		image.sprite = Sprite.Create (
			exploredMap.Texture, new Rect (0, 0, exploredMap.Texture.width, exploredMap.Texture.height), image.rectTransform.pivot);
	}


	public void Apply ()
	{
		exploredMap.Apply ();
		visibleMap.Apply ();
	}

	private void ExposeFogParams ()
	{
		Shader.SetGlobalVector ("_FogOrigin", Origin);
		Shader.SetGlobalVector ("_FogMapWorldSize", new Vector2 (Width, Height));

		Shader.SetGlobalTexture ("_FogExploredMap", exploredMap.Texture);
		Shader.SetGlobalTexture ("_FogVisibleMap", visibleMap.Texture);
		Shader.SetGlobalColor ("_FogColor", Color.black);
	}


	private ITextureMap getMap (Layer layer)
	{
		switch (layer) {
		case Layer.Explored:
			return exploredMap;

		case Layer.Visible:
			return visibleMap;

		default:
			throw new NotSupportedException ();
		}
	}

	/// <summary>
	/// Black marks hidden cells and white marks cleared ones; readers treat grayscale above 0.01 as
	/// cleared.
	/// </summary>
	public void ResetMap (Layer layer)
	{
		getMap (layer).SetPixels(blackBitmap);
	}

	public void ClearMap (Layer layer)
	{
		getMap (layer).SetPixels(whiteBitmap);
	}

	void initBfsElements() {
		//make sure all 3 data structures are initialized and cleared
		if (result == null) {
			result = new HashSet<GridVector> ();
			Utils.SetInitialCapacity (result, 500);
		} else {
			result.Clear ();
		}

		if (visited == null) {
			visited = new HashSet<GridVector> ();
			Utils.SetInitialCapacity (visited, 500);
		} else {
			visited.Clear ();
		}

		if (queue == null) {
			queue = new Queue<GridVector> (500);
		} else {
			queue.Clear ();
		}
	}

	/// <summary>
	/// The root is always in the result, even if it is blocked or not cleared. A neighbour joins
	/// only if no collider on the mask overlaps its world centre, it lies within maxSteps of the
	/// root, and it is cleared on the layer.
	/// </summary>
	public HashSet<GridVector> BFSCleared (Layer layer, GridVector root, int maxSteps, int collisionLayerMask)
	{
		initBfsElements ();

		queue.Enqueue (root);
		visited.Add (root);

		// Add the root in case it's not cleared
		result.Add (root);


		while (queue.Count > 0) {

			GridVector currentPos = queue.Dequeue ();

			// For all neighbors
			foreach (GridVector vector in GridVector.NeighborOffsets) {

				GridVector childPos = currentPos + vector;


				if (!visited.Contains (childPos)) {

					bool distanceCheck = GridVector.Distance (root, childPos) > maxSteps;


					if (Physics2D.OverlapPoint (GridToWorld (childPos), collisionLayerMask) == null &&
						!distanceCheck && IsCleared (layer, childPos)) {

						queue.Enqueue (childPos);
						result.Add (childPos);
					}

					// Rejected cells are also marked visited, so each cell is tested only once.
					visited.Add (childPos);
				}

			}

		}

		// Returns the shared set, which the next call clears.
		return result;
	}

	/// <summary>
	/// Visible takes priority over Explored; cells outside the grid, or cleared on neither layer,
	/// give "".
	/// </summary>
	public string GetMapState(GridVector pos)
	{
		if (pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height) {
			if (visibleMap.GetPixel (pos.X, pos.Y).grayscale > 0.01f) {
				return "Visible";
			}
			else if (exploredMap.GetPixel(pos.X, pos.Y).grayscale > 0.01f) {
				return "Explored";
			}
			return "";
		} else {
			return "";
		}
	}

	public bool IsCleared (Layer layer, GridVector pos)
	{
		if (pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height) {
			return getMap (layer).GetPixel (pos.X, pos.Y).grayscale > 0.01f;
		} else {
			return false;
		}
	}

	public bool BufferIsVisible(GridVector pos) {
		if (pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height) {
			return visibleMap.GetBufferedPixel(pos.X, pos.Y).grayscale > 0.01f;
		} else {
			return false;
		}
	}

	/// <summary>
	/// MapExploredEvent is raised only the first time a cell becomes explored. Positions outside
	/// the grid are ignored.
	/// </summary>
	public void Clear (GridVector pos)
	{
		if (pos.X >= 0 && pos.Y >= 0 && pos.X < Width && pos.Y < Height) {
			getMap (Layer.Visible).SetPixel (pos.X, pos.Y, Color.white);

			if (!IsCleared (Layer.Explored, pos)) {
				getMap (Layer.Explored).SetPixel (pos.X, pos.Y, Color.white);

				Events.instance.Raise (new MapExploredEvent { Pos = pos });
			}
		}
	}

	public Vector2 WorldToUV (Vector3 worldPos)
	{
		Vector3 map = worldPos.XY () - Origin.XY ();

		// Grid row 0 is at the bottom. A point 10 units below the origin with Height 40 has map.y
		// = -10, so v = 1 - 10/40 = 0.75.
		return new Vector2 (map.x / Width, 1 - -map.y / Height);
	}

	public GridVector WorldToGrid (Vector3 worldPos)
	{
		Vector2 uv = WorldToUV (worldPos);

		// Continuing the example, v = 0.75 with Height 40 gives row 30.
		return new GridVector (Mathf.FloorToInt (uv.x * Width),
			Mathf.FloorToInt (uv.y * Height));
	}

	public Vector2 GridToUV (GridVector pos)
	{
		// Adding 0.5 targets the cell centre.
		float x = pos.X + 0.5f;
		float y = pos.Y + 0.5f;

		return new Vector2 (x / Width, y / Height);
	}

	public Vector3 GridToWorld (GridVector pos)
	{
		Vector2 uv = GridToUV (pos);
		// This undoes WorldToUV. Row 30 with Height 40 gives v = 30.5/40, and -(1 - 0.7625) * 40 =
		// -9.5, i.e. 9.5 units below the origin.
		return new Vector3 (uv.x * Width, -(1 - uv.y) * Height) + Origin.XY ();
	}

	public void OnSerializing ()
	{
		byte[] serializedTexture = exploredMap.Texture.EncodeToPNG ();
		serializedMap = Convert.ToBase64String (serializedTexture);
	}


	public void OnDeserialized ()
	{
		// Width and Height come from the serialized fields, so the grid matches the saved PNG.
		exploredMap = new TextureMap (Width, Height);
		visibleMap = new BufferedMap (Width, Height);
		blackBitmap = Utils.Repeat (Color.black, Width * Height);

		exploredMap.LoadImage (Convert.FromBase64String (serializedMap));
		ResetMap (Layer.Visible);
		Apply ();
		isInitialized = true;
	}

	public enum Layer
	{
		Explored,
		Visible
	}
}
