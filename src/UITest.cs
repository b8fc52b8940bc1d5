/*
 * Exercises stacked panel input with three panels and a modal. Start wires every button under each
 * panel to that panel's click handler, pushes panelA onto InputConsolidated, subscribes to the
 * modal's cancel event and hides the modal. A click on panelA or panelC shows and pushes the
 * modal, a click on panelB pushes panelC, and a click on the modal hides it and removes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITest : MonoBehaviour {

    public UIPanel panelA;

    public UIPanel panelB;

    public UIPanel panelC;

    public UIPanel modal;

    void Start() {

        foreach (Button b in panelA.GetComponentsInChildren<Button>()) {
            b.onClick.AddListener(clickPanelA);
        }

        foreach (Button b in panelB.GetComponentsInChildren<Button>()) {
            b.onClick.AddListener(clickPanelB);
        }

        foreach (Button b in panelC.GetComponentsInChildren<Button>()) {
            b.onClick.AddListener(clickPanelC);
        }

        foreach (Button b in modal.GetComponentsInChildren<Button>()) {
            b.onClick.AddListener(clickModal);
        }

        InputConsolidated.AddPanel(panelA);

        modal.OnCancelEvent += OnCancelModal;
        modal.gameObject.SetActive(false);
    }

    void clickPanelA() {

        modal.gameObject.SetActive(true);
        InputConsolidated.AddPanel(modal);
    }

    void clickPanelB() {

        InputConsolidated.AddPanel(panelC);
    }

    void clickPanelC() {

        modal.gameObject.SetActive(true);
        InputConsolidated.AddPanel(modal);
    }

    void clickModal() {
        modal.gameObject.SetActive(false);
        InputConsolidated.RemovePanel(modal);
    }

    /// <summary>
    /// Hides the modal when it is shown; a modal that is already hidden is left alone.
    /// </summary>
    public void OnCancelModal(UIPanel panel) {
        Debug.Log("cancel on parent");
        if (modal.gameObject.activeSelf) {
            modal.gameObject.SetActive(false);
        }
    }
}
