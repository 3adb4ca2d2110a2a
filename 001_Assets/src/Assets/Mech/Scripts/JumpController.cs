/*
 * Runs the mech's jump, double-jump and wall-jump logic as a state machine. UpdateJump takes the
 * vertical input axis on each call, masks input that is still being held, and then calls the
 * handler stored for the current JumpPhase. That handler changes jumpPhase and may call Jump or
 * WallJump. Jump and WallJump set the rigidbody velocity directly, increment the shared jump
 * counter and flag the stats for storing. WallJump also flips the move controller's facing. The
 * handler table is filled in Start, so UpdateJump relies on Start having run, and mech death
 * resets the phase to ReadyJump.
 */
using UnityEngine;

public class JumpController : MechMonoBehaviour {
	/// <summary>
	/// The order matters: Jump advances ReadyJump and ReadyDouble by adding 1, and COUNT sets the
	/// size of the handler table.
	/// </summary>
	public enum JumpPhase
	{
		ReadyJump,
		Jumped,
		inTheAir,
		wallJumped,
		ReadyDouble,
		DoubleJumped,

		COUNT
	}
	public float wallJumpForceXRatio = 0.5f;
	public float wallJumpForceYRatio = 1.3f;
	public float jumpForce = 50;
	public float jumpDrag = 0.9f;

	public JumpPhase jumpPhase;
	public bool wallIsRight;
	public LayerMask rayCastWallLayers;

	
	MechSoundsManager.Sound _jumpSound;
	MechSoundsManager.Sound _wallJumpSound;
	MechSoundsManager.Sound _doubleJumpSound;
	MoveController _moveController;
	public bool stopDirChange;
	MechSoundsManager.Sound jumpSound{
		get{
			if(_jumpSound == null) {
				_jumpSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_jump, false);
			}	
			return _jumpSound;
		}
	}

	MechSoundsManager.Sound wallJumpSound{
		get{
			if(_wallJumpSound == null) {
				_wallJumpSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_wall_jump, false);
			}	
			return _wallJumpSound;
		}
	}

	MechSoundsManager.Sound doubleJumpSound{
		get{
			if(_doubleJumpSound == null) {
				_doubleJumpSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_double_jump, false);
			}	
			return _doubleJumpSound;
		}
	}
	
	private bool _jumpEnabled = true;
	public bool jumpEnabled{
		get{
			return _jumpEnabled;
		}
		set{
			_jumpEnabled = value;
		}
	}

	/// <summary>
	/// Holds one handler per phase, indexed by the enum value and filled in Start.
	/// </summary>
	jumpUpdate[] jumpUpdates = new jumpUpdate[(int)JumpPhase.COUNT];

	[System.Serializable]
	delegate void jumpUpdate(float v);
		
	// Use this for initialization
	void Start () {
		jumpUpdates[(int)JumpPhase.ReadyJump] = ReadyJumpUpdate;
		jumpUpdates[(int)JumpPhase.Jumped] = JumpedUpdate;
		jumpUpdates[(int)JumpPhase.inTheAir] = inTheAirUpdate;
		jumpUpdates[(int)JumpPhase.wallJumped] = wallJumpedUpdate;
		jumpUpdates[(int)JumpPhase.ReadyDouble] = ReadyDoubleUpdate;
		jumpUpdates[(int)JumpPhase.DoubleJumped] = DoubleJumpedUpdate;

		mechController.OnDeathEvent += new MechController.onDeath(OnDeath);
		_moveController = mechController.moveController;
	}

	void OnDeath(){
		jumpPhase = JumpPhase.ReadyJump;
	}

	public bool verticalReleased = true;

	public void UpdateJump(float vAxis){
		if(!jumpEnabled)
			return;

		// Once verticalReleased has been cleared, any nonzero axis counts as 0 until the axis
		// reads exactly 0, which re-arms it. This way a held input cannot start another jump.
		if(!verticalReleased && (vAxis != 0))
			vAxis = 0;
		else if(!verticalReleased && vAxis == 0) 
			verticalReleased = true;

		// stopDirChange, which WallJump sets, stays on until the mech is grounded or in the fall
		// state.
		if(stopDirChange){
			if(mechController.isGrounded() || mechController.moveController.mechState == MoveController.State.fall)
				stopDirChange = false;
		}
		jumpUpdates[(int)jumpPhase](vAxis);
	}

	public void Jump(){ 
		SteamManager.Instance.StatsAndAchievements.jump_count++;
		SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
		// This only raises vertical speed and never lowers it. With jumpForce 50,
		// moveSpeedOffsetAbs 10 and vy 5, vy becomes 40; if vy is already 50 or more, it is kept.
		if(rigidbody.velocity.y < jumpForce){
			rigidbody.velocity = new Vector3(rigidbody.velocity.x, jumpForce - _moveController.moveSpeedOffsetAbs,0 );
		}

		// ReadyJump becomes Jumped and ReadyDouble becomes DoubleJumped; a call from any other
		// phase leaves the phase unchanged.
		if(jumpPhase == JumpPhase.ReadyDouble || jumpPhase == JumpPhase.ReadyJump)
			jumpPhase += 1;
	}

	public void WallJump(){ 
		SteamManager.Instance.StatsAndAchievements.jump_count++;
		SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
		// Pushes the mech away from the wall. With the default ratios, moveSpeed 20 and the wall
		// on the right, the velocity becomes (-10, 65).
		rigidbody.velocity = new Vector3((wallIsRight ? -_moveController.moveSpeed  : _moveController.moveSpeed) * wallJumpForceXRatio, jumpForce * wallJumpForceYRatio,0);
		_moveController.isRight = !_moveController.isRight;
		jumpPhase = JumpPhase.wallJumped;
		mechController.mechAnimator.SetTrigger("DoubleJump");
		mechController.AnimatorDoubleJumpLast = true;
		stopDirChange = true;
		wallJumpSound.Play(true);
	}

	void ReadyJumpUpdate(float v){
		if(v > 0){
			if(_moveController.mechState == MoveController.State.wall)
				WallJump();
			else
				Jump();
		}
	}

	/// <summary>
	/// If the mech has left the ground, the jump took effect. If it is still grounded with vy under
	/// 0.5, the jump is dropped and the mech can jump again.
	/// </summary>
	void JumpedUpdate(float v){
		if(!mechController.isGrounded())
		{
			jumpSound.Play(true);
			jumpPhase = JumpPhase.inTheAir;
		}
		else if(rigidbody.velocity.y < 0.5f )
			jumpPhase = JumpPhase.ReadyJump;

		
	}
	
	/// <summary>
	/// The axis must return to 0 before a double jump is armed, so the press that started the jump
	/// cannot also trigger a double jump.
	/// </summary>
	void inTheAirUpdate(float v){
		if(mechController.isGrounded())
			jumpPhase = JumpPhase.ReadyJump;
		else if(v == 0)
			jumpPhase = JumpPhase.ReadyDouble;
	}

	/// <summary>
	/// A wall jump grants no double jump: leaving the wall goes straight to DoubleJumped, where
	/// only landing or another wall jump has any effect.
	/// </summary>
	void wallJumpedUpdate(float v){
		if(_moveController.mechState != MoveController.State.wall)
			jumpPhase = JumpPhase.DoubleJumped;
			
		
	}


	void ReadyDoubleUpdate(float v){
		if(mechController.isGrounded())
			jumpPhase = JumpPhase.ReadyJump;
		else if(v > 0){
			if(_moveController.mechState == MoveController.State.wall)
				WallJump();
			else{
				if(rigidbody.velocity.y < jumpForce)
				{
					// Skips the boost when a wall lies close ahead in the facing direction. The
					// probe length grows with horizontal speed (vx 20 gives 3 units), and speeds
					// under 1 skip the probe entirely.
					if(Mathf.Abs(rigidbody.velocity.x) < 1 || !Physics.Raycast(new Ray(transform.position, _moveController.isRight?transform.right : -transform.right), Mathf.Abs(rigidbody.velocity.x) * 0.15f, rayCastWallLayers)){
						SteamManager.Instance.StatsAndAchievements.jump_count++;
						SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
						rigidbody.velocity = new Vector3(rigidbody.velocity.x, jumpForce, 0);
						
						mechController.mechAnimator.SetTrigger("DoubleJump");
						mechController.AnimatorDoubleJumpLast = true;
						doubleJumpSound.Play(true);
					}
				}
				// The double jump is used up even when the boost was skipped.
				jumpPhase = JumpPhase.DoubleJumped;
			}
		}
	}

	void DoubleJumpedUpdate(float v){
		if(mechController.isGrounded())
			jumpPhase = JumpPhase.ReadyJump;
		else if(v > 0 && _moveController.mechState == MoveController.State.wall)
			WallJump();
	}

}
