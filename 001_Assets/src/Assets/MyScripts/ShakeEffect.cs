/*
 * Applies a screen shake to the camera image, either to the full screen or inside a circle, driven
 * by a shakeOptions object. Start publishes the instance in a static field, and the static
 * StartShake and StopShake calls act on that field. OnEnable checks platform and shader support,
 * then builds the material that ResetMaterial picks from isCircle. Each rendered frame goes
 * through RenderCircle or RenderScreen, and then the ping-pong timers that drive the offset
 * advance. When a positive shakeTime is set, the ShakeForTimeCo countdown disables the component.
 */
using UnityEngine;
using System.Collections;

public class ShakeEffect : MonoBehaviour {
	
	/// <summary>
	/// Set in Start. Calling StartShake or StopShake before any instance has run Start throws
	/// NullReferenceException.
	/// </summary>
	public static ShakeEffect shakeEffect;
	public bool activeStart;
	/// <summary>
	/// Settings for one shake. speed holds the half-period of the back-and-forth motion in seconds,
	/// so the positional constructor takes its inverse: HSpeed 100 is stored as 0.01. A shakeTime
	/// of zero or less means no automatic stop.
	/// </summary>
	[System.Serializable]
	public class shakeOptions
	{
		public bool isCircle;
		public GameObject circleTarget;
		public bool useCurve;
		public AnimationCurve intensityCurve;
		public Vector2 shakeOffSet = new Vector2(0.006f, 0.006f);
		public Vector2 speed = new Vector2(0.01f, 0.01f);
		public float intensity = 1f;
		public Vector2 center = new Vector2(0.5f, 0.5f);
		public float radius = 0.2f;
		public bool blurEffect = true;
		public float blurAmount = 0.4f;
		public float curveFrequency = 1f;
		public float shakeTime = -1f;

		public shakeOptions()
		{
		}

		/// <summary>
		/// Passes 1/speed so the constructor's inversion restores the value: speed.x 0.01 goes in
		/// as 100 and is stored as 0.01 again. intensityCurve and circleTarget are shared
		/// references, not copies.
		/// </summary>
		public shakeOptions(shakeOptions other)
			: this(other.shakeTime, other.shakeOffSet.x, other.shakeOffSet.y, 1f / other.speed.x, 1f / other.speed.y, other.intensity, other.isCircle, other.center.x, other.center.y, other.radius, other.circleTarget, other.blurEffect, other.blurAmount, other.useCurve, other.intensityCurve, other.curveFrequency)
		{
		}

		public shakeOptions(float shakeTime, float shakeOffsetH = 0.006f, float shakeOffsetV = 0.006f, float HSpeed = 100f, float VSpeed = 100f, float intensity = 1f, bool isCircle = false, float circleX = 0.5f, float circleY = 0.5f, float circleRadius = 0.2f, GameObject circleTarget = null, bool blurActive = true, float blurAmount = 0.4f
                            , bool useCurve = false, AnimationCurve intensityCurve = null, float curveFrequency = 1f)
        {
			shakeOffSet = new Vector2 (shakeOffsetH, shakeOffsetV);
			speed = new Vector2 (1f / HSpeed, 1f / VSpeed);
			this.intensity = intensity;
			this.isCircle = isCircle;
			center = new Vector2 (circleX, circleY);
			radius = circleRadius;
			this.circleTarget = circleTarget;
			blurEffect = blurActive;
			this.blurAmount = blurAmount;
            this.useCurve = useCurve;
            this.intensityCurve = intensityCurve;
            this.curveFrequency = curveFrequency;
            this.shakeTime = shakeTime;
		}

		/// <summary>
		/// Returns a new instance on each read, so chained setters on it never alter other callers'
		/// options.
		/// </summary>
		public static shakeOptions standardShake {
			get {
				return new shakeOptions();
			}
		}

		public static shakeOptions heavyShake
        {
            get
            {
                return new ShakeEffect.shakeOptions(-1, 1f, 1f, 100f, 100f, 0.006f, false, 0.5f, 0.5f, 0.2f, null, true, 0.4f, false, null);

            }
		}

        //SETTERS
        public shakeOptions setOffset(Vector2 offset)
        {
            // Every setter changes this instance and returns it, so calls chain, as in
            // shakeOptions.standardShake.setTime(2f).setIntensity(0.5f).
            this.shakeOffSet = offset;
            return this;
        }
        public shakeOptions setHOffset(float offset)
        {
            this.shakeOffSet = new Vector2(offset, this.shakeOffSet.y);
            return this;
        }
        public shakeOptions setVOffset(float offset)
        {
            this.shakeOffSet = new Vector2(this.shakeOffSet.x, offset);
            return this;
        }
        public shakeOptions setSpeed(Vector2 speed)
        {
            // Unlike the constructor, the speed setters store the value as given, so they take
            // seconds (0.01), not the inverted form (100).
            this.speed = speed;
            return this;
        }

        public shakeOptions setHSpeed(float speed)
        {
            this.speed = new Vector2(speed, this.speed.y);
            return this;
        }
        public shakeOptions setVSpeed(float speed)
        {
            this.speed = new Vector2(this.speed.x, speed);
            return this;
        }
        public shakeOptions setIntensity(float intensity)
        {
            this.intensity = intensity;
            return this;
        }
        public shakeOptions setIsCircle(bool isCircle)
        {
            this.isCircle = isCircle;
            return this;
        }
        public shakeOptions setCircleCenter(Vector2 center)
        {
            this.center = center;
            return this;
        }
        public shakeOptions setCircleRadius(float radius)
        {
            this.radius = radius;
            return this;
        }
        public shakeOptions setCircleTarget(GameObject target)
        {
            this.circleTarget = target;
            return this;
        }
        public shakeOptions setBlur(bool blurActive)
        {
            this.blurEffect = blurActive;
            return this;
        }
        public shakeOptions setBlurAmount(float blurAmount)
        {
            this.blurAmount = blurAmount;
            return this;
        }
        public shakeOptions setUseCurve(bool useCurve)
        {
            this.useCurve = useCurve;
            return this;
        }
        public shakeOptions setCurve(AnimationCurve curve)
        {
            this.intensityCurve = curve;
            return this;
        }
        public shakeOptions setCurveFrequency(float frequency)
        {
            this.curveFrequency = frequency;
            return this;
        }
        public shakeOptions setTime(float time)
        {
            // A positive time makes StartShakeInternal stop the shake after that many seconds.
            this.shakeTime = time;
            return this;
        }
}
	
	/// <summary>
	/// Direction flags for the horizontal and vertical ping-pong timers held in currentTime.
	/// </summary>
	bool backH = false;
	bool backV = false;
	Vector2 currentTime = Vector2.zero;
    /// <summary>
    /// Runs from 0 up to curveFrequency and then wraps, and it advances only while useCurve is set.
    /// </summary>
    float currentCurveTime = 0;

	/// <summary>
	/// Seconds left before ShakeForTimeCo disables the component.
	/// </summary>
	float stopShakeTime;
	
	[SerializeField]
	shakeOptions _options = new shakeOptions();
	
	bool init = false;
	
	/// <summary>
	/// Holds the previous frame's output for the blur trail. It matches the camera's pixel size and
	/// is rebuilt when that size changes.
	/// </summary>
	RenderTexture accumTexture;

	Camera refCam;
	
	[SerializeField]
	[HideInInspector]
	Shader ScreenShakeShader;
	
	[SerializeField]
	[HideInInspector]
	Shader CircleShakeShader;
	
	Material shakeMaterial;
	
	#region STATIC METHODS


	public static void StartShake(ShakeEffect.shakeOptions options = null)
	{
		// Options are replaced only when given, so StartShake() reuses the current settings.
		if (options != null) {
			shakeEffect.options = options;
		}
		shakeEffect.StartShakeInternal ();				
	}
	
	public static void StopShake()
	{
		shakeEffect.enabled = false;
	}
	
	#endregion
	
	
	public shakeOptions options
	{
		get
		{
			return _options;
		}
		set
		{
			// Assigning new options also swaps the material to whichever shader, circle or screen,
			// the new options ask for.
			_options = value;
			ResetMaterial();
		}
		
	}
	
	/// <summary>
	/// OnEnable has already run and built the material. With activeStart false, the component stays
	/// off until StartShake enables it.
	/// </summary>
	void Start()
	{
		shakeEffect = this;
		refCam = GetComponent<Camera>();
        enabled = activeStart;
        if (activeStart)
        {
            StartShake();
        }
	}
	
	void OnEnable()
	{
		// Each check disables the component and returns, so ResetMaterial runs only once every
		// check passes.
		if (!SystemInfo.supportsImageEffects) 
		{
			Debug.LogWarning("ShakeEffect : Image effects is not supported on this platform! Disabling.");
			enabled = false;
			return;
		}
		
		if (!SystemInfo.supportsRenderTextures) 
		{
			Debug.LogWarning("ShakeEffect : RenderTextures is not supported on this platform! Disabling.");
			enabled = false;
			return;
		}
		
		if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)) 
		{
			Debug.LogWarning("ShakeEffect : RenderTextureFormat.ARGB32 is not supported on this platform! Disabling.");
			enabled = false;
			return;
		}
		
		if(ScreenShakeShader == null)
		{
			Debug.LogWarning("ShakeEffect : ScreenShakeShader not found! Disabling.");
			enabled = false;
			return;
		}
		
		if(CircleShakeShader == null)
		{
			Debug.LogWarning("ShakeEffect : CircleShakeShader not found! Disabling.");
			enabled = false;
			return;
		}
		
		
		if(!ScreenShakeShader.isSupported)
		{
			Debug.LogWarning("ShakeEffect : ScreenShakeShader is not supported on this platform! Disabling.");
			enabled = false;
			return;
		}

		if(!CircleShakeShader.isSupported)
		{
			Debug.LogWarning("ShakeEffect : CircleShakeShader is not supported on this platform! Disabling.");
			enabled = false;
			return;
		}
		
		ResetMaterial();
	}
	
	/// <summary>
	/// Frees the material and the accumulation texture. OnEnable builds a new material when the
	/// component is turned back on.
	/// </summary>
	void OnDisable()
	{
		if(shakeMaterial != null)
		{
			DestroyImmediate(shakeMaterial);
			shakeMaterial = null;
		}
		
		DestroyImmediate(accumTexture);
	}

	/// <summary>
	/// Shakes only inside a circle around options.center. When circleTarget is set, its viewport
	/// position is written into center on every frame.
	/// </summary>
	void RenderCircle (RenderTexture source, RenderTexture destination)
	{
		//GET OVER VIEWPORT SPACE
		if (options.circleTarget != null) {
			Vector3 viewportPoint = refCam.WorldToViewportPoint(options.circleTarget.transform.position);
			options.center = new Vector2(viewportPoint.x, viewportPoint.y);
		}

		// Copies the frame unchanged when the circle lies wholly outside the viewport; center.x
		// 1.3 with radius 0.2 gives 1.1 > 1.
		if (options.center.x + options.radius < 0 || options.center.x - options.radius > 1 || options.center.y + options.radius < 0 || options.center.y - options.radius > 1)
		{
			Graphics.Blit (source, destination);
			return;
		}

		if ( options.blurEffect ) {	
			// A new accumulation texture is filled with the current frame, so the first blend
			// mixes with a full image.
			if(accumTexture == null || accumTexture.width != refCam.pixelWidth || accumTexture.height != refCam.pixelHeight)
			{
				DestroyImmediate(accumTexture);
				accumTexture = new RenderTexture( (int)refCam.pixelWidth, (int)refCam.pixelHeight, 0);
				accumTexture.hideFlags = HideFlags.HideAndDontSave;
				Graphics.Blit (source, accumTexture);
			}
			
			// Clamps the value in the options object itself, so blurAmount 0.4 sends _AccumOrig
			// 0.6.
			options.blurAmount = Mathf.Clamp( options.blurAmount, 0.0f, 0.92f);

			shakeMaterial.SetTexture ("_MainTex", source);
			shakeMaterial.SetTexture ("_BlurTex", accumTexture);
			shakeMaterial.SetFloat("_AccumOrig", 1.0f - options.blurAmount);

            if (options.useCurve)
            {
                // The curve input runs from 0 to about 1 as currentCurveTime goes from 0 to
                // curveFrequency. With frequency 2 and time 1, the curve is evaluated at 0.5.
                shakeMaterial.SetFloat("_Intensity", options.intensityCurve.Evaluate(currentCurveTime / options.curveFrequency) * options.intensity);
            }
            else
            {
                shakeMaterial.SetFloat("_Intensity", options.intensity);
            }
			// currentTime / speed swings roughly between -1 and 1, so the offset swings between
			// about -shakeOffSet and +shakeOffSet.
			shakeMaterial.SetVector ("_ShakeOffset", new Vector2(options.shakeOffSet.x * (currentTime.x / options.speed.x), options.shakeOffSet.y * (currentTime.y / options.speed.y) ) );
			shakeMaterial.SetVector("_CenterRadius", new Vector3(options.center.x, options.center.y, options.radius));

			// Rendering into accumTexture and then copying it out keeps this frame's result as the
			// next frame's _BlurTex.
			Graphics.Blit(source, accumTexture, shakeMaterial);
			Graphics.Blit(accumTexture, destination);			
		}
		else
		{
			shakeMaterial.SetVector ("_ShakeOffset", new Vector2(options.shakeOffSet.x * (currentTime.x / options.speed.x), options.shakeOffSet.y * (currentTime.y / options.speed.y) ) );
			// In this branch the center's y is passed as 1 - y.
			shakeMaterial.SetVector("_CenterRadius", new Vector3(options.center.x, 1f - options.center.y, options.radius));
			if (options.useCurve)
            {
                shakeMaterial.SetFloat("_Intensity", options.intensityCurve.Evaluate(currentCurveTime / options.curveFrequency)*options.intensity);
            }
            else
            {
                shakeMaterial.SetFloat("_Intensity", options.intensity);
            }
			Graphics.Blit(source, destination, shakeMaterial);
		}
	}

	/// <summary>
	/// Full-screen shake. With blur on, accumTexture is used as _MainTex and the result is written
	/// back into it for the next frame.
	/// </summary>
	void RenderScreen(RenderTexture source, RenderTexture destination)
	{
		if ( options.blurEffect ) {	
			if(accumTexture == null || accumTexture.width != refCam.pixelWidth || accumTexture.height != refCam.pixelHeight)
			{
				DestroyImmediate(accumTexture);
				accumTexture = new RenderTexture( (int)refCam.pixelWidth, (int)refCam.pixelHeight, 0);
				accumTexture.hideFlags = HideFlags.HideAndDontSave;
				Graphics.Blit (source, accumTexture);
			}
			
			options.blurAmount = Mathf.Clamp( options.blurAmount, 0.0f, 0.92f);

			shakeMaterial.SetTexture ("_MainTex", accumTexture);
			shakeMaterial.SetFloat("_AccumOrig", 1.0f - options.blurAmount);
            if (options.useCurve)
            {
                shakeMaterial.SetFloat("_Intensity", options.intensityCurve.Evaluate(currentCurveTime / options.curveFrequency) * options.intensity);
            }
            else
            {
                shakeMaterial.SetFloat("_Intensity", options.intensity);
            }
			shakeMaterial.SetVector ("_ShakeOffset", new Vector2(options.shakeOffSet.x * (currentTime.x / options.speed.x), options.shakeOffSet.y * (currentTime.y / options.speed.y) ) );

			Graphics.Blit(source, accumTexture, shakeMaterial);
			Graphics.Blit(accumTexture, destination);			
		}
		else
		{
			shakeMaterial.SetVector ("_ShakeOffset", new Vector2(options.shakeOffSet.x * (currentTime.x / options.speed.x), options.shakeOffSet.y * (currentTime.y / options.speed.y) ) );
            if (options.useCurve)
            {
                shakeMaterial.SetFloat("_Intensity", options.intensityCurve.Evaluate(currentCurveTime / options.curveFrequency) * options.intensity);
            }
            else
            {
                shakeMaterial.SetFloat("_Intensity", options.intensity);
            }
			Graphics.Blit(source, destination, shakeMaterial);
		}		
	}

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// Without a material the frame passes through and the timers do not advance.
		if (shakeMaterial == null)
		{
			Graphics.Blit (source, destination);
			return;
		}

		if (options.isCircle) 
		{
			RenderCircle(source, destination);
		}
		else
		{
			RenderScreen(source, destination);
		}

		// Ping-pong timer: with speed.x 0.01 and 0.016 s frames, currentTime.x runs 0, 0.016, 0,
		// -0.016, 0. Direction flips only after passing ±speed.x, so the offset can overshoot by
		// one frame's step.
		if (currentTime.x > options.speed.x) {
			backH = true;
		} else if (currentTime.x < -options.speed.x) {
			backH = false;
		}
		if (backH) {
			currentTime.x -= Time.deltaTime;
		} else {
			currentTime.x += Time.deltaTime;
		}
		if (currentTime.y > options.speed.y) {
			backV = true;
		} else if (currentTime.y < -options.speed.y) {
			backV = false;
		}
		if (backV) {
			currentTime.y -= Time.deltaTime;
		} else {
			currentTime.y += Time.deltaTime;
		}

        if (options.useCurve)
        {
            if (currentCurveTime < options.curveFrequency)
            {
                currentCurveTime += Time.deltaTime;
            }
            else
            {
                currentCurveTime = 0;
            }
        }

	}
	
	/// <summary>
	/// Enables the effect. A positive shakeTime restarts the countdown from the full time, while
	/// zero or less leaves the shake running until StopShake.
	/// </summary>
	public void StartShakeInternal()
	{
		this.enabled = true;
		if (options.shakeTime > 0f) {
			stopShakeTime = options.shakeTime;
			// The coroutine is started by name so that this call can cancel a countdown already
			// running.
			StopCoroutine("ShakeForTimeCo");
			StartCoroutine("ShakeForTimeCo");
		}
	}
	
	
	/// <summary>
	/// Creates a material only when there is none or its shader does not match isCircle, so
	/// repeated calls in the same mode keep the existing material.
	/// </summary>
	void ResetMaterial()
	{
		if (_options.isCircle) 
		{
			if (shakeMaterial == null || CircleShakeShader != shakeMaterial.shader) {
				
				shakeMaterial = new Material (CircleShakeShader);
				shakeMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
		}
		else
 		{
			if (shakeMaterial == null || ScreenShakeShader != shakeMaterial.shader) {
				
				shakeMaterial = new Material (ScreenShakeShader);
				shakeMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
		}
	}

	/// <summary>
	/// Counts stopShakeTime down by Time.deltaTime after each fixed update, then disables the
	/// component, which turns off OnRenderImage.
	/// </summary>
	IEnumerator ShakeForTimeCo ()
	{
		while (stopShakeTime>0)
        {
			yield return new WaitForFixedUpdate();
			stopShakeTime-= Time.deltaTime;
		}
		
		enabled = false;
		yield return 0;
	}
}
