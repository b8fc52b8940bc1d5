/*
 * Runs a container through events. Interact raises OpenContainerEvent, and the open handler swaps
 * the sprite and starts watchPlayer. Once the player leaves reach, the close handler requests
 * collection of any uncollected loot and restores the closed sprite. Outside test scenes,
 * collecting needs a player holding input, tracked from StartInputEvent to EndInputEvent.
 * Finishing a move near the box prompts the player and pulses an indicator, and the box announces
 * its loot once when it first becomes visible.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using GameEvents;
using UnityEngine;

public class LootBox : LootContainer, IInteractable {

	[SerializeField] private GameObject indicator;
	private bool isOpen;
	private Character playerToCollect;
	private bool hasBeenAlerted;

	/// <summary>
	/// Always true outside battle. In battle it is true only in the arena scene, for a
	/// Player-tagged current player less than 1.5 units away.
	/// </summary>
	public bool CanInteract { get { return !BattleManager.InBattle || (GameManager.IsArenaScene && Vector3.Distance(ArenaManager.CurrentPlayer.Position, transform.position) < 1.5f && ArenaManager.CurrentPlayer.CompareTag("Player")); } }
	public override bool CanCollect { get { return (GameManager.IsTestScene || playerToCollect != null) && !collected; } }


	protected override void onLootVisible () {

		StartCoroutine(alertVisibility());
	}


	private IEnumerator alertVisibility () {

		yield return new WaitForSeconds(0.1f);

		try {

			// The check runs after the 0.1 second wait, and hasBeenAlerted limits the announcement
			// to once.
			if (!IsClipped && !hasBeenAlerted && entity != null) {

				hasBeenAlerted = true;

				Debug.Log("show loot " + entity.Name);

				Events.instance.Raise(new LootVisibleEvent { Entity = entity });
			}
		}
		catch (System.NullReferenceException) {
			Debug.LogError("NullReferenceException on LootBox.onLootVisible");
		}
	}


	protected override void Awake () {

		if (indicator) {
			indicator.SetActive(false);
		}

		base.Awake();
	}

	protected override void OnEnable () {
		base.OnEnable();

		Events.instance.AddListener(new Events.EventDelegate<OpenContainerEvent>(onOpenConainer));
		Events.instance.AddListener(new Events.EventDelegate<CloseContainerEvent>(onCloseConainer));
		Events.instance.AddListener(new Events.EventDelegate<StartInputEvent>(onStartInput));
		Events.instance.AddListener(new Events.EventDelegate<EndInputEvent>(onEndInput));
		Events.instance.AddListener(new Events.EventDelegate<MoveCompletedEvent>(onMoveCompleted));
	}

	protected override void OnDisable () {
		base.OnDisable();

		Events.instance.RemoveListener(new Events.EventDelegate<OpenContainerEvent>(onOpenConainer));
		Events.instance.RemoveListener(new Events.EventDelegate<CloseContainerEvent>(onCloseConainer));
		Events.instance.RemoveListener(new Events.EventDelegate<StartInputEvent>(onStartInput));
		Events.instance.RemoveListener(new Events.EventDelegate<EndInputEvent>(onEndInput));
		Events.instance.RemoveListener(new Events.EventDelegate<MoveCompletedEvent>(onMoveCompleted));
	}


	private void onStartInput (StartInputEvent e) {

		playerToCollect = e.Character;
	}

	private void onEndInput (EndInputEvent e) {

		playerToCollect = null;
	}


	private void onMoveCompleted (MoveCompletedEvent e) {

		if (!DialogDisplayUI.Open && e.Character.CompareTag("Player") && CanInteract && Loot != null) {

			Events.instance.Raise(new PlayerCanCollectLootEvent { Character = e.Character, Container = this });

			if (indicator) {
				indicator.SetActive(true);
				// Killing the tweens tagged with this box before resetting the scale keeps
				// repeated moves from stacking pulses.
				DOTween.Kill(this);
				indicator.transform.localScale = Vector3.one;
				indicator.transform.DOScale(1.25f, 1f).SetLoops(-1, LoopType.Yoyo).SetId(this);
			}
		}
	}


	private void onOpenConainer (OpenContainerEvent e) {

		// Opens only when the box is closed, the event names this box and it is collectible.
		// Otherwise a box that is already collected shows the collected message.
		if (!isOpen && e.Container == this && CanCollect) {

			isOpen = true;
			swapSprite(true);

			if (Asset != null) {
				SoundManager.PlayClip(Asset.OpenClip);
			}

			StartCoroutine(watchPlayer());

			switchChildLights(false);

			// The open rumble is 0.1 strength for 0.1 seconds, half of the close rumble.
			Events.instance.Raise(new FireRumbleEvent { RumbleDuration = 0.1f, RumbleStrength = 0.1f });

		} else if (collected) {
			Events.instance.Raise(new ShowMessageEvent { Message = I2.Loc.ScriptLocalization.code_collected, MessageType = ShowMessageEvent.Type.Alert, ReceivingObj = gameObject });
		}
	}


	protected override void onCollectLoot (CollectLootEvent e) {

		if (e.Container == this) {
			Events.instance.Raise(new CloseContainerEvent { Container = this });
		}

		base.onCollectLoot(e);

		if (indicator) {
			DOTween.Kill(this);
			indicator.SetActive(false);
		}

		// Child lights come back on only when loot remains.
		switchChildLights(Loot != null);
	}


	private void onCloseConainer (CloseContainerEvent e) {

		if (isOpen && e.Container == this) {

			// Closing a box that is still uncollected raises a collect request for it before the
			// sprite resets.
			if (!collected) {
				Events.instance.Raise(new CollectContainerEvent { Container = this });
			}

			isOpen = false;
			swapSprite(false);

			if (Asset != null) {
				SoundManager.PlayClip(Asset.OpenClip);
			}

			Events.instance.Raise(new FireRumbleEvent { RumbleDuration = 0.2f, RumbleStrength = 0.2f });
		}
	}


	public bool CanAutoInteract (Character actor) {

		// Auto interaction is limited to Player-tagged actors outside battle.
		return !BattleManager.InBattle && actor.Object.tag == "Player";
	}


	public void Interact (Transform child = null) {

		if (CanInteract) {

			Events.instance.Raise(new OpenContainerEvent { Container = this });
		} else {
			Events.instance.Raise(new OpenAlertEvent { Message = I2.Loc.ScriptLocalization.code_adjacent_container });
		}
	}


	private IEnumerator watchPlayer () {

		// Polls every 0.1 seconds. onCloseConainer ignores the resulting close event if the box is
		// already closed.
		while (isOpen && CanInteract) {
			yield return new WaitForSeconds(0.1f);
		}

		Events.instance.Raise(new CloseContainerEvent { Container = this });
	}


	private void swapSprite (bool open) {

		// The last sprite state is the open look and the first is the closed one, so with a single
		// state both are the same sprite.
		if (Asset != null && Asset.States.Length > 0) {
			sr.sprite = open ? Asset.States.Last() : Asset.States.First();
		}
	}
}
