/*
 * Runs the player mech for one level. Each frame it merges keyboard and controller input into
 * hAxis and vAxis and toggles pause, and FixedUpdate passes those axes to the move and jump
 * controllers while the foot, left and right body colliders decide the mech's state. Touching a
 * deathly-layer trigger calls Death. Respawn runs a fade-in coroutine that ends in
 * _DeathResetValues, which restores the start position, counters, timer and save data, then fades
 * back out. Entering a circuit hands movement to a nested waypoint handler, driven through
 * alternativeUpdateEvent until its end callback restores colliders, camera speeds and controls,
 * while TriggerWin and EndLevel close the level and store a better time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using LevelSave = zenmevik.p.k;

public class MechController : MonoBehaviour
{
	#region Statics
	
	/// <summary>
	/// Copied into Physics.gravity in Start and again after every respawn, so changing this static
	/// only takes effect at those points; it is stronger than Unity's default of -9.81.
	/// </summary>
	public static Vector3 gravity = new Vector3 ( 0, -15, 0 );

	#endregion
	#region Class var

	///<summary>
	/// The layers that would kill the mech
	///</summary>
	public int[] deathlyLayers;
	#endregion
	#region Event

	public delegate void magnetsUpdate ();
	/// <summary>
	/// Raised once per unpaused FixedUpdate, after input has been applied; OnCircuitEnter sets it
	/// to null, dropping every subscriber, and nothing in this class adds them back when the
	/// circuit ends.
	/// </summary>
	public event magnetsUpdate magnetEvent;

	public delegate void onDeath ();
	///<summary>
	///An event fired when the player's character is killed
	///<summary>
	public event onDeath OnDeathEvent;
	/// <summary>
	/// OnPreDeathEvent fires inside Death before the mech is stopped and flagged dead, while
	/// OnDeathEvent fires only at the end of _DeathResetValues, after the mech is back at its start
	/// position and dead is false again.
	/// </summary>
	public event onDeath OnPreDeathEvent;
	/// <summary>
	/// Raised by the pause setter after its private handler has run; TriggerWin also raises OnPause
	/// directly without going through the setter.
	/// </summary>
	public event onDeath OnPause;
	public event onDeath OnUnpause;

	public delegate void onMechCollision ();
	///<summary>
	/// An event fired on any kind of significant collision
	/// happen on the tiggers or rigigBodies list present on
	/// the mechController's inspector
	///<summary>
	public event onMechCollision OnMechCollision;

	private delegate void AlternativeUpdate ();
	/// <summary>
	/// Invoked from Update after the pause check, so subscribers freeze while paused; only
	/// InCircuitUpdate is added, from OnCircuitEnter, and it is removed by the circuit end
	/// callback.
	/// </summary>
	private event AlternativeUpdate alternativeUpdateEvent;

	#endregion
	#region Object Props

	///<summary>
	/// Get the jump script
	///<summary>
	public JumpController jumpController;

	///<summary>
	/// Get the move script
	///<summary>
	public MoveController moveController;

	///<summary>
	/// Pause on animation when game start
	///<summary>
	public PauseAnimOnMechPause pauseScript;

	/// <summary>
	/// Started with 1 at level start and after each respawn, and with 4 when a circuit ends.
	/// </summary>
	public mechStartEffect startEffect;

	///<summary>
	/// The first position of the mech
	///<summary>
	private Vector3 startPosition;
	/// <summary>
	/// Facing direction captured in Start and restored on every respawn alongside startPosition.
	/// </summary>
	private bool isRightStart;

	//// The mech sprite object
	public Animator mechAnimator;

	#endregion

	#region Collide section
	/// <summary>
	/// Collision detection entity
	/// Describe the collider GameObject associated to each collision detection
	/// </summary>
	public BodyColliderScript headCollider;
	/// <summary>
	/// The foot collider alone decides isGrounded, and the left and right colliders decide wall
	/// contact; the head collider only has its counter cleared on respawn.
	/// </summary>
	public BodyColliderScript footCollider;
	public BodyColliderScript leftCollider;
	public BodyColliderScript rightCollider;
	#endregion

	/// <summary>
	/// Holds deathly-layer objects whose trigger was entered while Death refused to run because the
	/// mech was already dead; FixedUpdate prunes destroyed entries and calls Death while any
	/// remain, OnTriggerExit removes them, and respawn clears the list.
	/// </summary>
	private List<GameObject> deathCollisionList = new List<GameObject> ();

	#region Camera vars

	/// <summary>
	/// Mech camera
	/// </summary>
	public Camera mechCamera;

	/// <summary>
	/// Its VmoveSpeed and HmoveSpeed are forced to 8 for the length of a circuit and restored from
	/// locals saved in OnCircuitEnter.
	/// </summary>
	public MechCameraBehaviour mechCameraBehaviour;

	/// <summary>
	/// The camera shake animation curve
	/// </summary>
	public AnimationCurve shakeDeathCurve;

	/// <summary>
	/// The screen overlay used on die or respawn
	/// </summary>
	public SpriteRenderer blackScreen;

	/// <summary>
	/// The overlay fade in speed.
	/// </summary>
	public float overlayFadeInSpeed;

	/// <summary>
	/// The overlay fade out speed.
	/// </summary>
	public float overlayFadeOutSpeed;

	private float overlayIntensityBase;
	#endregion

	[HideInInspector]
	public bool forceBossNewRay = false;
	/// <summary>
	/// Set to true, with the mech's position at that moment, when a circuit handler is created and
	/// each time it reaches a waypoint; respawn sets the flag back to false.
	/// </summary>
	public Vector3 forceBossNewRayPos = Vector3.zero;

	#region Controls
	/// <summary>
	/// Controls delegate definition
	/// </summary>
	public delegate void InputControlsDelegate ();
	/// <summary>
	/// When non-null, runs in place of defaultInputControls on every unpaused FixedUpdate; respawn
	/// resets it to null, so any special scheme must be installed again after a death.
	/// </summary>
	public InputControlsDelegate specialInputControls;
	/// <summary>
	/// Bound to UpdateMech in Start, so ForceUpdateDefaultControls and FixedUpdate cannot run
	/// before Start has.
	/// </summary>
	private InputControlsDelegate defaultInputControls;

	/// <summary>
	/// Axes vars
	/// </summary>
	///  

	public float vAxis; 
	public float hAxis; 
	private bool controlActive  = true;
	/// <summary>
	/// Edge detector for the pause input: a toggle happens only on a press that follows a frame
	/// with no pause input, so holding the button does not flicker the menu.
	/// </summary>
	public bool pauseReleased = true;
	/// <summary>
	/// When true, Update skips input, pause handling and the timer; Start gives the body an x
	/// velocity of 10, and the circuit handler always uses its fast MoveTowards step.
	/// </summary>
	public bool specialMoveCircuit = false;
	public bool doStartEffect = true;

	private float lastLeftTime;
	private float lastRightTime;

	#endregion

	#region HUD vars
	private bool meshUpsideDown = false;

	/// <summary>
	/// Number of BigTV wear
	/// </summary>
	public int bigTVCount;

	/// <summary>
	/// Number of smallTV wear
	/// </summary>
	public int miniTVCount;

	/// <summary>
	/// HUD GameObject to show or hide it
	/// </summary>
	public GameObject HUD;

	/// <summary>
	/// smallTv count
	/// </summary>
	public TvCounterHUD miniTVScoreCount;

	/// <summary>
	/// bigTv count
	/// </summary>
	public TvCounterHUD bigTVScoreCount;

	/// <summary>
	/// Best Timer Text
	/// </summary>
	public TextMesh bestTimerText;

	/// <summary>
	/// Get/Set and print current timer
	/// </summary>
	private float _currentTimer;
	private float currentTimer
	{
		get
		{
			return _currentTimer;
		}
		set
		{
			// Equal values are ignored, and once the stored time reaches 3000 seconds further
			// increases are refused while a reset to 0 is still accepted; 3000 seconds is 50
			// minutes, so the Minutes field never wraps past 59.
			if (_currentTimer != value && (_currentTimer < 3000f || value == 0f))
			{
				_currentTimer = value;

				TimeSpan time = TimeSpan.FromSeconds(_currentTimer);
				// Minutes, seconds and hundredths: 75.456 seconds becomes 1 minute, 15 seconds and
				// 456 ms, shown as 01:15:45.
				currentTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", time.Minutes, time.Seconds, time.Milliseconds / 10);

				// A negative best time marks a level with no record yet, so the best text mirrors
				// the running time instead.
				if (SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bestTime < 0f) 
				{
					bestTimerText.text = currentTimerText.text;
				}
			}
		}
	}

	public TextMesh currentTimerText;

	/// <summary>
	/// The new record pop sprite
	/// </summary>
	public SpritePop newRecordPop;

	/// <summary>
	/// New record sprite
	/// </summary>
	public SpriteRenderer newRecordSprite;

	/// <summary>
	/// Death count track extand bar with its text counter 
	/// </summary>
	public ExtandBar deathCounterExtand;
	public TextMesh deathTextCounter;

	#endregion

	/// <summary>
	/// Set by Death and cleared near the end of _DeathResetValues; while true, UpdateState does
	/// nothing, pause cannot be toggled and further Death calls return false.
	/// </summary>
	public bool dead = false;
	public NoiseScript noiseEffect;

	public EndLevelMenu endlevelmenu;
	/// <summary>
	/// Invoked once from TriggerWin, after the mech is frozen and OnPause has been raised.
	/// </summary>
	public onMechCollision endLevelEvent;

	public SphereCollider deathCollider;
	public CapsuleCollider bodyCollider;

	public PauseMenu pauseMenu;
	public bool _pause = false;
	/// <summary>
	/// Acts only on a real change: the private handler runs first, then the public event, and
	/// _pause is written last, so handlers still read the old value through this property.
	/// </summary>
	public bool pause { 
		get {
			return _pause;
		}
		set {
			if (_pause != value){
				if(value){
					OnPauseEvent();
					if(OnPause != null)
						OnPause();
				}else{
					OnUnpauseEvent();
					if(OnUnpause != null)
						OnUnpause();
				}
				_pause = value;
			}
		}
	}
	public bool _onTreadMill = false;
	/// <summary>
	/// Every assignment is pushed to the animator bool OnTrendMill, even when unchanged;
	/// UpdateState also reads it so that a grounded slide becomes idle on a treadmill.
	/// </summary>
	public bool onTreadMill
	{
		get
		{
			return _onTreadMill;
		}
		set
		{
			mechAnimator.SetBool("OnTrendMill", value);
			_onTreadMill = value;
		}
	}

	/// <summary>
	/// True only between OnCircuitEnter and the circuit end callback, which sets currentCircuit
	/// back to null.
	/// </summary>
	public bool inCircuit
	{
		get
		{
			return currentCircuit != null;
		}
	}

	private float startTime;

	void Start ()
	{
		// The save's level index is the loaded scene index minus one, clamped at 0.
		SavesLoader.data.currentLevel = Application.loadedLevel - 1;
		if (SavesLoader.data.currentLevel < 0)
			SavesLoader.data.currentLevel = 0;

		footCollider.validFramesCount = 2;
		Physics.gravity = gravity;

		//Fix z position
		transform.position = new Vector3 (transform.position.x, transform.position.y, 0.0f);

		// Save info at beggining
		startPosition = this.transform.position;
		isRightStart = moveController.isRight;

		defaultInputControls = new InputControlsDelegate (this.UpdateMech);

		miniTVScoreCount.ResetCounter ();
		bigTVScoreCount.ResetCounter ();

		// Display hud
		HUD.SetActive (true);

		// Twenty levels per world: scene index 45 gives level 44, which the loop reduces to world
		// 2, level 4; these indices select the save entry used for times and death counts.
		currentLevel = Application.loadedLevel - 1;
		currentWorld = 0;
		while (currentLevel > 19) 
		{
			currentLevel -= 20;
			++currentWorld;
		}

		// Reference point for the play_time stat added in _DeathResetValues, and reset after each
		// respawn.
		startTime = Time.time;

		if (!specialMoveCircuit)
		{
			TimeSpan time = TimeSpan.FromSeconds(SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bestTime);
			bestTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", time.Minutes, time.Seconds, time.Milliseconds / 10);
			// _currentTimer already starts at 0, so the setter ignores this assignment and leaves
			// both timer texts as they are.
			currentTimer = 0f;
		}


		if (specialMoveCircuit) 
		{
			// A circuit-only level starts the body moving right at 10 units per second.
			rigidbody.velocity = new Vector3 (10f, 0f, 0f);
		}

        // The retry counter starts at zero for each level load and is incremented by every
        // respawn.
        SteamManager.Instance.StatsAndAchievements.retry_count = 0;

		if (doStartEffect)
			startEffect.DoStartEffect(1f);

		if (!specialMoveCircuit)
			MechMusicManager.Instance.PlayInGameMusic(currentWorld);

		if (!specialMoveCircuit) 
		{
			deathTextCounter.text = "" + SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].deathCount;
			deathCounterExtand.backExtandDelay = 3.0f;
			// Shows the death counter bar, then retracts it through the completion callback after
			// the 3-second back delay.
			deathCounterExtand.DoExtand(() =>
			{
				deathCounterExtand.DoBackExtand();
			});
		}
	}

	/// <summary>
	/// The velocity is stored and zeroed and gravity turned off so the mech hangs in place, and
	/// OnUnpauseEvent restores that exact velocity.
	/// </summary>
	private void OnPauseEvent()
	{
		oldVelocity = rigidbody.velocity;
		rigidbody.velocity = Vector3.zero;
		rigidbody.useGravity = false;
		pauseReleased = false; // block pause controlls during pause element active

		pauseMenu.enabled = true;
		pauseMenu.HideBackgroundSprites(false);
		pauseMenu.screen.DoExtand();

		MechMusicManager.Instance.LowPass(true);
		MechSoundsManager.Instance.PauseAllSounds();
		pauseMenu.pauseFX.Play(true);

		// The bar is extended only if it is neither shown nor extending, or if it is retracting;
		// otherwise clearEndDelegate is called instead of extending again.
		if ((!deathCounterExtand.isExtand && !deathCounterExtand.extanding) || deathCounterExtand.extandingBack)
			deathCounterExtand.DoExtand();
		else
			deathCounterExtand.clearEndDelegate();
	}

	private void OnUnpauseEvent()
	{
		rigidbody.velocity = oldVelocity;
		rigidbody.useGravity = true;
		pauseMenu.enabled = false;
		pauseMenu.HideBackgroundSprites(true);
		MechSoundsManager.Instance.UnPauseAllSounds();

		MechMusicManager.Instance.LowPass(false);

		// A zero delay makes the death counter bar retract as soon as play resumes.
		deathCounterExtand.backExtandDelay = 0.0f;
		deathCounterExtand.DoBackExtand();
	}

	private MechSoundsManager.Sound _miniTVFreeSound;
	/// <summary>
	/// Each sound property below creates its sound through AddSound on first use and caches it, so
	/// later plays reuse one instance; only circuitWhile passes true as the second argument.
	/// </summary>
	private MechSoundsManager.Sound miniTVFreeSound
	{
		get
		{
			if (_miniTVFreeSound == null)
			{
				_miniTVFreeSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.miniTV_free, false);
			}
			return _miniTVFreeSound;
		}
	}

	private MechSoundsManager.Sound _bigTVFree1Sound;
	private MechSoundsManager.Sound bigTVFree1Sound
	{
		get
		{
			if (_bigTVFree1Sound == null)
			{
				_bigTVFree1Sound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.bigTV_free1, false);
			}
			return _bigTVFree1Sound;
		}
	}

	private MechSoundsManager.Sound _bigTVFree2Sound;
	private MechSoundsManager.Sound bigTVFree2Sound
	{
		get
		{
			if (_bigTVFree2Sound == null)
			{
				_bigTVFree2Sound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.bigTV_free2, false);
			}
			return _bigTVFree2Sound;
		}
	}

	private MechSoundsManager.Sound _bigTVFree3Sound;
	private MechSoundsManager.Sound bigTVFree3Sound
	{
		get
		{
			if (_bigTVFree3Sound == null)
			{
				_bigTVFree3Sound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.bigTV_free3, false);
			}
			return _bigTVFree3Sound;
		}
	}

	private MechSoundsManager.Sound _bigTVFree4Sound;
	private MechSoundsManager.Sound bigTVFree4Sound
	{
		get
		{
			if (_bigTVFree4Sound == null)
			{
				_bigTVFree4Sound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.bigTV_free4, false);
			}
			return _bigTVFree4Sound;
		}
	}

	private MechSoundsManager.Sound _bigTVFree5Sound;
	private MechSoundsManager.Sound bigTVFree5Sound
	{
		get
		{
			if (_bigTVFree5Sound == null)
			{
				_bigTVFree5Sound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.bigTV_free5, false);
			}
			return _bigTVFree5Sound;
		}
	}

	private MechSoundsManager.Sound _deathSound;
	private MechSoundsManager.Sound deathSound
	{
		get
		{
			if (_deathSound == null)
			{
				_deathSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_death, false);
			}
			return _deathSound;
		}
	}
	
	private MechSoundsManager.Sound _fallSound;
	private MechSoundsManager.Sound fallSound
	{
		get
		{
			if (_fallSound == null)
			{
				_fallSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_fall, false);
			}
			return _fallSound;
		}
	}

	private MechSoundsManager.Sound _circuitIn;
	private MechSoundsManager.Sound circuitIn
	{
		get
		{
			if (_circuitIn == null)
			{
				_circuitIn = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.circuit_in, false);
			}
			return _circuitIn;
		}
	}

	private MechSoundsManager.Sound _circuitOut;
	private MechSoundsManager.Sound circuitOut
	{
		get
		{
			if (_circuitOut == null)
			{
				_circuitOut = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.circuit_out, false);
			}
			return _circuitOut;
		}
	}

	private MechSoundsManager.Sound _circuitWhile;
	private MechSoundsManager.Sound circuitWhile
	{
		get
		{
			if (_circuitWhile == null)
			{
				_circuitWhile = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.circuit_while, true);
			}
			return _circuitWhile;
		}
	}

	/// <summary>
	/// World and level indices worked out in Start; they select the save entry read by the timer,
	/// EndLevel and respawn.
	/// </summary>
	int currentWorld;
	int currentLevel;
	Vector3 oldVelocity;
	/// <summary>
	/// Updated in UpdateAnimator with the current animator state hash; nothing else in this class
	/// reads it.
	/// </summary>
	int lastState = 0;
	public bool AnimatorDoubleJumpLast = false;
	public bool AnimatorCircuitEnterLast = false;

    /// <summary>
    /// Set by TriggerWin; once true, pause can no longer be toggled and the timer stops counting.
    /// </summary>
    private bool end = false;

	/// <summary>
	/// Order matters: axes are read before the pause check, and a paused frame returns early, so
	/// the circuit update, animator parameters and timer all freeze together.
	/// </summary>
	void Update ()
	{
		if (!specialMoveCircuit)
			UpdateAxis();

		if (!specialMoveCircuit)
		{
			float pause = GetPause();

			// Pausing is refused while dead or after the level has ended, so neither the death
			// sequence nor the win sequence can be interrupted by the menu.
			if (pause > 0 && pauseReleased && !dead && !end) {
				this.pause = !this.pause;
				pauseReleased = false;
			} else if (!pauseReleased && pause == 0) {
				pauseReleased = true;
			} 
			if (this.pause)
				return;
		}

		if (alternativeUpdateEvent != null) {
			alternativeUpdateEvent ();		
		}

		UpdateAnimator ();

		if (!specialMoveCircuit && !end)
			currentTimer += Time.deltaTime;
	}

	/// <summary>
	/// Copies velocity, axis activity and the collider contact flags into animator parameters on
	/// each unpaused frame.
	/// </summary>
	private void UpdateAnimator()
	{
		Vector3 v = rigidbody.velocity;
		int stateTest = mechAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
		if (stateTest != lastState)
		{
			lastState = stateTest;
		}
	
		mechAnimator.SetFloat("vSpeed", v.y);
		mechAnimator.SetFloat("hSpeed", v.x);

		mechAnimator.SetBool("HAxis", hAxis != 0);
		mechAnimator.SetBool("VAxis", vAxis != 0);

		mechAnimator.SetBool("Grounded", isGrounded());
		mechAnimator.SetBool("TouchingWall", isLeftBlocked() || isRightBlocked());
	}

	/// <summary>
	/// Physics-rate loop: controls are applied first, then magnets, then pending death contacts are
	/// checked.
	/// </summary>
	void FixedUpdate ()
	{
		if (pause)
			return;

		// Detect touched killing layers, call death
		UpdateInputsControls();

		if (magnetEvent != null)
			magnetEvent ();
		
		if (deathCollisionList.Count > 0) {
			// Destroyed objects compare equal to null in Unity, so this drops hazards that
			// vanished while still counted as touching.
			deathCollisionList.RemoveAll ((GameObject o) => {
				return o == null;
			});
			if (deathCollisionList.Count > 0)
				Death ();
		}

		// Try to wake up from sleep state
		if (rigidbody.velocity == Vector3.zero) {
			rigidbody.WakeUp ();
		}
	}

	void UpdateInputsControls ()
	{
		if (specialInputControls != null) {
			specialInputControls ();
		} else {
			defaultInputControls ();
		}
	}

	/// <summary>
	/// Runs UpdateMech even while a special control scheme is installed.
	/// </summary>
	public void ForceUpdateDefaultControls ()
	{
		defaultInputControls ();
	}

	/// <summary>
	/// State is decided first so facing and mechState are set before the move and jump controllers
	/// use them, and the sprite is flipped last to show the final facing.
	/// </summary>
	void UpdateMech ()
	{
		UpdateState (hAxis, vAxis);
		moveController.UpdateMoves (hAxis);
		jumpController.UpdateJump (vAxis);
		UpdateSprite ();
	}

	/// <summary>
	/// Same sequence as UpdateMech with both axes forced to zero, letting the mech settle as if no
	/// input were held.
	/// </summary>
	public void UpdateControlsNoInput()
	{
		UpdateState (0, 0);
		moveController.UpdateMoves (0);
		jumpController.UpdateJump (0);
		UpdateSprite();
	}

	/// <summary>
	/// Only the sign of the x scale changes, so the sprite mirrors to match moveController.isRight
	/// while keeping its size.
	/// </summary>
	public void UpdateSprite ()
	{
		Vector3 scale = this.mechAnimator.transform.localScale;
		scale.x = moveController.isRight ? Mathf.Abs (scale.x) : -Mathf.Abs (scale.x);

		this.mechAnimator.transform.localScale = scale;
	}

	/// <summary>
	/// Updates the mech animation based on its current state.
	/// Use h and v axis to specify move and blocking animations.
	/// </summary>
	/// <param name="h"> The Horizontal axis, where -1 is left and 1 is right</param>
	/// <param name="v">The vertical axis, where -1 is down and 1 is up</param>
	public void UpdateState (float h, float v)
	{
		// Priority is ground, then left wall, then right wall, then air; a dead mech keeps
		// whatever state it had.
		if (this.dead)
			return;

		if (h != 0 && ! jumpController.stopDirChange)
			moveController.isRight = (h > 0);

		// The landing sound plays when the previous state was anything other than run, slip or
		// none, for example fall, jump or wall.
		if (isGrounded ()) {
			if (this.moveController._mechState != MoveController.State.run && 
			    this.moveController._mechState != MoveController.State.slip && 
			    this.moveController._mechState != MoveController.State.none) {
				fallSound.Play(true);
			}

			if (h != 0) {
				this.moveController.mechState = MoveController.State.run;
			} else if (Mathf.Abs (this.rigidbody.velocity.x) > 0.2) {
				this.moveController.isRight = this.rigidbody.velocity.x > 0;
				if(onTreadMill){
					this.moveController.mechState = MoveController.State.idle;
				}else{
					this.moveController.mechState = MoveController.State.slip;
				}
			} else {
				this.moveController.mechState = MoveController.State.idle;
			}
		} else if (isLeftBlocked()) {
			// Facing is set only on first contact with a wall, so the state is not re-applied
			// every step while the mech stays against it.
			if(this.moveController.mechState != MoveController.State.wall)
			{
				this.moveController.isRight = false;
				this.moveController.mechState = MoveController.State.wall;
			}
		} else if (isRightBlocked()) {
			if(this.moveController.mechState != MoveController.State.wall)
			{
				this.moveController.isRight = true;
				this.moveController.mechState = MoveController.State.wall;
			}
		} else
		{
			// A vertical speed of exactly 0 in the air counts as jump, not fall.
			if (rigidbody.velocity.y < 0)
			{
					this.moveController.mechState = MoveController.State.fall;
			}
			else
			{
					this.moveController.mechState = MoveController.State.jump;
			}
		}
	}


	/// <summary>
	/// Returns the horizontal value merged by UpdateAxis during the last Update, not a fresh read.
	/// </summary>
	public float GetCompleteXAxis ()
	{
		return hAxis;
	}

	#region Get Axes 
	/// <summary>
	/// Reads input directly through its own fallback chain; unlike _UpdateXboxAxis it keeps
	/// positive joystick and pad values, and THT USB Down wins when it is held together with Up or
	/// Button 1.
	/// </summary>
	public float GetCompleteYAxis ()
	{
		float y = Input.GetAxis ("Keyboard Vertical");
		if (y == 0) {
			y = Input.GetAxis ("Xbox Vertical");
			if (y == 0) {
				y = Input.GetAxis ("Xbox Vertical joystick");
				if (y == 0) {
					y = Input.GetAxis ("Xbox Vertical pad");
				}
			}
		}
		if (y == 0) {
			if (Input.GetAxis ("THT USB Button 1") > 0 | Input.GetAxis ("THT USB Up") > 0) {
				y = 1;
			}
			if (Input.GetAxis ("THT USB Down") > 0) {
				y = -1;
			}
		}
		return y;
	}

	/// <summary>
	/// Returns the first non-zero value from Escape, the Start button axis and THT USB Button 4.
	/// </summary>
	public float GetPause ()
	{
		float p = Input.GetKey (KeyCode.Escape) ? 1 : 0;
		if (p == 0) {
			p = Input.GetAxis ("Xbox Button Start");
		}
		if (p == 0) {
			p = Input.GetAxis ("THT USB Button 4");
		}
		return p;
	}

	/// <summary>
	/// Keyboard values overwrite both axes, and each later source only fills an axis that is still
	/// zero, so the keyboard has priority.
	/// </summary>
	public void UpdateAxis ()
	{
		_UpdateKeyBoardAxis();
		_UpdateXboxAxis();
		_UpdateTHTUSBAxis();
	}

	void _UpdateKeyBoardAxis ()
	{
		hAxis = Input.GetAxis ("Keyboard Horizontal");
		vAxis = Input.GetAxis ("Keyboard Vertical");
	}

	/// <summary>
	/// Upward values from the vertical joystick and pad are clamped to 0, so only the Xbox Vertical
	/// axis can give a positive vAxis; a stick held up at 0.8 becomes 0 and the pad is then tried.
	/// </summary>
	void _UpdateXboxAxis ()
	{
		if (hAxis == 0) {
			hAxis = Input.GetAxis ("Xbox Horizontal joystick");
			if (hAxis == 0) {
				hAxis = Input.GetAxis ("Xbox Horizontal pad");
			}
		}
		if (vAxis == 0) {
			vAxis = Input.GetAxis ("Xbox Vertical");
			if (vAxis == 0) {
				vAxis = Input.GetAxis ("Xbox Vertical joystick");
				if (vAxis > 0) {
					vAxis = 0;
				}
				if (vAxis == 0) {
					vAxis = Input.GetAxis ("Xbox Vertical pad");
					if (vAxis > 0) {
						vAxis = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// On this device Button 1 gives up and the Down input gives -1, and horizontal is taken from
	/// the Left and Right inputs as whole values.
	/// </summary>
	void _UpdateTHTUSBAxis ()
	{
		if (vAxis == 0) {
			if (Input.GetAxis ("THT USB Button 1") > 0) {
				vAxis = 1;
			} else if (Input.GetAxis ("THT USB Down") > 0) {
				vAxis = -1;
			} else {
				vAxis = 0;
			}
		}
		if (hAxis == 0) {
			if (Input.GetAxis ("THT USB Left") > 0) {
				hAxis = -1;
			} else if (Input.GetAxis ("THT USB Right") > 0) {
				hAxis = 1;
			} else {
				hAxis = 0;
			}
		}
	}
	#endregion
	
	#region End Level
	/// <summary>
	/// Trigger the end animation from celebration to standby
	/// </summary>
	/// <param name="exit">Exit.</param>
	public void TriggerWin (Transform exit)
	{
		// Stop the mech mouvements
		end = true;
		deathCollider.enabled = false;
		rigidbody.velocity = Vector3.zero;
		rigidbody.useGravity = false;
		_pause = true;
		moveController.mechState = MoveController.State.idle;

		pauseScript.ignorePause = true;

		if (OnPause != null)
			OnPause ();
		
		// Invoke end level
		if (endLevelEvent != null) {
			endLevelEvent ();
		}

		// Trigger win animation
		mechAnimator.SetTrigger ("Win");

		// Move to the exit
		this.transform.parent = exit;

		if ((!deathCounterExtand.isExtand && !deathCounterExtand.extanding) || deathCounterExtand.extandingBack)
			deathCounterExtand.DoExtand();
		else
			deathCounterExtand.clearEndDelegate();
	}
	
	public void EndLevel ()
	{
		endlevelmenu.gameObject.SetActive (true);
		
		float currentTime = currentTimer;
		LevelSave ls = SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel];
		// A negative best time means no record yet; with a best of 42.5 and a run of 40.1 the new
		// time is stored, shown, popped and saved.
		if (ls.bestTime < 0 || ls.bestTime > currentTime)
		{
			ls.bestTime = currentTime;
			TimeSpan time = TimeSpan.FromSeconds(currentTime);
			bestTimerText.text = string.Format("{0:00}:{1:00}:{2:00}", time.Minutes, time.Seconds, time.Milliseconds / 10);
			newRecordSprite.enabled = true;
			newRecordPop.Pop();
			SavesLoader.Save();
		}

        // Only whole seconds of the run are added to the play time stat.
        SteamManager.Instance.StatsAndAchievements.play_time += (int)currentTime;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
        MechSoundsManager.Instance.PauseAllSounds();
	}

	private IEnumerator goToExitPos (Vector3 exitPos, float time)
	{
		yield return null;
	}

	#endregion
	#region Detect Free Move
	/// <summary>
	/// Determines if its on the ground or not (inverted if mech is flipped)
	/// </summary>
	/// <returns><c>true</c> if mech is on the ground; otherwise, <c>false</c>.</returns>
	public bool isGrounded ()
	{
		return footCollider.isCollision();
	}

	/// <summary>
	/// Determines if is left blocked.
	/// </summary>
	/// <returns><c>true</c> if is left blocked; otherwise, <c>false</c>.</returns>
	public bool isLeftBlocked ()
	{
		return leftCollider.isCollision();
	}

	/// <summary>
	/// Determines if is right blocked.
	/// </summary>
	/// <returns><c>true</c> if is right blocked; otherwise, <c>false</c>.</returns>
	public bool isRightBlocked ()
	{
		return rightCollider.isCollision();
	}
	#endregion
	#region Movements status
	/// <summary>
	/// Enable or disable mech movements
	/// </summary>
	/// <param name="e">Movements status</param>
	public void MovementEnabled (bool e)
	{
		moveController.moveEnabled = e;
		jumpController.jumpEnabled = e;
	}
	#endregion

	#region TV Following section
	/// <summary>
	/// Every TV added with follow set, big or small, in pickup order; the list is emptied on
	/// respawn.
	/// </summary>
	List<miniTVBehaviour> bigTVFollowList = new List<miniTVBehaviour>();

	/// <summary>
	/// Return the last item in the list or the player if the list is clear
	/// </summary>
	/// <returns>The last object to follow</returns>
	public GameObject addMiniTV(miniTVBehaviour tv)
	{
		GameObject objectToFollow = null;
		
		if (tv.follow)
		{
			if (bigTVFollowList.Count == 0)
			{
				objectToFollow = this.mechAnimator.gameObject;
			}
			else
			{
				objectToFollow = bigTVFollowList[bigTVFollowList.Count-1].gameObject;
			}
			
			bigTVFollowList.Add(tv);
			tv.tvAnimator.SetBool("Moving", true);
		}

		if (tv.points > 1)
		{
			bigTVCount++;
			bigTVScoreCount.AddTV(tv);
			switch (bigTVCount)
			{
				case 1 :
					bigTVFree1Sound.Play(true);
					break;
				case 2 :
					bigTVFree2Sound.Play(true);
					break;
				case 3 :
					bigTVFree3Sound.Play(true);
					break;
				case 4 :
					bigTVFree4Sound.Play(true);
					break;
				case 5 :
					bigTVFree5Sound.Play(true);
					break;
				default:
					break;
			}
		}
		else
		{
			miniTVCount++;
			miniTVFreeSound.Play(true);
		}

		return objectToFollow;
	}

	#endregion

	#region CircuitEntering
	/// <summary>
	/// Camera speeds are saved in locals that the end callback captures; body and death colliders
	/// are turned off so the mech cannot collide or die while moving along the circuit.
	/// </summary>
	public void OnCircuitEnter(CircuitElectrick circuit)
	{
		float oldCameraVSpeed = mechCameraBehaviour.VmoveSpeed;
		float oldCameraHSpeed = mechCameraBehaviour.HmoveSpeed;
		bodyCollider.enabled = false;
		deathCollider.enabled = false;
		mechCameraBehaviour.VmoveSpeed = 8f;
		mechCameraBehaviour.HmoveSpeed = 8f;
		MovementEnabled (false);
		alternativeUpdateEvent += InCircuitUpdate;
		magnetEvent = null;

		// Jouer l'anim de syncro
		mechAnimator.SetBool ("InCircuit", true);
		mechAnimator.SetTrigger ("CircuitEnter");
		AnimatorCircuitEnterLast = true;

        SteamManager.Instance.StatsAndAchievements.circuit_done_count++;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;

		// The handler is created last because its constructor already uses the mech, setting
		// forceBossNewRay and playing the circuit-in sound.
		currentCircuit = new CircuitParkourHandler (circuit, this.gameObject, delegate {
			this.currentCircuit = null;
			bodyCollider.enabled = true;
			deathCollider.enabled = true;
			mechCameraBehaviour.VmoveSpeed = oldCameraVSpeed;
			mechCameraBehaviour.HmoveSpeed = oldCameraHSpeed;
			this.alternativeUpdateEvent -= InCircuitUpdate;
			MovementEnabled (true);

			// Waypoint positions may have a non-zero z, so z is put back to 0 to return the mech
			// to the gameplay plane.
			this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, 0);

            // Stop circuit while sound
			circuitOut.Play(false);
			circuitWhile.Stop();

			mechAnimator.SetBool("InCircuit", false);
			startEffect.DoStartEffect(4.0f);
		});
	}

	CircuitParkourHandler currentCircuit;
	void InCircuitUpdate ()
	{
		if (currentCircuit != null) {
			currentCircuit.Update ();
		}
	}

	/// <summary>
	/// Moves the mech along enter, each waypoint, then exit, by setting its transform directly
	/// rather than through physics.
	/// </summary>
	private class CircuitParkourHandler
	{
		public Vector3[] points;
		public int targetWayPoint;

		public GameObject movedObj;
		public EndParkour endParkourCB;
		public float parkourSpeed = 10f;
		public float currentTime = 0;

		MechController mech;

		public CircuitParkourHandler (CircuitElectrick _circuit, GameObject _movedObj, EndParkour endCB)
		{
			// Two extra slots hold enter and exit: three waypoints give five points, with exit at
			// index 4.
			points = new Vector3[_circuit.wayPointTab.Length + 2];
			points [0] = _circuit.enter.transform.position;
			int i;
			for (i = 1; i < _circuit.wayPointTab.Length + 1; i++) {
				points [i] = _circuit.wayPointTab [i-1].transform.position;
			}
			// After the loop, i equals the waypoint count plus one, which is the last index.
			points [i] = _circuit.exit.transform.position;
			this.movedObj = _movedObj;
			this.targetWayPoint = 0;
			this.endParkourCB = endCB;
			this.mech = this.movedObj.GetComponent<MechController> ();
			this.mech.forceBossNewRay = true;
			this.mech.forceBossNewRayPos = mech.transform.position;
			// The mech should have its body on top of the potential floor he is about to exire from or enter in
			AjustSprite ();

			// Jouer le son de circuit in pour le premier point
			mech.circuitIn.Play(true);
		}

		/// <summary>
		/// Within 0.4 of the target's height the segment is treated as flat and the animator sits
		/// at local y 0; otherwise it is raised to 1.
		/// </summary>
		void AjustSprite ()
		{
			if (MathfUtilities.Approximately(points[this.targetWayPoint].y, movedObj.transform.position.y, .4f))
			{
				Vector3 localPos = mech.mechAnimator.transform.localPosition;
				localPos.y = 0;
				mech.mechAnimator.transform.localPosition = localPos;
			}
			else // but so that he is not buried in any floor when on normal lines
			{
				Vector3 localPos = mech.mechAnimator.transform.localPosition;
				localPos.y = 1;
				mech.mechAnimator.transform.localPosition = localPos;
			}
		}

		/// <summary>
		/// Update parkour move then end if done else go to next waypoint
		/// </summary>
		public void Update ()
		{
			// Jouer le son du circuit while
			mech.circuitWhile.Play(false);

			// Velocity is zeroed every frame so physics does not fight the direct transform moves.
			mech.GetComponent<Rigidbody>().velocity = Vector3.zero;
			mech.moveController.mechState = MoveController.State.idle;

			// Waypoint switch management
			if (MathfUtilities.Approximately(points[this.targetWayPoint].x, movedObj.transform.position.x, 0.05f)) {
				if (MathfUtilities.Approximately (points [this.targetWayPoint].y, movedObj.transform.position.y, 0.05f)) {
					// switch target waipoint
					this.targetWayPoint += 1;
					mech.forceBossNewRay = true;
					mech.forceBossNewRayPos = mech.transform.position;
					if (this.targetWayPoint == points.Length) {
						//quit parkour mode
						Vector3 localPos = mech.mechAnimator.transform.localPosition;
						localPos.y = 1; 
						mech.mechAnimator.transform.localPosition = localPos;
						// Pushes the mech one unit past the exit along the last segment: a final
						// segment from (10,0) to (10,5) adds (0,1).
						mech.transform.position += (points[points.Length-1] - points[points.Length-2]).normalized;
						this.endParkourCB();

						return;
					}
					AjustSprite ();
					return;
				}
			}

			Vector3 target = points [this.targetWayPoint];
			
			/* Update mouvement*/
			if(mech.specialMoveCircuit || 
			   (MathfUtilities.Approximately (points [this.targetWayPoint].x, movedObj.transform.position.x, 0.4f)
			  && MathfUtilities.Approximately (points [this.targetWayPoint].y, movedObj.transform.position.y, 0.4f)) ){
				// Near the target, or on circuit-only levels, the mech moves at a steady 30 units
				// per second, since Lerp alone covers an ever smaller share of the remaining
				// distance near the end.
				movedObj.transform.position = Vector3.MoveTowards (movedObj.transform.position, target, Time.deltaTime * parkourSpeed * 3f);
			} else {
				// Far from the target each frame covers deltaTime times 10 of the remaining gap,
				// about a sixth at 60 frames per second.
				movedObj.transform.position = Vector3.Lerp (movedObj.transform.position, target, Time.deltaTime * parkourSpeed);
			}
		}

		public delegate void EndParkour ();

	}
	#endregion
	#region Death Section
	/// <summary>
	/// Kill the character (death animation + fade in )
	/// </summary>
	public void Kill ()
	{
		// Public entry point that discards Death's result.
		Death ();
	}

	/// <summary>
	/// Method called on any death event ;
	/// Play all the death effect ;
	/// Start the death animation ;
	/// Start fade in
	/// </summary>
	bool Death ()
	{
		if (dead) {
			return false;
		}

		deathSound.Play(true);

		// Camera shake
		ShakeEffect.StartShake (new ShakeEffect.shakeOptions ()
							    .setCurve (shakeDeathCurve)
		                        .setUseCurve (true)
		                        .setCurveFrequency (0.3f)
		                        .setTime (0.3f));

		// OnPreDeathEvent
		if (OnPreDeathEvent != null)
			OnPreDeathEvent ();

		rigidbody.velocity = Vector3.zero;
		collider.enabled = false;
		MovementEnabled (false);
		this.transform.parent = null;
		dead = true;

		// Play death animation
		mechAnimator.SetTrigger ("Death");

		return true;
	}

	private IEnumerator overlayFadeIn () 
	{
		blackScreen.enabled = true;
		float opacity = 0f;
		blackScreen.material.SetFloat("_Opacity", opacity);
		while (opacity < 1.0f)
		{
			// The step is per frame, so duration depends on frame rate: a speed of 2 reaches full
			// opacity in 50 frames.
			opacity += 0.01f * overlayFadeInSpeed;
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);
		
		// Reset happens only once the screen is fully black, so the jump back to the start
		// position is hidden.
		_DeathResetValues ();
	}

	private IEnumerator overlayFadeOut () 
	{
		blackScreen.enabled = true;
		float opacity = 1f;
		blackScreen.material.SetFloat("_Opacity", opacity);

		while (opacity > 0f)
		{
			opacity -= 0.01f * overlayFadeOutSpeed;
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}

		blackScreen.enabled = false;
	}

	void _DeathResetValues () 
	{
		// Ends an active circuit through its own callback first, restoring colliders, camera
		// speeds and movement before the reset continues.
		if (currentCircuit != null) {
			currentCircuit.endParkourCB ();
		}

		// Restaure initial position and rotation
		this.transform.parent = null;
		transform.rotation = Quaternion.identity;
		transform.position = startPosition;
		mechCamera.transform.position = new Vector3 (transform.position.x, transform.position.y, mechCamera.transform.position.z);

		moveController.isRight = isRightStart;
        forceBossNewRay = false;
        deathCollisionList.Clear();

        // Contact counts are zeroed so stale contacts at the death spot do not count as ground or
        // walls at the start position.
        footCollider.collisions = 0;
        leftCollider.collisions = 0;
        rightCollider.collisions = 0;
        headCollider.collisions = 0;

		specialInputControls = null;
		collider.enabled = true;

		// Restaure TV counts, empty lists
		miniTVCount = 0;
		bigTVCount = 0;
		miniTVScoreCount.ResetCounter ();
		bigTVScoreCount.ResetCounter ();
		bigTVFollowList.Clear ();

		Vector3 aLocalPos = mechAnimator.transform.localPosition;
		aLocalPos.y = 1;
		mechAnimator.transform.localPosition = aLocalPos;

        SteamManager.Instance.StatsAndAchievements.retry_count++;
        // Seconds are truncated before subtracting: a startTime of 12.7 and a time of 40.2 add 40
        // - 12 = 28.
        SteamManager.Instance.StatsAndAchievements.play_time += (int)Time.time - (int)startTime;
        SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].deathCount++;
        SavesLoader.Save();
        SteamManager.Instance.StatsAndAchievements.death_count++;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
		startTime = Time.time;
		Physics.gravity = MechController.gravity;
		MovementEnabled (true);
		// dead is cleared before OnDeathEvent, so listeners see a live mech at the start position.
		dead = false;

		// OnDeathEvent
		if (OnDeathEvent != null)
			OnDeathEvent();

		moveController.moveSpeedOffset = 0.0f;

		mechAnimator.SetTrigger ("Respawn");
		startEffect.DoStartEffect(1.0f);

		// Reset chrono
		startTime = Time.time;
		// Resetting from a non-zero value makes the setter rewrite the timer text, and the best
		// text too when the level has no record.
		currentTimer = 0f;

		deathTextCounter.text = "" + SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].deathCount;
		deathCounterExtand.backExtandDelay = 3.0f;
		deathCounterExtand.DoExtand(() =>
		{
			deathCounterExtand.DoBackExtand();
		});

		// Fading out last reveals the mech only after every value has been restored.
		StartCoroutine (overlayFadeOut ());
	}

	/// <summary>
	/// On Respawn event : Start fade in
	/// </summary>
	public void Respawn ()
	{
		// Starts the blackout, and the reset runs once that coroutine finishes.
		StartCoroutine (overlayFadeIn ());
	}

	#endregion
	#region Mech Collison

	/// <summary>
	/// Colliding detection of every rigide body
	/// Which are not trigger, so the collisions detected
	/// are full solid collision being executed  
	/// </summary>
	/// <param name="collision">Collision.</param> 
	void OnCollisionEnter(Collision collision)
	{
		// Any solid, non-trigger collision raises OnMechCollision.
		if (OnMechCollision != null)
			OnMechCollision();
	}

	void OnTriggerEnter(Collider collider)
	{
		// Triggers carrying any of these five component types do not count as significant
		// collisions.
		if (OnMechCollision != null && collider.GetComponent<BossPop>() == null && collider.GetComponent<miniTVBehaviour>() == null
		    && collider.GetComponent<MagnetPlatScript>() == null && collider.GetComponent<BossPopSecurity>() == null
		    && collider.GetComponent<TriggerArea>() == null)
			OnMechCollision();

		for (int i=0 ; i<deathlyLayers.Length ;i++) {
			// The && means Death runs only for a matching layer; when it returns false because the
			// mech is already dead, the object is recorded for FixedUpdate to recheck.
			if (collider.transform.gameObject.layer == deathlyLayers [i] && !Death ()) {
				deathCollisionList.Add (collider.transform.gameObject);
			}
		}
	}

	void OnTriggerExit (Collider collider)
	{
		if (deathCollisionList.Count > 0) {
			// Iterates a copy made by ToList so removing from the list during ForEach is allowed,
			// and every entry matching the exiting object is removed.
			deathCollisionList.ToList ().ForEach ((GameObject c) => {
				if (c == collider.transform.gameObject) {
					deathCollisionList.Remove (c);
				}
			});
		}
	}

	#endregion
}
