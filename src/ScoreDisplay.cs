/*
 * Shows total experience and refreshes it on each scene-start event while enabled. Awake resets
 * the text to 0 and hides the object, so something else must enable it before it listens.
 */
using UnityEngine;
using TMPro;

public class ScoreDisplay : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI scoreValue = null;

    private void Awake(){
        scoreValue.text = "0";
		gameObject.SetActive(false);
    }

	private void OnEnable()
	{
        GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
	}
	private void OnDisable()
	{
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
	}

	void Start()
	{
	}

    private void onSceneStart(GameEvents.SceneStartEvent e){
        // "n0" adds group separators and no decimals, e.g. 12345 becomes 12,345 under an English
        // culture.
        scoreValue.text = GameState.instance.Stats.TotalExperience.ToString("n0");
    }
}
