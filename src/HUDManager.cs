/*
 * Shows and hides battle HUD canvas groups in response to game events. A move by a leading player
 * character reveals the HUD after half a second, while other moves and cinematic dialog hide it.
 * Selecting a character shows an enemy detail panel. Each team member or companion gets one
 * instantiated display, kept in a dictionary and shown only while that character is current.
 * Visibility is set through CanvasGroup alpha, interactable and raycast flags rather than by
 * deactivating objects.
 */
using System.Collections;
using System.Collections.Generic;
using GameEvents;
using UnityEngine;

public class HUDManager : MonoBehaviour
{
	[SerializeField] GameObject enemyDetail;
	[SerializeField] GameObject[] hudElements;
	[SerializeField] GameObject playerDisplayPrefab;
	[SerializeField] Transform playerDisplayParent;

	[SerializeField] GameObject invisibleItems;
	[SerializeField] GameObject actionItems;

	CanvasGroup panelCanvas;
	CanvasGroup actionCanvas;
	CanvasGroup enemyDetailsCG;
	Character current;
	/// <summary>
	/// One display per character, created lazily on the first add; keys are never removed in this
	/// class.
	/// </summary>
	Dictionary<Character, CanvasGroup> playerCGs;

	/// <summary>
	/// Active state of each hudElements entry, captured before a 720p hide so it can be restored
	/// and then cleared.
	/// </summary>
	Dictionary<GameObject, bool> hudElementsState;

	bool isEnemyDetailVisible
	{
		get
		{
			// Visibility is read back from alpha, so this reports false whenever the panel is
			// missing.
			return enemyDetailsCG && Utils.Approximately(enemyDetailsCG.alpha, 1.0f);
		}
		set
		{
			if (enemyDetailsCG)
			{
				enemyDetailsCG.alpha = value ? 1.0f : 0.0f;
				enemyDetailsCG.blocksRaycasts = value;
			}
		}
	}

	bool isShowing;

	private void Awake()
	{
		hudElementsState = new Dictionary<GameObject, bool>();

		if (invisibleItems == null)
		{
			// Without a separate container, the HUD's own object becomes the panel that hide and
			// show fade.
			this.invisibleItems = this.gameObject;
		}

		this.panelCanvas = UIUtils.GetOrAddComponent<CanvasGroup>(invisibleItems);

		if (actionItems)
		{
			this.actionCanvas = UIUtils.GetOrAddComponent<CanvasGroup>(actionItems);
		}

		if (enemyDetail)
		{
			// Activated so the detail panel exists, then hidden through its canvas group instead.
			enemyDetail.SetActive(true);
			enemyDetailsCG = UIUtils.GetOrAddComponent<CanvasGroup>(enemyDetail);
			isEnemyDetailVisible = false;
		}
	}

	private void OnEnable()
	{
		Events.instance.AddListener<MoveReadyEvent>(onMoveReady);
		Events.instance.AddListener<SelectEvent>(onSelect);
		Events.instance.AddListener<PreloadBattleCards>(onPreloadBattleCards);
		Events.instance.AddListener<AddCompanionEvent>(onAddCompanion);
		Events.instance.AddListener<StartMoveEvent>(onStartMove);
		Events.instance.AddListener<DeferTurnEvent>(onDeferTurn);
		Events.instance.AddListener<CinematicDialogStartEvent>(onCinematicDialogStart);
		Events.instance.AddListener<CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<MoveReadyEvent>(onMoveReady);
		Events.instance.RemoveListener<SelectEvent>(onSelect);
		Events.instance.RemoveListener<PreloadBattleCards>(onPreloadBattleCards);
		Events.instance.RemoveListener<AddCompanionEvent>(onAddCompanion);
		Events.instance.RemoveListener<StartMoveEvent>(onStartMove);
		Events.instance.RemoveListener<DeferTurnEvent>(onDeferTurn);
		Events.instance.RemoveListener<CinematicDialogStartEvent>(onCinematicDialogStart);
		Events.instance.RemoveListener<CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	void onCinematicDialogStart(CinematicDialogStartEvent e)
	{
		hideHUD();
	}

	void onCinematicDialogEnd(CinematicDialogEndEvent e)
	{
		showHUD();
	}

	void onStartMove(StartMoveEvent e)
	{
		// Only a player character that is not following brings the HUD back. Stopping first
		// restarts the 0.5 s delay, so rapid moves show it once, for the latest character.
		if (e.Character.IsPlayerCharacter && !e.Character.IsFollowing)
		{
			StopCoroutine("delayShowHud");
			StartCoroutine("delayShowHud", e.Character);
		}
		else
		{
			hideHUD();
		}
	}

	void onDeferTurn(DeferTurnEvent e)
	{
		hideActions();
		setEnemyDetailState(false);
	}

	void onMoveReady(MoveReadyEvent e)
	{
		hideActions();
		setEnemyDetailState(false);
	}

	void onSelect(SelectEvent e)
	{
		if (enemyDetail)
		{
			if (e.Selected == null)
			{
				setEnemyDetailState(false);
			}
			else if (Settings.ShowHelp && e.Selected is Character)
			{
				setEnemyDetailState(true);
				enemyDetail.SendMessage("SetCharacter", (Character)e.Selected);
			}
		}
	}

	void onAddCompanion(AddCompanionEvent e)
	{
		addPlayerHud(e.Character);
	}

	void onPreloadBattleCards(PreloadBattleCards e)
	{
		foreach (Character character in GameState.Team)
		{
			addPlayerHud(character);
		}
	}

	/// <summary>
	/// Started by name so onStartMove can stop a pending run before starting another.
	/// </summary>
	IEnumerator delayShowHud(Character character)
	{
		yield return new WaitForSeconds(0.5f);
		showActions();
		showHUD();
		showCharacter(character);
	}

	/// <summary>
	/// Without an action canvas, actions share the main panel, so hiding the actions hides the
	/// whole HUD.
	/// </summary>
	void showActions(bool show = true)
	{
		if (actionCanvas)
		{
			actionCanvas.interactable = show;
			actionCanvas.alpha = show ? 1.0f : 0.0f;
		}
		else
		{
			// if there's no separate action pane, show action hud
			showHUD(show);
		}
	}

	void hideActions()
	{
		showActions(false);
	}

	void showHUD(bool show = true)
	{
		if (panelCanvas)
		{
			panelCanvas.interactable = show;
			panelCanvas.alpha = show ? 1.0f : 0.0f;
		}
	}

	void hideHUD()
	{
		showHUD(false);
	}

	void addPlayerHud(Character character)
	{
		if (playerCGs == null)
		{
			playerCGs = new Dictionary<Character, CanvasGroup>();
		}

		if (playerDisplayPrefab && !playerCGs.ContainsKey(character))
		{
			GameObject instance = UIUtils.InstantiatePrefab(playerDisplayPrefab, this.playerDisplayParent, null);
			instance.SendMessage("SetCharacter", character);
			RectTransform rectTransform = instance.GetComponent<RectTransform>();
			playerCGs.Add(character, instance.GetComponent<CanvasGroup>());
			// Stretches the new display to fill its parent, then starts it hidden until
			// showCharacter picks it.
			rectTransform.anchoredPosition = Vector2.zero;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.sizeDelta = Vector2.zero;

			hideCharacterHUD(character);
		}
	}

	void showCharacter(Character character)
	{
		hideActiveCharacter();

		// current changes only when the new character has a display; otherwise it stays null after
		// the hide above.
		if (character != null && playerCGs.ContainsKey(character))
		{
			showCharacterHUD(character);
			current = character;
		}
	}

	void hideActiveCharacter()
	{
		if (current != null && playerCGs.ContainsKey(current))
		{
			hideCharacterHUD(current);
			current = null;
		}
	}

	void hideCharacterHUD(Character character)
	{
		showCharacterHUD(character, false);
	}

	void showCharacterHUD(Character character, bool show = true)
	{
		if (character != null && playerCGs.ContainsKey(character))
		{
			// Moving to the last sibling draws this display above the others, and this also
			// happens when hiding.
			playerCGs[character].transform.SetAsLastSibling();
			playerCGs[character].interactable = show;
			playerCGs[character].alpha = show ? 1.0f : 0.0f;
			playerCGs[character].blocksRaycasts = show;
		}
	}

	void setEnemyDetailState(bool show)
	{
		// Only at 720p are the listed HUD elements hidden while enemy details show. They are
		// restored from the saved states when details close or help is off. The first save for
		// each element wins, so a second show keeps the original state.
		if (ScreenResolutionManager.CurrentScreen == ScreenResolutionManager.ScreenSize.r720p)
		{
			if (Settings.ShowHelp && show)
			{
				foreach (var hudElement in hudElements)
				{
					if (!hudElementsState.ContainsKey(hudElement))
					{
						hudElementsState.Add(hudElement, hudElement.activeSelf);
					}

					hudElement.SetActive(false);
				}
			}
			else
			{
				foreach (var hudElement in hudElements)
				{
					if (hudElementsState.ContainsKey(hudElement))
					{
						hudElement.SetActive(hudElementsState[hudElement]);
					}
				}
				hudElementsState.Clear();
			}
		}
		isEnemyDetailVisible = show;
	}

}
