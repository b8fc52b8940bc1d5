/*
 * Runs the objective chooser screen: it holds the objectives, tracks the selected one, shows its
 * details and zone, and places one map node per objective in that zone. SetObjectives is the entry
 * point. It picks a default selection and, after one second, raises PreviewObjectiveEvent, which
 * returns through onPreviewObjective to show that objective. A zone change chains two
 * TransitionMapEvents, first out to the world view and then into the zone, and objective nodes are
 * only created when the second one finishes. The loadout button either confirms an immediate
 * launch or opens the loadout screen, depending on the objective's start point.
 */
using System.Collections.Generic;
using DG.Tweening;
using GameEvents;
using I2.Loc;
using System.Linq;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapObjectiveChooser : MonoBehaviour
{
	[SerializeField] GameObject basePrefab;
	[SerializeField] GameObject objectivesGrid;
	[SerializeField] GameObject objectiveDetails;
	[SerializeField] GameObject zoneDetails;
	[SerializeField] ButtonUI loadoutButton;
	[SerializeField] RectTransform mapNodeParent;
	[SerializeField] GameObject mapNodePrefab;
	[SerializeField] UIPanel objectivesPanel;

	/// <summary>
	/// Found among loadoutButton's children in Awake; it stays null when there is no button.
	/// </summary>
	TextMeshProUGUI loadoutDescDisplay;

	IScreenNode selectedNode;

	List<Objective> objectives;

	Zone zone;
	Objective selectedObjective;

	bool isModalOpen;

	void Awake()
	{
		if (objectiveDetails) objectiveDetails.SetActive(false);
		if (loadoutButton) {
			loadoutButton.OnClick = onClickLoadout;
			loadoutDescDisplay = loadoutButton.GetComponentInChildren<TextMeshProUGUI>();
		}
		if (mapNodeParent) mapNodeParent.ClearChildren();
	}

	void OnEnable()
	{
		Events.instance.AddListener<ShowObjectiveEvent>(onShowObjective);
		Events.instance.AddListener<PreviewObjectiveEvent>(onPreviewObjective);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<ShowObjectiveEvent>(onShowObjective);
		Events.instance.RemoveListener<PreviewObjectiveEvent>(onPreviewObjective);
		InputConsolidated.RemovePanels(transform);
	}

	void Update()
	{
		// Debug shortcut: launches and then completes the selected objective in the save data,
		// then rebuilds from GameState.Objectives so the list shows the new status.
		if (GameManager.DebugMode && InputConsolidated.IsButtonDown("Debug End Objective", InputConsolidated.InputLayer.Game, false) && selectedObjective != null) {
			GameState.instance.SaveData.LaunchObjective(selectedObjective);
			GameState.instance.SaveData.ProcessObjective(selectedObjective, Objective.Status.Completed);
			SetObjectives(GameState.Objectives);
		}
	}

	void onClickLoadout() {
		if (isModalOpen) return;
		Events.instance.Raise(new HideAllTutorialBoxesEvent {

		});
		if (selectedObjective != null) {
			// Objectives that start at Enemy skip the loadout and launch after confirmation; all
			// others open the Loadout screen.
			if (selectedObjective.Asset.StartPoint == Objective.Start.Enemy) {
				Events.instance.Raise(new OpenConfirmEvent {
					Message = ScriptLocalization.code_ready_to_launch,
					OKButton = ScriptLocalization.code_launch,
					Action = execute => {
						if (execute) {
							Events.instance.Raise(new LaunchObjectiveEvent {
								Objective = selectedObjective
							});
						}
						isModalOpen = false;
					}
				});
			}
			else {
				Events.instance.Raise(new ShowScreenEvent<ObjectiveScreensManager.Screen> {
					Screen = ObjectiveScreensManager.Screen.Loadout,
					Objective = selectedObjective
				});
			}
		}
	}

	public void SetObjectives(List<Objective> objectives)
	{
		objectiveDetails.SetActive(false);
		this.objectives = objectives;

		if (objectivesGrid) objectivesGrid.SendMessage("SetObjectives", objectives);

		InputConsolidated.AddPanel(objectivesPanel);

		// An earlier selection survives repeated calls. Only when none exists does the first
		// objective become selected, and an empty list leaves it null, so no zone or preview
		// follows.
		if (selectedObjective == null) {
			selectedObjective = objectives.FirstOrDefault();
		}

		if (selectedObjective != null) showZone(selectedObjective.Zone);

		if (selectedObjective != null) {
			// The true argument makes the delayed call ignore Time.timeScale. The lambda reads
			// selectedObjective when it fires, so a selection made during the delay is the one
			// previewed.
			DOVirtual.DelayedCall(1, () => {
				Events.instance.Raise(new PreviewObjectiveEvent {
					Objective = selectedObjective
				});
			}, true);
		}
	}

	void onPreviewObjective(PreviewObjectiveEvent e) {
		showObjective(e.Objective);
	}

	void onShowObjective(ShowObjectiveEvent e) {
		// If in controller mode, clicking the node is the same as clicking loadout
		if (InputConsolidated.IsControllerInUse) {
			onClickLoadout();
		} else {
			showObjective(e.Objective);
		}
	}

	void showObjective(Objective objective) {
		selectedObjective = objective;
		showZone(objective.Zone);
		objectiveDetails.SetActive(false);
		if (objectiveDetails) {
			objectiveDetails.SetActive(true);
			objectiveDetails.SendMessage("SetObjective", objective);
		}

		// The button label is set to match what a click will do for this objective's start point.
		if (objective.Asset.StartPoint == Objective.Start.Enemy) {
			Events.instance.Raise(new ShowTutorialBoxEvent {
				Key = "ObjectiveChooserClassUnlock"
			});
			loadoutDescDisplay.text = ScriptLocalization.code_launch;
		} else {
			loadoutDescDisplay.text = ScriptLocalization.loadout;
		}
	}

	void showZone(Zone z) {
		// Redraws only when the zone changes, so picking another objective in the same zone keeps
		// the existing nodes.
		if (zone == null || zone != z) {
			zone = z;
			if (zoneDetails) zoneDetails.SendMessage("SetZone", zone);
			if (mapNodeParent) mapNodeParent.ClearChildren();
			// The first event carries no zone, so MapTransition zooms to the world view. Its
			// callback then asks for the zone, and nodes are built once that zoom ends. If a
			// transition is already running, MapTransition drops the event and neither callback
			// runs.
			Events.instance.Raise(new TransitionMapEvent {
				OnComplete = () => {
					Events.instance.Raise(new TransitionMapEvent {
						Zone = zone,
						OnComplete = () => {
							foreach (var o in objectives) {
								if (o.Zone == zone) {
									createObjectiveMapNode(o);
								}
							}
						}
					});
				}
			});
		}
	}

	void createObjectiveMapNode(Objective obj) {
		if (mapNodeParent && mapNodePrefab) {
			var node = UIUtils.InstantiatePrefab(mapNodePrefab, mapNodeParent, getMapNodeLocation(obj.GoalMapArea.Position));
			node.SendMessage("SetObjective", obj);
		}
	}

	Vector2 getMapNodeLocation(Vector2 position) {
		// Shifts the position back by 50 on each axis and clamps it to the parent's size. For
		// example, (30, 400) in a 300×500 parent becomes (0, 350).
		return new Vector2(
			Mathf.Clamp(position.x-50, 0, mapNodeParent.sizeDelta.x),
			Mathf.Clamp(position.y-50, 0, mapNodeParent.sizeDelta.y)
		);
	}

	IEnumerator showObjective() {
		objectiveDetails.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		if (objectiveDetails) {
			objectiveDetails.SetActive(true);
			objectiveDetails.SendMessage("SetObjective", selectedObjective);
		}
	}
}
