/*
 * Runs the end-of-level screen. When enabled, it works out the world and level from the loaded
 * scene and saves the best TV counts and unlocks. It then pops the screen and, once the screen is
 * nearly open, counts big and mini TVs up in two parallel coroutines. The mini count flies one TV
 * sprite per tick through MiniTVGenerator. When the last one lands, or when there is nothing to
 * count, StartHappyParticles shows the star rank, fires particles and only then enables menu
 * input. Validation loads the next scene, the same scene or the level-select scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndLevelMenu : MenuNav {

	public MechController mechController;
	public ScreenPop screen;
	public ExtandBar newOutfitExtand;
	public ChangeSprite newOutfitSprite;
	/// <summary>
	/// Indexed by currentSelectionID in the order of endLevelSelections (next, retry, level
	/// selection); sprite frame 0 marks the selected entry and frame 1 the others.
	/// </summary>
	public ChangeSprite[] selectionsTextSprites;

	public AnimationCurve selectionScaleCurve;

	public float selectionEffectDuration = 0.5f;
	
	public ScoreBar bigTVBar;
	public ScoreBar miniTVBar;

	public TextMesh bigTvTextSprite;
	public TextMesh miniTvTextSprite;

	public TvCounterHUD bigTVHUDCount;
	public TvCounterHUD miniTVHUDCount;

	public Transform bigTVScoreDestination;
	public Transform miniTVScoreDestination;
	public Transform miniTVTarget;
	public MiniTVGenerator miniTVGenerator;

	public SpritePop star;
	public ChangeSprite starSprite;

	public SpritePop endLevelTextPop;
	public ChangeSprite scoreTextRankSprite;

	/// <summary>
	/// Seconds of fixed time between two counted TVs; the counters test with a strict greater-than,
	/// so each tick takes slightly more than this.
	/// </summary>
	public float bigTvCountSpeed = 0.5f;
	public float miniTvCountSpeed = 0.5f;

	private MechSoundsManager.Sound _bigTVSound;
	/// <summary>
	/// Each of these four sounds is created through MechSoundsManager on first use and cached, so
	/// it is added once per menu instance.
	/// </summary>
	private MechSoundsManager.Sound bigTVSound {
		get {
			if(_bigTVSound == null)
				_bigTVSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.end_level_big_count, false);
			return _bigTVSound;
		}
	}

	private MechSoundsManager.Sound _miniTVSound;
	private MechSoundsManager.Sound miniTVSound {
		get {
			if(_miniTVSound == null)
				_miniTVSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.end_level_mini_count, true);
			return _miniTVSound;
		}
	}

	private MechSoundsManager.Sound _preImpactSound;
	private MechSoundsManager.Sound preImpactSound {
		get {
			if(_preImpactSound == null)
				_preImpactSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.banner_start_out, false);
			return _preImpactSound;
		}
	}
	
	private MechSoundsManager.Sound _impactSound;
	private MechSoundsManager.Sound impactSound {
		get {
			if(_impactSound == null)
				_impactSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.canon_shot, false);
			return _impactSound;
		}
	}

	public ShakeEffect.shakeOptions shakeStarOptions;

	public ParticleEmitter[] particlesHappyEnd;

	/// <summary>
	/// Zero-based level inside its world and zero-based world, derived in Start from the build
	/// index.
	/// </summary>
	private int currentLevel;
	private int currentWorld;

	public float happyTime;
	public float fireworkPerSecond = 3f;

	/// <summary>
	/// Values are cast from currentSelectionID, so their order must match selectionsTextSprites.
	/// </summary>
	enum endLevelSelections
	{
		next,
		retry,
		levelSelection
	}

	/// <summary>
	/// Scenes are counted as 20 levels per world after one leading scene: build index 45 gives 44,
	/// then 24 with world 1, then level 4 in world 2.
	/// </summary>
	void Start(){
		currentLevel = Application.loadedLevel - 1;
		currentWorld = 0;
		while(currentLevel > 19)
		{
			currentLevel -= 20;
			currentWorld ++;
		}
	}

	void OnEnable () {
		// OnEnable runs before Start in Unity, so the level indices are computed here first;
		// SaveScore and the Next choice both depend on them.
		Start();

		SaveScore ();
		// The counts begin from the pop callback, which fires once the screen reaches 99% scale.
		screen.Pop(() =>{ 
			StartCoroutine(startBigTVCount());
			StartCoroutine(startMiniTVCount());
		});
		screen.gameObject.SetActive (true);
	
	}

	void OnDisable(){
		// Stopping coroutines ends counts, particles and selection pulses if the menu is hidden
		// mid-animation; input stays off until StartHappyParticles turns it on again.
		StopAllCoroutines ();
		activeInputs = false;
		screen.gameObject.SetActive (false);
	}

	protected override void OnValidation (MenuNavInput.inputType t){

		if (t != MenuNavInput.inputType.valid)
			return;

		endLevelSelections selected = (endLevelSelections)currentSelectionID;
		
		if (selected == endLevelSelections.next) {
			// Level 19 is the last of a world, so Next goes to a transition scene chosen by world,
			// and worlds past the third go to the end transition; other levels load the next build
			// index.
			if(currentLevel == 19)
			{
				if(currentWorld == 0)
					Application.LoadLevel("Transition 1 - 2");
				else if(currentWorld == 1)
					Application.LoadLevel("Transition 2 - 3");
				else if(currentWorld == 2)
					Application.LoadLevel("Transition 3 - 4");
				else 
					Application.LoadLevel("Transition End");
			}
			else
				Application.LoadLevel (Application.loadedLevel + 1);
		} else if (selected == endLevelSelections.retry) {
			Application.LoadLevel (Application.loadedLevel);
		} else if (selected == endLevelSelections.levelSelection) {
			Application.LoadLevel("MenuLevels");
		}
		
	}
		
	protected override void OnDown (MenuNavInput.inputType t){

		if (t != MenuNavInput.inputType.valid)
			return;
		
		currentSelectionID ++;
	}

	protected override void OnUp (MenuNavInput.inputType t){

		if (t != MenuNavInput.inputType.valid)
			return;
		
		currentSelectionID --;
	}

	protected override void OnBack (MenuNavInput.inputType t){

		if (t != MenuNavInput.inputType.valid)
			return;

	}
		
	
	protected override void OnSelected (int selected)
	{
		// The pulse is started by name so that OnUnselected can stop it with
		// StopCoroutine(string).
		selectionsTextSprites [selected].SetSprite (0);
		
		StartCoroutine ("SelectedEffect");
		
	}
	
	protected override void OnUnselected (int unselected)
	{
		selectionsTextSprites [unselected].SetSprite (1);
		
		// Scale is reset to 1 because an interrupted pulse would leave the sprite at whatever
		// scale the curve had reached.
		selectionsTextSprites [unselected].transform.localScale = new Vector3 (1, 1, 1);
		
		StopCoroutine ("SelectedEffect");
	}
	
	IEnumerator SelectedEffect ()
	{
		// The index is captured once, so a pulse keeps animating the entry it started on even if
		// the selection changes before it is stopped.
		int selectedItem = currentSelectionID;
		float currentTime = 0;
		float orignScale = selectionsTextSprites [selectedItem].transform.localScale.x;
		
		while (currentTime < selectionEffectDuration) {
			// Scales relative to the scale found at the start, following the curve over
			// selectionEffectDuration; the line after the loop restores that scale exactly.
			float scale = selectionScaleCurve.Evaluate (currentTime / selectionEffectDuration) * orignScale;
			selectionsTextSprites [selectedItem].transform.localScale = new Vector3 (scale, scale, scale);
			
			yield return new WaitForFixedUpdate ();
			
			currentTime += Time.deltaTime;
		}

		selectionsTextSprites [selectedItem].transform.localScale = new Vector3 (orignScale, orignScale, orignScale);
	}

	IEnumerator startMiniTVCount(){
		float currentTime = 0;
		int currentTVCount = 0;

		// Counts TVs that have landed, while currentTVCount counts TVs sent; the bar and text
		// follow landings, and the HUD follows sends.
		int tvCountgauge = 0;
	
		miniTvTextSprite.renderer.enabled = true;

		// Single-digit counts are padded with a leading space, so " 7/50" and "12/50" keep the
		// same width.
		miniTvTextSprite.text = " 0/50";

		while(currentTVCount < mechController.miniTVCount){

			currentTime += Time.fixedDeltaTime;
			if(currentTime > miniTvCountSpeed){
				currentTime = 0;
				currentTVCount++;
				// The callback runs when the flying TV arrives, so several TVs can be in the air
				// at once.
				miniTVGenerator.SendTV(miniTVTarget.position, ()=>{
					if(!miniTVSound.audioSource.isPlaying)
						miniTVSound.Play(true);
					// Fill is a fraction of 50: 20 landed TVs give 0.4.
					miniTVBar.currentFill = (++tvCountgauge) / 50f;
					if(tvCountgauge > 9)
						miniTvTextSprite.text = ""+tvCountgauge+"/50";
					else
						miniTvTextSprite.text = " "+tvCountgauge+"/50";
					
					// When the last TV lands, the loop sound stops and the rank, particles and
					// menu input start; this is the only path to them when at least one mini TV
					// was saved.
					if(tvCountgauge == mechController.miniTVCount)
					{
						miniTVSound.Stop();
						StartHappyParticles();
					}
				});
				// The HUD shows how many are left to send, counting down from the level total.
				if(mechController.miniTVCount - currentTVCount > 9)
					miniTVHUDCount.textSprite.text = ""+(mechController.miniTVCount - currentTVCount )+"/50";
				else
					miniTVHUDCount.textSprite.text = " "+(mechController.miniTVCount - currentTVCount )+"/50";
			}
			yield return new WaitForFixedUpdate();
		}

		// With no mini TVs no callback ever lands, so the happy ending is started directly.
		if(mechController.miniTVCount == 0)
			StartHappyParticles();

		yield return 0;
	}

	IEnumerator startBigTVCount(){
		float currentTime = 0;
		int currentTVCount = 0;

		bigTvTextSprite.renderer.enabled = true;

		bigTvTextSprite.text = "0/5";

		while(currentTVCount < mechController.bigTVCount){

			currentTime += Time.fixedDeltaTime;
			if(currentTime > bigTvCountSpeed){
				currentTime = 0;
				currentTVCount++;

				bigTVSound.Play(true);
				// Fill is a fraction of 5: 3 big TVs give 0.6. Unlike the mini count, everything
				// updates at the tick with no flying sprite, and this count does not gate the
				// menu.
				bigTVBar.currentFill = currentTVCount/5f;
				bigTvTextSprite.text = currentTVCount+"/5";
				bigTVHUDCount.textSprite.text = ""+(mechController.bigTVCount - currentTVCount )+"/5";
			}
			yield return new WaitForFixedUpdate();
		}

		

		yield return 0;
	}

	void SaveScore(){
		// The total is read before and after saving, so an outfit unlock is reported only in the
		// run that crosses a threshold.
		int oldBigTv = SavesLoader.data.totalBigTV;
		// currentLevel is -1 only for build index 0, which saves nothing.
		if(currentLevel > -1){
			// The last level of worlds 0 to 2 unlocks the next world and its first level, and any
			// other level unlocks the following level in the same world; either way the stored big
			// and mini counts are only ever raised.
			if(currentLevel == 19 && currentWorld < 3){
				SavesLoader.data.worldArray[currentWorld + 1].unlocked = true;
				SavesLoader.data.worldArray[currentWorld + 1].levelArray[0].unlocked = true;
				if(SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bigTVSaved < mechController.bigTVCount)
					SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bigTVSaved = mechController.bigTVCount;
				if(SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].miniTVSaved < mechController.miniTVCount)
					SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].miniTVSaved = mechController.miniTVCount;
			}
			else{
				SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel+1].unlocked = true;
				if(SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bigTVSaved < mechController.bigTVCount)
					SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].bigTVSaved = mechController.bigTVCount;
				if(SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].miniTVSaved < mechController.miniTVCount)
					SavesLoader.data.worldArray[currentWorld].levelArray[currentLevel].miniTVSaved = mechController.miniTVCount;
			}
			SavesLoader.Save();
		}
		int newBigTv = SavesLoader.data.totalBigTV;
		// Crossing 50, 100 or 150 big TVs in this run shows the new-outfit panel with sprite 0, 1
		// or 2 and sets the save flag; for example, old 48 and new 52 picks the first branch.
		if(oldBigTv < 50 && newBigTv >= 50)
		{
			Debug.Log("LAGOW UNLOCKED");
			newOutfitExtand.gameObject.SetActive(true);
			newOutfitExtand.DoExtand(null);
			newOutfitSprite.SetSprite(0);

			SavesLoader.data.newOutfit = true;
			SavesLoader.Save();
		}
		else if(oldBigTv < 100 && oldBigTv > 50 && newBigTv >= 100)
		{
			Debug.Log("BOB UNLOCKED");
			newOutfitExtand.gameObject.SetActive(true);
			newOutfitExtand.DoExtand(null);
			newOutfitSprite.SetSprite(1);

			SavesLoader.data.newOutfit = true;
			SavesLoader.Save();
		}
		else if(oldBigTv < 150 && oldBigTv > 100 && newBigTv >= 150) 
		{
			Debug.Log("IRON MAN UNLOCKED");
			newOutfitExtand.gameObject.SetActive(true);
			newOutfitExtand.DoExtand(null);
			newOutfitSprite.SetSprite(2);

			SavesLoader.data.newOutfit = true;
			SavesLoader.Save();
		}

		// Totals cover only unlocked levels of unlocked worlds and are handed to the stats object
		// with m_bStoreStats set so that they get stored.
		int miniTVTotal = 0;
		int bigTVTotal = 0;
		foreach(var world in SavesLoader.data.worldArray){
			if(world.unlocked){
				foreach(var level in world.levelArray){
					if(level.unlocked){
						miniTVTotal += level.miniTVSaved;
						bigTVTotal += level.bigTVSaved;
					}
				}
			}
		}
		SteamManager.Instance.StatsAndAchievements.mini_tv_count = miniTVTotal;
		SteamManager.Instance.StatsAndAchievements.big_tv_count = bigTVTotal;
		SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
	}

	void StartHappyParticles(){

		// Score is the mini TV count plus ten per big TV; below 50 the star is hidden.
		int score = 0;
		score += mechController.miniTVCount;
		score += mechController.bigTVCount * 10;
		int anim = -1;
		if(score >= 50){
			float scoreTmp = score;
			// The star frame rises by one per 25 points from 50: a score of 60 gives frame 0, and
			// 100 gives frame 2.
			while(scoreTmp >= 50){
				scoreTmp -= 25;
				anim++;
			}
			starSprite.renderer.enabled = true;
			starSprite.SetSprite(anim);
			// The lambda shares score, scoreTmp and anim with the method and reuses them once the
			// star lands.
			star.Pop(() => {
				ShakeEffect.StartShake(shakeStarOptions);
				StartCoroutine(HappyParticlesEffect());
				StartCoroutine(starSound()); 
				endLevelTextPop.Pop(()=>{ShakeEffect.StartShake(shakeStarOptions);});
				scoreTmp = score;
				anim = -1;
				// The rank text frame uses 12.5-point steps from 50: a score of 60 gives 0, and
				// 100 gives 4.
				while(scoreTmp >= 50){
					scoreTmp -= 12.5f;
					anim++;
				}
				scoreTextRankSprite.SetSprite(anim);
			});
		}
		else{
			starSprite.renderer.enabled = false;
		}
		// Menu input and the selection list are enabled here whether or not a star is shown,
		// starting on the first entry.
		activeInputs = true;

		nbSelections = selectionsTextSprites.Length;
		
		foreach(ChangeSprite sprite in selectionsTextSprites)
			sprite.spriteRenderer.enabled = true;

		currentSelectionID = 0;
		
		OnSelected (currentSelectionID);
	}

	private IEnumerator starSound()
	{
		preImpactSound.SetVolume(1f);
		impactSound.Play(true);
		yield break;
	}

	IEnumerator HappyParticlesEffect(){

		// fireworkDone is a budget that rises by one per firework and drains at fireworkPerSecond
		// per second, which keeps launches near that rate for happyTime seconds.
		float time = 0f;
		float fireworkDone = 0f;

		while(time < happyTime){
			if(fireworkDone <= fireworkPerSecond){
				// Random.Range with ints excludes the upper bound, so with a rate of 3 and nothing
				// spent it returns 0 to 3 and fires three times in four.
				int rand = Random.Range(0, 1+(int)(fireworkPerSecond - fireworkDone));
				
				if(rand > 0){
					rand = Random.Range(0, particlesHappyEnd.Length);
					// An emitter is started only when the first pick is idle and a second random
					// pick is also idle; the second one is started, and the firework is counted
					// either way.
					while(!particlesHappyEnd[rand].emit){
						rand = Random.Range(0, particlesHappyEnd.Length);
						if(!particlesHappyEnd[rand].emit){
							StartCoroutine(emitParticle(particlesHappyEnd[rand]));
							break;
						}
					}
					fireworkDone++;
				}
			}
			
			yield return new WaitForFixedUpdate();
			time += Time.fixedDeltaTime;
			fireworkDone -= Time.fixedDeltaTime * fireworkPerSecond;
		}
	}

	IEnumerator emitParticle(ParticleEmitter emitter){
		// Each emitter emits for one second, then stops.
		emitter.emit = true;
		yield return new WaitForSeconds(1);
		emitter.emit = false;
	}
	
}
