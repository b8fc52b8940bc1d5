/*
 * Base for board objects. Outside arena and test scenes it destroys itself. Otherwise it fetches
 * its collider, sprite and id and collects its child lights. In Start it builds an
 * EnvironmentDetails entity from the asset with health reset, broadcasts it through SetEntity to
 * the components on this object, and adds an interact cursor. Door overrides Awake and Start and
 * calls both base versions.
 */
using System.Collections.Generic;
using UnityEngine;

public class Environment : MonoBehaviour {

	[SerializeField] public EnvironmentAsset Asset;
	protected IEntity entity;
	protected SpriteRenderer sr;
	protected BoxCollider2D coll;
	protected UniqueId uid;
	private IEnumerable<LightSource> childLights;

	public CoverType CoverType { get { return Asset == null ? CoverType.None : Asset.Type; } }
	public IEntity Entity { get { return entity; } }

	protected string id { get { return uid == null ? "" : uid.ID; } }


	protected virtual void Awake () {

		if (!GameManager.IsArenaScene && !GameManager.IsTestScene) {

			Destroy(this);

			return;
		}

		coll = GetComponent<BoxCollider2D>();
		sr = GetComponent<SpriteRenderer>();
		uid = GetComponent<UniqueId>();

		setUpLights();

		// A collider already disabled in the scene moves the sprite to the lower sorting layer at
		// order 501.
		if (coll != null && !coll.enabled) {
			disableCollision();
		}
	}


	protected virtual void Start () {

		setEntity();
	}


	private void setEntity () {

		initEntity();
	}


	protected virtual void initEntity (EnvironmentDetails env) {


		env.Object = gameObject;
		entity = env;

		// DontRequireReceiver keeps this call silent when no component on the object has
		// SetEntity.
		gameObject.SendMessage("SetEntity", entity, SendMessageOptions.DontRequireReceiver);

		setCursor();
	}


	protected virtual void initEntity () {

		var env = new EnvironmentDetails { Asset = Asset };

		env.ResetHealth();

		initEntity(env);
	}


	protected virtual void setCursor () {

		var cursor = gameObject.AddComponent<ShowCursor>();

		cursor.Type = CustomCursorAsset.CursorType.Interact;
	}


	protected void disableCollision () {

		coll.enabled = false;
		sr.sortingLayerName = "Environment Below";
		sr.sortingOrder = 501;
	}


	protected void saveState () {
	}


	private void setUpLights () {

		// Lights are collected only when an asset is set; otherwise switchChildLights skips them
		// as null.
		if (Asset != null) {
			childLights = GetComponentsInChildren<LightSource>();
		}
	}


	protected void flickerChildLights () {

		foreach (LightSource light in childLights) {
			light.gameObject.AddComponent<FlickeringLight>();
		}
	}


	protected void switchChildLights (bool on) {

		if (childLights != null) {
			foreach (LightSource light in childLights) {
				light.gameObject.SetActive(on);
			}
		}
	}
}
