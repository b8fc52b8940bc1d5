/*
 * Button for one objective on the chooser map. It highlights and pulses while hovered or while its
 * objective is the one shown, and a click raises ShowObjectiveEvent for it. Every instance hears
 * ShowObjectiveEvent and compares the objective with its own, so only matching instances stay
 * selected. Pointer hover also raises HoverMapNodeEvent with the node given through SetNode or
 * SetZone.
 */
using DG.Tweening;
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectiveNodeDisplay : ButtonUI, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField] RectTransform pulseObj;

	IScreenNode node;
	Objective objective;
	/// <summary>
	/// The objective most recently shown by any node; pointer exit uses it to decide whether to
	/// stay highlighted.
	/// </summary>
	Objective selectedObjective;
	/// <summary>
	/// Set by LoadoutObjectiveEvent and cleared by the next ShowObjectiveEvent. While it is set,
	/// clicks raise nothing.
	/// </summary>
	Objective loadoutObjective;

	//---------------------------------------- MONOBEHAVIOR METHODS ---------------------------------------- 

	protected override void Awake()
	{
		base.Awake();
		if (pulseObj) pulseObj.gameObject.SetActive(false);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Events.instance.AddListener<ShowObjectiveEvent>(onShowObjective);
		Events.instance.AddListener<LoadoutObjectiveEvent>(onLoadoutObjective);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Events.instance.RemoveListener<ShowObjectiveEvent>(onShowObjective);
		Events.instance.RemoveListener<LoadoutObjectiveEvent>(onLoadoutObjective);

		if (pulseObj) {
			// The pulse tween is tagged with this component as its id, so Kill(this) stops only
			// this node's pulse.
			DOTween.Kill(this);
			pulseObj.localScale = new Vector3(1, 1, 1);
			pulseObj.gameObject.SetActive(false);
		}
	}

	//---------------------------------------- EVENT HANDLERS ---------------------------------------- 

	void onShowObjective(ShowObjectiveEvent e) {
		loadoutObjective = null;
		selectedObjective = e.Objective;
		Selected = e.Objective == objective;
		setPulse(e.Objective == objective);
	}

	void onLoadoutObjective(LoadoutObjectiveEvent e) {
		loadoutObjective = e.Objective;
	}

	//---------------------------------------- PUBLIC METHODS ---------------------------------------- 

	public void SetObjective(Objective objective) {
		this.objective = objective;
		setPulse(false);
	}

	public void SetZone(Zone zone) {
		if (zone != null) SetNode(zone);
	}

	public void SetNode(IScreenNode node) {
		this.node = node;
	}

	protected override void onClick() {
		if (loadoutObjective == null) {
			Events.instance.Raise(new ShowObjectiveEvent {
				Objective = objective
			});
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		Events.instance.Raise(new HoverMapNodeEvent {
			GO = gameObject,
			Objective = objective,
			Node = node
		});
		Selected = true;
		setPulse(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		Selected = selectedObjective == objective;
		setPulse(selectedObjective == objective);
	}

	void setPulse(bool isSelected) {
		if (!pulseObj) return;
		// The isPulsing check stops repeated calls from stacking a second tween or resetting one
		// that is running.
		if (!isPulsing & isSelected) {
			pulseObj.gameObject.SetActive(true);
			pulseObj.localScale = new Vector3(1, 1, 1);
			// Loops forever between scale 1 and 1.25, half a second each way, until it is killed.
			pulseObj.DOScale(1.25f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetId(this);
			isPulsing = true;
		} else if (isPulsing && !isSelected) {
			DOTween.Kill(this);
			pulseObj.localScale = new Vector3(1, 1, 1);
			pulseObj.gameObject.SetActive(false);
			isPulsing = false;
		}
	}
}
