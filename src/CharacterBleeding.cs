/*
 * Scatters blood drops for a bleeding character: one random prefab is spawned at Start and another
 * on each MoveToEvent whose character object is this transform's root, with the bound Character
 * passed to each drop via SendMessage.
 */
using UnityEngine;
using System.Timers;

public class CharacterBleeding : MonoBehaviour, ICharacter {
	[SerializeField] private GameObject[] bloodDropsPrefabs;
	private float minDistance = 2.5f; 
	
	private Vector3 lastPosition;
	private Character character;
	
	void Awake(){}
	
	private void OnEnable(){
		GameEvents.Events.instance.AddListener<GameEvents.MoveToEvent>(onMoveTo);	
	}
	
	void OnDisable(){
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveToEvent>(onMoveTo);	
	}

	// Use this for initialization
	void Start () {
		lastPosition = transform.position;
		dropBlood();
	}

	public void SetCharacter(Character details){
		character = details;
	}

	private void onMoveTo(GameEvents.MoveToEvent e){
		if(e.Character.Object == transform.root.gameObject){
			this.dropBlood ();
		}
	}

	private void dropBlood(){
		GameObject blood = Instantiate (bloodDropsPrefabs [Random.Range (0, bloodDropsPrefabs.Length)]) as GameObject;
		// Drops created while no character is bound receive no SetCharacter message.
		if(character != null)
			blood.SendMessage("SetCharacter", character);
		lastPosition = transform.position;
	}
	
}
