/*
 * Runs one character's side of turn-based combat by turning game events into parameters on the
 * Animator state machine and reacting when that machine enters a new BattlePhase. Event handlers
 * ignore events for other characters and write bool and int parameters through helpers that
 * register the write with GameManager.RegisterUnPauseEvent. EnterStateCallback records each
 * entered phase in currentState, and the property getters read that phase, so a setter's effect
 * shows up only after a transition. A move flows from onMoveReady to executeMove, which raises a
 * type-specific event, spends the cost and starts WaitForMoveEnd. WaitForMoveEnd polls
 * move.Completed, applies interrupt refunds or skill-granted extra moves, and raises EndMoveEvent.
 * SetCharacter must bind a Character before handlers that read it run.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;


/// <summary>
/// The Animator is the battle state machine whose parameters every state setter writes.
/// </summary>
[RequireComponent(typeof(Animator))]
public class CharacterBattle : StateController<CharacterBattle.BattlePhase>, ICharacter {
	
	private Character character;
	private ICharacterAnimation anim;
	private Animator stateMachine;
	private Collider2D col;
	private IUserInput inputModule;
	private CameraFollow cam;
	/// <summary>
	/// The camera position with z forced to 0, so the focus test compares only the x and y of the
	/// camera against this transform.
	/// </summary>
	private Vector3 cameraPosition {
		get {
			return new Vector3 (cam.transform.position.x, cam.transform.position.y, 0);
		}
	}
	/// <summary>
	/// Used by enterOverwatch to wait until the camera has settled within 0.5 units of the
	/// character.
	/// </summary>
	private bool isCameraFocused {
		get {
			return cam.Approximately (cameraPosition, transform.position, 0.5f);
		}
	}

	/// <summary>
	/// Only the GetInput phase counts, and onChooseEndTurn uses this as its guard.
	/// </summary>
	public bool CanAcceptInput{
		get{
			return currentState == BattlePhase.GetInput;
		}
	}
	
	private BattlePhase currentState;
	/// <summary>
	/// Reads the live MovesLeft stat but writes both that stat and the deferred Animator "Moves"
	/// parameter, so "Moves -= 2" starts from the character's current value.
	/// </summary>
	public int Moves {
		get {
			return character.MovesLeft;
		}
		set {
			character.SetStatValue (PlayerStat.Type.MovesLeft, value);
			setIntegerStateProperty ("Moves", value);
		}
	}
	/// <summary>
	/// The getter is derived from currentState, not from the value last set, because the setter
	/// only queues the Animator parameter; reading it right after a set can still return the old
	/// answer until the machine transitions.
	/// </summary>
	public bool IsInBattle {
		get {
			return currentState != BattlePhase.None && currentState != BattlePhase.Dead;
		}
		set {
			setBoolStateProperty ("IsInBattle", value);
		}
	}
	
	public Character Character {
		get {
			return character;
		}
	}
	/// <summary>
	/// Like IsInBattle, this reads the phase; the setter queues the Animator flag but sets the
	/// animation's "Dead" flag immediately.
	/// </summary>
	public bool Dead {
		get {
			return currentState == BattlePhase.Dead;
		}
		private set {
			setBoolStateProperty ("Dead", value);
			anim.SetBool ("Dead", value);
		}
	}
	/// <summary>
	/// Unlike the other flags, this reads the Animator parameter directly, while writes go through
	/// setBoolStateProperty's registered callback.
	/// </summary>
	private bool isTurn {
		get {
			return stateMachine.GetBool ("IsTurn");
		}
		set {
			setBoolStateProperty ("IsTurn", value);
		}
	}
	private bool moveCompleted {
		set {
			setBoolStateProperty ("MoveCompleted", value);
		}
	}
	private bool turnCompleted {
		set {
			setBoolStateProperty ("TurnCompleted", value);
		}
	}
	private bool hasMove {
		set {
			setBoolStateProperty ("HasMove", value);
		}
	}
	private bool stunned {
		set {
			setBoolStateProperty ("Stunned", value);
		}
	}

	/// <summary>
	/// Setting this does not change character.Health; it pushes the value to animation and Animator
	/// and derives Dead, so 0 or -5 sets Dead true and 1 sets it false.
	/// </summary>
	private int health {
		get {
			return character.Health;
		}
		set {
			anim.SetInteger ("Health", value);
			setIntegerStateProperty ("Health", value);
			Dead = value <= 0;
		}
	}
	/// <summary>
	/// Writes the damage into the character first, then re-reads Health so the health setter sees
	/// the post-damage value.
	/// </summary>
	private int damage {
		set {
			character.Damage = value;
			health = character.Health;
		}
	}
	public CharacterBattle.BattlePhase CurrentState {
		get {
			return currentState;
		}
	}
	
	/// <summary>
	/// Components are cached before base.Awake runs, and Camera.main must carry a CameraFollow for
	/// the focus checks to work.
	/// </summary>
	protected override void Awake() {	
		col = GetComponent<Collider2D> ();
		anim = GetComponent<ICharacterAnimation> ();
		inputModule = GetComponent<IUserInput> ();
		stateMachine = GetComponent<Animator> ();
		cam = Camera.main.GetComponent<CameraFollow> ();
		base.Awake ();
	}
	
	/// <summary>
	/// Each listener added here is removed again in OnDisable, so a disabled character reacts to no
	/// battle events.
	/// </summary>
	private void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.JoinBattleEvent>(onJoinBattle);
		GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent>(onStartTurn);
		GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
		GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
		GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
		GameEvents.Events.instance.AddListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.AddListener<GameEvents.DamageEvent>(onDamage);
		GameEvents.Events.instance.AddListener<GameEvents.DeathEvent> (onDeath);
		GameEvents.Events.instance.AddListener<GameEvents.ReviveEvent> (onRevive);
		GameEvents.Events.instance.AddListener<GameEvents.AddStatusEffectEvent> (onAddStatusEffect);
		GameEvents.Events.instance.AddListener<GameEvents.StatusDamageEvent> (onStatusDamage);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseEndTurnEvent> (onChooseEndTurn);
		GameEvents.Events.instance.AddListener<GameEvents.CollectLootEvent> (onCollectLoot);
		GameEvents.Events.instance.AddListener<GameEvents.CoverDestroyedEvent> (onCoverDestroyed);
		GameEvents.Events.instance.AddListener<GameEvents.MoveCompletedEvent> (onMoveCompleted);
		GameEvents.Events.instance.AddListener<GameEvents.InputSwitchedEvent> (onInputSwitched);
	}
	
	private void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(onJoinBattle);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent>(onStartTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
		GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.RemoveListener<GameEvents.DamageEvent>(onDamage);
		GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent> (onDeath);
		GameEvents.Events.instance.RemoveListener<GameEvents.ReviveEvent> (onRevive);
		GameEvents.Events.instance.RemoveListener<GameEvents.AddStatusEffectEvent> (onAddStatusEffect);
		GameEvents.Events.instance.RemoveListener<GameEvents.StatusDamageEvent> (onStatusDamage);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseEndTurnEvent> (onChooseEndTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.CollectLootEvent> (onCollectLoot);
		GameEvents.Events.instance.RemoveListener<GameEvents.CoverDestroyedEvent> (onCoverDestroyed);
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveCompletedEvent> (onMoveCompleted);
		GameEvents.Events.instance.RemoveListener<GameEvents.InputSwitchedEvent> (onInputSwitched);
	}
	
	void Start () {}

	/// <summary>
	/// Swaps the input source for this character, for example between player and AI, and
	/// immediately asks the new module for input if the character is already waiting for one; the
	/// HUD is shown only for non-AI characters.
	/// </summary>
	private void onInputSwitched(GameEvents.InputSwitchedEvent e){
		if (e.Character == character) {
			this.inputModule = e.Input;
			if (currentState == BattlePhase.GetInput) {
				inputModule.GetBattleInput ();
				GameEvents.Events.instance.Raise (new GameEvents.HideHUDEvent () {Visible = !e.Character.IsAI});
			}
		}
	}

	private void resurrect(){
		
	}
	/// <summary>
	/// Pushes the initial health and Moves into the state machine; writing Moves also resets
	/// MovesLeft to the full per-turn allowance.
	/// </summary>
	public void SetCharacter(Character details) {
		character = details;
		health = character.Health;
		Moves = character.Moves;
	}

	/// <summary>
	/// The null and active checks are repeated inside the callback because it may run later, after
	/// the object has been destroyed or deactivated.
	/// </summary>
	private void setBoolStateProperty(string prop, bool value){
		if (stateMachine != null) {
			GameManager.RegisterUnPauseEvent (() => {
				if(stateMachine != null && stateMachine.gameObject.activeInHierarchy)
					stateMachine.SetBool (prop, value);
			});
		}
	}
	private void setIntegerStateProperty(string prop, int value){
		if (stateMachine != null) {
			GameManager.RegisterUnPauseEvent (() => {
				if(stateMachine != null && stateMachine.gameObject.activeInHierarchy)
					stateMachine.SetInteger (prop, value);
			});
		}
	}
	/// <summary>
	/// When this character is the collector, a RemoveEquipmentEvent is raised for each equipment
	/// reward in the container, and rewards without equipment are skipped.
	/// </summary>
	private void onCollectLoot(GameEvents.CollectLootEvent e){
		if (e.Loot.CollectFrom == character) {
			foreach (var equipment in e.Container.Loot.Rewards.Select(r => r.Equipment)) {
				if (equipment != null) {
					GameEvents.Events.instance.Raise (new GameEvents.RemoveEquipmentEvent () {
						Character = character,
						ToRemove = equipment
					});
				}
			}
		}
	}

	/// <summary>
	/// Counts cover destroyed while this character is the current player; every StartMoveEvent
	/// resets the count, and ExtraActionDestruction consumes it at 3 or more.
	/// </summary>
	private void onCoverDestroyed(GameEvents.CoverDestroyedEvent e){
		if (character == ArenaManager.CurrentPlayer) {
			coverDestroyedCount++;
		}
	}

	/// <summary>
	/// The turn is ended only when it is this character's turn and it is waiting for input; at any
	/// other time the request is ignored.
	/// </summary>
	private void onChooseEndTurn(GameEvents.ChooseEndTurnEvent e){
		if(e.Character == character && BattleManager.IsTurn(character) && CanAcceptInput){
			isTurn = false;
			turnCompleted = true;		
		}
	}
	
	/// <summary>
	/// Re-enables the collider turned off in onDeath; writing health also clears Dead when Health
	/// is above 0.
	/// </summary>
	private void onRevive(GameEvents.ReviveEvent e){
		if (e.Character == character) {
			this.Dead = false;
			this.health = character.Health;
			this.col.enabled = true;
			Debug.Log ("onRevive completed");
		}
	}

	/// <summary>
	/// The collider is disabled only if the character is really dead, and the Dead phase is forced
	/// only during its own turn; otherwise the health setter's derived Dead flag drives the
	/// machine.
	/// </summary>
	private void onDeath(GameEvents.DeathEvent e){
		if (e.Character == character) {
			this.health = character.Health;
			if (character.Dead) {
				this.col.enabled = false;
			}
			if (BattleManager.IsTurn (character)) {
				GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
				this.Dead = true;
			}

			// A revivable character queues a post-turn revive cinematic instead of dropping loot;
			// only characters tagged Enemy drop loot.
			if (character.CanRevive()) {
				GameEvents.Events.instance.Raise (new GameEvents.RegisterPostTurnEvent () {
					Type = GameEvents.Cinematic.Type.Revive,
					Character = this.character
				});
			} 
			else if(e.Character.CompareTag("Enemy")) {

				SpawnManager spawn = GameObject.FindObjectOfType<SpawnManager> ();
				var loot = MissionRewardUtils.GetCharacterDrops (e.Character);
				// The loot event is still raised when no SpawnManager exists; only the world spawn
				// is skipped.
				if(spawn != null) {
					spawn.SpawnLoot (loot, e.Character.Position, false);
				}
				GameEvents.Events.instance.Raise (new GameEvents.EnemyDropLootEvent () {
					Character = e.Character,
					Loot = loot
				});
			}
		}
	}
	
	/// <summary>
	/// IsDamaged decides whether this character is among the damaged, and the per-character summary
	/// supplies the amount.
	/// </summary>
	private void onDamage(GameEvents.DamageEvent e){
		if(e.IsDamaged(character) && character.CanReceiveDamage){
			Debug.LogFormat("onDamage {0}: {1}", character.Name, e.GetDamageSummary(character).Damage);
			handleDamage(e.GetDamageSummary(character));
		}
	}
	
	/// <summary>
	/// Status damage, such as burning, goes straight to the damage setter without a summary.
	/// </summary>
	private void onStatusDamage(GameEvents.StatusDamageEvent e){
		if (e.Character == character && character.CanReceiveDamage){
			damage = e.Damage;
		}
	}
	
	private void handleDamage(GameEvents.DamageEvent.DamageSummary damageSummary){
		damage = damageSummary.Damage;
	}
	
	private void onAddStatusEffect(GameEvents.AddStatusEffectEvent e){
		if (e.StatusEffect.StatusEffect == CharacterStatus.Effect.Stunned) {
			StartCoroutine (watchStunned());
		}
	}

	/// <summary>
	/// Holds the Animator's Stunned flag on while the status lasts, checking every 0.1 s, then
	/// clears it.
	/// </summary>
	private IEnumerator watchStunned(){
		stunned = true;
		while (character.HasStatusEffect (CharacterStatus.Effect.Stunned)) {
			yield return new WaitForSeconds (.1f);
		}
		stunned = false;
	}
	
	private void onJoinBattle(GameEvents.JoinBattleEvent e){
		if (e.IsCharacter (character)) {
			this.IsInBattle = true;
			GameEvents.Events.instance.Raise (new GameEvents.FaceDirectionEvent () {
				Character = character,
				Target = ArenaManager.CurrentPlayer
			});
		}
	}
	
	/// <summary>
	/// The turn counter is advanced and stun is re-read from the status effects at each turn start,
	/// before the turn flag is raised.
	/// </summary>
	private void onStartTurn(GameEvents.StartTurnEvent e){
		if (e.Character == character) {
			character.IncrementTurn ();
			stunned = character.HasStatusEffect (CharacterStatus.Effect.Stunned);
			isTurn = true;
		}
	}

	private int coverDestroyedCount;
	
	private void onStartMove(GameEvents.StartMoveEvent e){
		if (e.Character == character) {
			StopCoroutine("watchEnemyAi");
		}
		// This reset runs on every StartMoveEvent, whichever character raised it.
		coverDestroyedCount = 0;
	}
	
	/// <summary>
	/// This handler has no character filter, so every listening character leaves battle.
	/// </summary>
	private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e){
		this.IsInBattle = false;
	}
	
	/// <summary>
	/// Null moves are ignored; HasMove is flagged before execution so the machine can leave
	/// GetInput.
	/// </summary>
	private void onMoveReady(GameEvents.MoveReadyEvent e){
		if (e.Character == character && e.Move != null) {
			this.hasMove = true;
			this.executeMove (e.Move);
		}
	}
	
	private void onEndTurn(GameEvents.EndTurnEvent e){
		if(e.Character == character){
			this.turnCompleted = true;
			this.isTurn = false;
		}
	}
	
	private void onEndMove(GameEvents.EndMoveEvent e){
		if(e.Character == character){
			//start waiting for next move
			if (character.MovesLeft > 0) {
				// Started by name, so the string form of StopCoroutine can stop it.
				StartCoroutine ("watchBetweenTurns");
			}
			this.moveCompleted = true;
		}
	}

	/// <summary>
	/// A watchdog for enemies only: if the enemy is still in MoveEnded on its own turn with moves
	/// left 5 s later, a confirm dialog lets the player force the turn to end. Example: a move ends
	/// at t=10 and the enemy is still stuck at t=15, so the dialog opens once and the coroutine
	/// stops.
	/// </summary>
	private IEnumerator watchBetweenTurns(){
		if (character.CompareTag ("Enemy")) {
			var timeOut = Time.time + 5;
			while (BattleManager.IsTurn (character) && currentState == BattlePhase.MoveEnded) {
				if (BattleManager.IsTurn (character) && character.MovesLeft > 0 && Time.time >= timeOut) {
					string message = string.Format ("{0} has locked up with {1} moves left in state {2}", character.Name, Moves.ToString (), CurrentState.ToString ());
					GameEvents.Events.instance.Raise (new GameEvents.OpenConfirmEvent () {
						Message = message,
						OKButton = I2.Loc.ScriptLocalization.code_advance,
						Action = (bool advance) => {
							// The turn is checked again because the answer can arrive long after
							// the dialog opened.
							if(advance && BattleManager.IsTurn(character)){
								GameEvents.Events.instance.Raise(new GameEvents.ChooseEndTurnEvent(){Character = character});
							}
						}
					});
					Debug.LogError (message);
					yield break;
				}
				yield return null;
			}
		}
	}

	protected override bool ensureSingleStateCall {
		get {return false;}
	}
	
	/// <summary>
	/// currentState is stored first so every getter called from the branches below already reflects
	/// the new phase.
	/// </summary>
	public override void EnterStateCallback(BattlePhase state, float length) {	
		this.currentState = state;
		switch (state) {		
		case BattlePhase.None:
			this.resetMove ();
			this.isTurn = false;
			break;
		case BattlePhase.Waiting:
			
			break;
		case BattlePhase.StartTurn: 
			// After a revive, a WasDead character gets only 1 move for its first turn back and the
			// fog is cleared; otherwise the full per-turn Moves are restored.
			GameManager.RegisterUnPauseEvent(() => {
				this.resetMove ();
				character.IsDefending = false;
				if (character.WasDead) {
					Debug.LogFormat ("revive refund action {0}", character.Name);
					Moves = 1;
					character.WasDead = false;
					GameEvents.Events.instance.Raise(new GameEvents.ClearFogEvent());
				} else {
					this.Moves = character.Moves;
				}
				this.turnCompleted = false;		
				GameEvents.Events.instance.Raise(new GameEvents.RefreshStatsEvent(){Entity = character});
			});
			
			break;
		case BattlePhase.GetInput: 
			// StartMoveEvent is raised before asking for input, which also resets
			// coverDestroyedCount. If input fails, participants are refreshed and input is tried
			// once more, and a second failure ends the turn so the battle cannot stall.
			if (BattleManager.IsInBattle (character)) {
				GameEvents.Events.instance.Raise (new GameEvents.StartMoveEvent () {
					Character = character
				});
				try {
					inputModule.GetBattleInput ();
				} catch(System.Exception e) {
					Debug.LogErrorFormat("ERROR: Unable to get input so trying again: {0}:: {1}", e.GetType(), e.Message);
					GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
					try{
						inputModule.GetBattleInput();
					} catch(System.Exception ee){
						Debug.LogErrorFormat("ERROR: still can't get input so ending turn: {0}:: {1}", ee.GetType(), ee.Message);
						GameEvents.Events.instance.Raise(new GameEvents.EndTurnEvent(){Character = character});
					}
				}
			} else {
				GameEvents.Events.instance.Raise(new GameEvents.EndTurnEvent(){Character = character});
			}
			break;	
		case BattlePhase.MakeMove:
			//nothing else to do because we are waiting until the move has ended, after run and gun
			break;	
		case BattlePhase.MoveEnded: 		
			// Clears HasMove and MoveCompleted so the machine can go back to GetInput for the next
			// move.
			GameManager.RegisterUnPauseEvent(() => {
				this.resetMove ();	
				GameEvents.Events.instance.Raise(new GameEvents.RefreshStatsEvent(){Entity = character});
			});
			break;
		case BattlePhase.TurnEnded:
			// Moves are zeroed before EndTurnEvent, and onEndTurn then clears IsTurn and sets
			// TurnCompleted.
			this.Moves = 0;
			GameEvents.Events.instance.Raise (new GameEvents.EndTurnEvent () {
				Character = character
			});
			break;
		case BattlePhase.Dead:
			// EndTurnEvent is raised only if it is this character's turn, so a death during
			// another character's turn does not end it.
			moveCompleted = true;
			this.Moves = 0;
			if (BattleManager.IsTurn (character)) {
				GameEvents.Events.instance.Raise (new GameEvents.EndTurnEvent () {
					Character = character
				});
			}
			break;	
		}
	}
	
	/// <summary>
	/// Set by executeMove and cleared at the end of WaitForMoveEnd, so only one move runs at a
	/// time.
	/// </summary>
	private bool isMoveExecuting = false;
	private void executeMove(Move move){ 
		// A move runs only if none is in flight, it is valid and it is affordable; for example,
		// with 1 move left a move costing 2 is rejected, logged, and ends the move through
		// EndMoveEvent.
		if (!isMoveExecuting && move.IsValid && move.RequiredMoves <= this.Moves) {
			isMoveExecuting = true; //prevents accidentally trying to do multiple moves at once
			switch(move.Type){
			case MoveType.Walk:
				GameEvents.Events.instance.Raise (new GameEvents.MoveToEvent () {
					Character = character,
					Move = move
				});					
				break;
			case MoveType.Attack:
				GameEvents.Events.instance.Raise (new GameEvents.ReadyAttackEvent () {
					Attacker = character,
					Target = move.TargetCharacter,
					TargetLocation = move.Target,
					Move = move
				});
				break;
			// Defend, Reload and PutOutFire complete at once; Overwatch completes in its
			// coroutine; Walk, Attack and Item wait for completion from elsewhere, such as
			// onMoveCompleted.
			case MoveType.Defend:	
				GameEvents.Events.instance.Raise (new GameEvents.EnterDefendEvent () {
					Character = move.Mover
				});
				move.Completed = true;
				break;
			case MoveType.Item:
				GameEvents.Events.instance.Raise(new GameEvents.UseItemEvent(){Item = move.Item, Character = move.Mover, Target = move.TargetCharacter, Move = move});
				break;
            case MoveType.Reload:
                GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent() { Character = move.Mover });
                GameEvents.Events.instance.Raise(new GameEvents.ReloadEvent(){Character = move.Mover});
				move.Completed = true;
				break;
			case MoveType.Overwatch:
				StartCoroutine(enterOverwatch(move));
				break;
			case MoveType.PutOutFire:
				character.ClearStatusEffect(CharacterStatus.Effect.Burning);
				move.Completed = true;
				break;
			}
			// The cost is taken from every accepted move, whatever its type and whatever happens
			// next; interrupt refunds in WaitForMoveEnd give some back.
			Moves -= move.RequiredMoves;
			if (move.IsCloseCombat) {
				character.CloseCombatAttacks++;
			}
			StartCoroutine (WaitForMoveEnd (move));
		} else {
			// A move arriving while another executes is dropped without ending the current move.
			if(!isMoveExecuting){
				Debug.LogErrorFormat("Issue with {0}: valid {1}, moves {2}, NoChanceToHit {3}, attack only {4}, move only {5}", move.Type.ToString(), move.IsValid, move.RequiredMoves <= this.Moves, move.NoChanceToHit, character.CanAttackOnly, character.CanMoveOnly);
				GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
				GameEvents.Events.instance.Raise (new GameEvents.EndMoveEvent () {
					Character = character
				});	
			}
		}
	}

	private void resetMove(){
		hasMove = false;
		moveCompleted = false;
	}

	private IEnumerator enterOverwatch(Move move){
		// Camera focus and sound happen only for a visible character whose camera is not already
		// following; the wait for focus is capped at about 0.25 s of frame time.
		if (!character.IsFollowing && character.IsVisible) {

			GameEvents.Events.instance.Raise (new GameEvents.FocusOnEvent () {
				Character = move.Mover
			});
			float timer = 0;
			while (!isCameraFocused) {
				yield return null;
				if (timer >= .25f)
					break;
				timer += Time.deltaTime;
			}
			SoundManager.PlayClip (SoundGameEffects.Type.Overwatch);
			yield return new WaitForSeconds (.25f);
		}
		GameEvents.Events.instance.Raise(new GameEvents.EnterOverwatchEvent(){Character = move.Mover});
		move.Completed = true;
	}
	
	/// <summary>
	/// Waits for completion or death, with a 12 s cap counted only while the game is unpaused;
	/// while paused, the move is marked WasPaused and no time accrues.
	/// </summary>
	private IEnumerator WaitForMoveEnd(Move move){
		float endTime = 12;
		float timePassed = 0;

		while (!move.Completed && !character.Dead ) {
			if(GameManager.IsPaused){
				move.WasPaused = true;
				yield return null;
			}else
				timePassed += Time.deltaTime;
			
			if (timePassed >= endTime) {
				Debug.LogError (string.Format("{0} breaking out of move: {1}", character.Name, move));
				break;
			}
			yield return null;
		}
		//since the MoveToEvent path is actually lagging behind the time in CharacterMove, the flow gets complicated here...
		GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());

		// An interrupted walk returns the unused cost, for example a refund of 1 with 0 moves left
		// gives 1 move, takes it off MovementsOnTurn and clears the refund and interrupt flags.
		if (!character.Dead && character.IsMovementInterrupted) {
			yield return new WaitForSeconds(.25f);
			character.HasMoved = move.RequiredMoves > 0;
			Moves += character.InterruptRefund;
			character.MovementsOnTurn -= character.InterruptRefund;
			character.InterruptRefund = 0;
			character.IsMovementInterrupted = false;
			if(!GameManager.IsTutorial){
				if(character.CanMoveOnly){
					GameEvents.Events.instance.Raise (new GameEvents.ShowTutorialBoxEvent () {
						Key = "MovementRefundMoveOnly"});
				}else{
					GameEvents.Events.instance.Raise (new GameEvents.ShowTutorialBoxEvent () {
						Key = "MovementRefund"
					});
				}
			}
		} else if (!character.Dead) {
			// Skill bonuses apply only when no moves are left after a 0.25 s pause, and the
			// branches are checked in order so at most one extra move is granted.
			if(character.HasSpecial(UsableSpecial.RunAndGun) 
				||character.HasSpecial(UsableSpecial.HitAndRun)
				||character.HasSpecial(UsableSpecial.KillShot)
				|| character.HasSpecial(UsableSpecial.ExtraActionDestruction)
				) {
				yield return new WaitForSeconds(.25f);
				if (character.MovesLeft == 0) {
					// RunAndGun grants one extra move restricted to attacking; the CanAttackOnly
					// check stops it from repeating on that bonus attack.
					if (character.HasSpecial(UsableSpecial.RunAndGun) && !character.CanAttackOnly) {
						character.CanAttackOnly = true;
						character.CanMoveOnly = false;
						this.Moves++;
						character.ShowSkillMessage(UsableSpecial.RunAndGun);
					} else if (character.DidGetKill && character.HasSpecial(UsableSpecial.HitAndRun) && !character.HasSpecial(UsableSpecial.RunAndGun) && character.MovesLeft == 0 && !character.CanMoveOnly) {
						character.CanMoveOnly = true;
						character.DidGetKill = false;
						this.Moves++;
						character.ShowSkillMessage(UsableSpecial.HitAndRun);
					} else if (character.DidGetKill && !character.CanMoveOnly && character.HasSpecial(UsableSpecial.KillShot) &&
					          !character.DidGetKillShot && character.Weapon.AmmoLeft > 0 && TargetManager.Targets.Count > 0) {
						this.Moves++;
						character.CanAttackOnly = true;
						character.DidGetKillShot = true;
						character.DidGetKill = false; //reset don't allow killshot combos
						character.ShowSkillMessage(UsableSpecial.KillShot);
					} else if (character.HasSpecial(UsableSpecial.ExtraActionDestruction) && coverDestroyedCount >= 3){
						coverDestroyedCount = 0;
						this.Moves++;
						character.ShowSkillMessage(UsableSpecial.ExtraActionDestruction);
					}
				}
				
			}
		}

		// Any move costing more than 0 marks the character as having moved, and EndMoveEvent
		// reaches onEndMove, which may start the enemy watchdog; when no moves remain the turn is
		// flagged complete.
		character.HasMoved = move.RequiredMoves > 0;
		GameEvents.Events.instance.Raise(new GameEvents.EndMoveEvent(){Character = character});
		isMoveExecuting = false;
		if (character.MovesLeft == 0) {
			this.turnCompleted = true;
		}
	}



	/// <summary>
	/// Completion is deferred until unpause, which keeps WaitForMoveEnd waiting during a pause.
	/// </summary>
	private void onMoveCompleted(GameEvents.MoveCompletedEvent e){
		if (e.Character == character) {
			GameManager.RegisterUnPauseEvent (() => {
				e.Move.Completed = true;
			});
		}
	}
	
	private IEnumerator delayRaiseEvent(GameEvents.GameEvent e, float duration = 1.0f){
		yield return new WaitForSeconds(duration);
		GameEvents.Events.instance.Raise(e);
	}	

	/// <summary>
	/// Horizontal-dominant facing gives one unit to that side at height 0.7, so (-3, 1) yields (-1,
	/// 0.7); upward facing gives (0, 2); downward or zero facing gives the origin.
	/// </summary>
	private Vector3 getBulletSpawnPosition(Vector3 facing){
		if(Mathf.Abs(facing.x) > Mathf.Abs(facing.y)){
			return new Vector3(Mathf.Sign(facing.x) * 1, .7f);
		}
		if(facing.y > 0){
			return new Vector3(0, 2);
		}
		return Vector3.zero;
	}
	/// <summary>
	/// None and Dead are the phases IsInBattle treats as out of battle.
	/// </summary>
	public enum BattlePhase {
		None, Waiting, StartTurn, GetInput, MakeMove, MoveEnded, TurnEnded, Dead
	}
}
