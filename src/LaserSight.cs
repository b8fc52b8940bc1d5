/*
 * Draws a red, half-transparent aim line from the character's weapon to the WeaponController's
 * target while that character has a selection. A SelectEvent with a non-null Selected starts a
 * coroutine that waits half a second, shows the line and redraws it every 0.5–1 s with a small
 * jitter. A null selection or a RecoilEvent for the character stops the coroutine and hides the
 * line.
 */
using UnityEngine;
using System.Collections;

public class LaserSight :  MonoBehaviour, ICharacter
{
	LineRenderer lr;
	Character character;
	WeaponSpawnPoint spawnPoint;
	WeaponController wc;

	void Awake()
	{
		if (!lr) lr = GetComponentInChildren<LineRenderer>();
		if (lr) lr.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.RecoilEvent>(onRecoil);
		GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(onSelect);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.RecoilEvent>(onRecoil);
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(onSelect);
	}

	// Use this for initialization
	void Start ()
	{
		wc = GetComponentInParent<WeaponController>();
		if (wc)
		{
			spawnPoint = wc.spawnPoint;
		}
	}

	void onSelect(GameEvents.SelectEvent e)
	{
		if (ReferenceEquals(character, e.Selector))
		{
			if (e.Selected != null)
			{
				showLine();
			}
			else
			{
				hideLine();
			}
		}
	}

	void onRecoil(GameEvents.RecoilEvent e)
	{
		if (ReferenceEquals(character, e.Character))
		{
			hideLine();
		}
	}

	void showLine()
	{
		// Stopping first restarts the delay and keeps repeated selections from running two
		// animations at once.
		StopCoroutine("lineDrawAndAnimate");
		StartCoroutine("lineDrawAndAnimate");
	}

	void hideLine()
	{
		StopCoroutine("lineDrawAndAnimate");
		if (lr) lr.gameObject.SetActive(false);
	}

	IEnumerator lineDrawAndAnimate()
	{
		if (lr) lr.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.5f);
		if (lr)
		{
			lr.gameObject.SetActive(true);
			drawLine(weaponOrigin, wc.targetGridPosition);
		}
		float sign = 1f;
		while (lr.gameObject.activeSelf)
		{
			yield return new WaitForSeconds(Random.Range(0.5f, 1f));
			// The offset is 0–0.05 on x and y, and flipping the sign each pass moves the end point
			// to alternate sides of the target.
			drawLine(weaponOrigin, wc.targetGridPosition + new Vector3(Random.Range(0f, 0.05f), Random.Range(0f, 0.05f), 0f) * sign);
			sign *= -1f;
		}
	}

	Vector3 weaponOrigin
	{
		get{
			// Needs Start to have found a WeaponSpawnPoint and SetCharacter to have run.
			return spawnPoint.GetSpawnWorldLocation(character.Facing);
		}
	}

	void drawLine(Vector3 origin, Vector3 dest)
	{
		lr.positionCount = 2;
		lr.SetPosition(0, origin);
		lr.SetPosition(1, dest);
		lr.startColor = Utils.GetColorTransparent(Color.red, 0.5f);
		lr.endColor = Utils.GetColorTransparent(Color.red, 0.5f);
	}

	#region ICharacter implementation

	public void SetCharacter (Character details)
	{
		this.character = details;
	}

	#endregion
}
