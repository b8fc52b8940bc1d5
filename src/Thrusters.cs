/*
 * Shows and orients a character's thruster particle effects. Update turns the child particle
 * objects on while the character is alive, in battle and not fog-clipped, and off otherwise. Scene
 * start switches them on only when the parent Rigidbody2D is tagged Player, and death switches
 * them off. Orientation follows the rigidbody's velocity or FaceDirectionEvents, snapped to one
 * axis. Clipping is set by whoever handles the clipping toggle event raised in Start and
 * OnDestroy.
 */
using UnityEngine;

public class Thrusters : MonoBehaviour, ICharacter, FogSystem.IFogClipped
{
	Rigidbody2D _rb;
	Vector2 currentDirection = Vector2.zero;
	Character character = null;
	ParticleSystem[] particles;
	bool activated = false;
	private bool clipped;

	/// <summary>
	/// Looked up lazily from the parents and cached once found; a null result is retried on every
	/// access.
	/// </summary>
	Rigidbody2D rb
	{
		get
		{
			if (_rb == null)
			{
				_rb = GetComponentInParent<Rigidbody2D>();
			}
			return _rb;
		}
	}

	void Awake()
	{
		particles = GetComponentsInChildren<ParticleSystem>();
	}

	// Use this for initialization
	void Start ()
	{
		// Hides the particles unless onSceneStart has already turned them on.
		if (!activated) activateThrusters(false);
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent{ Clipped = this });
	}

	void OnDestroy ()
	{
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent{ Clipped = this });
	}

	void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.FaceDirectionEvent>(onFaceDirection);
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
	}

	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.FaceDirectionEvent>(onFaceDirection);
		GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
	}

	void Update(){
		if (rb != null && rb.velocity != Vector2.zero) {
			rotateThrusters(rb.velocity);
		}
		bool inBattle = character != null && !character.Dead && character.IsInBattle;
		// activateThrusters runs only when the state changes, so SetActive is not repeated every
		// frame.
		if (!activated && !clipped && inBattle) {
			activateThrusters(true);
		} else if (activated) {
			if (clipped || !inBattle) {
				activateThrusters(false);
			}
		}
	}

	void activateThrusters(bool activate)
	{
		activated = activate;
		foreach (ParticleSystem item in particles) {
			item.gameObject.SetActive(activate);
		}
	}

	void onSceneStart(GameEvents.SceneStartEvent e)
	{
		activateThrusters(rb != null && rb.gameObject.tag == "Player");
	}

	void onFaceDirection(GameEvents.FaceDirectionEvent e) {
		if (ReferenceEquals(e.Character, character)) {
			rotateThrusters(e.Direction);
		}
	}

	void onDeath(GameEvents.DeathEvent e) {
		if (ReferenceEquals(e.Character, character)) {
			activateThrusters(false);
		}
	}

	void rotateThrusters(Vector2 direction) {
		Vector2 normalDirection = getNormalizedDirection(direction);
		if (normalDirection != currentDirection) {
			currentDirection = normalDirection;
			// Horizontal facing turns the thrusters 90° about world up, and vertical facing resets
			// the rotation.
			if (Mathf.Abs (normalDirection.x) == 1f) {
				transform.rotation = Quaternion.AngleAxis(90, Vector3.up);
			} else {
				transform.rotation = Quaternion.AngleAxis(0, Vector3.up);
			}
		}
	}


	Vector2 getNormalizedDirection(Vector2 direction) {
		// Only allow x or y direction, not both, it will not work well with the locomotion state machine.
		if (Mathf.Abs (direction.x) > Mathf.Abs (direction.y)) {
			return new Vector2(Mathf.Sign(direction.x) * 1f, 0f);
		} 
		// This is reached when |y| ≥ |x|, so ties go to y: (1, -1) gives (0, -1). A zero vector
		// gives (0, 1) because Mathf.Sign(0) is 1.
		return new Vector2(0f, Mathf.Sign(direction.y) * 1f);
	}

	#region IFogClipped implementation

	public bool IsClipped
	{
		get
		{
			return clipped;
		}

		set
		{
			clipped = value;
		}
	}

	#endregion

	#region IPosition implementation

	public Vector3 Center {
		get {
			return transform.position;
		}
	}

	#endregion

	#region ICharacter implementation

	public void SetCharacter (Character details)
	{
		this.character = details;
	}

	#endregion
}
