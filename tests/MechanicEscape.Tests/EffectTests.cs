using System;
using System.Linq;
using System.Reflection;
using Melretra.ImageEffect;
using Melretra.ImageEffect.StencilTools;
using UnityEngine;
using Xunit;

// E1 to E7: the screen effects on the main camera set their material's properties as the camera renders.
public class EffectTests : EngineTest
{
	/// <summary>
	/// Set on every OnCamera call; the stencil tests use it to tell the main camera from the one
	/// StencilBuffer adds.
	/// </summary>
	Camera cam;

	public EffectTests()
	{
		// The effects keep their shader, material and stencil event in statics: a fresh run starts without them.
		ForgetStatics(typeof(ShakeStencilEffect), "_myShader", "_shakeMaterial");
		ForgetStatics(typeof(WaveStencilEffect), "_myShader", "_waveMaterial");
		ForgetStatics(typeof(FakeHaloEffect), "m_Material");
		ForgetStatics(typeof(StencilBuffer), "stencilEvent", "stencilBuffer");
	}

	static void ForgetStatics(Type type, params string[] fields)
	{
		// SetValue on a null FieldInfo throws, so a renamed field fails every test here rather
		// than leaving a stale shader or material behind.
		foreach (string f in fields) type.GetField(f, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, null);
	}

	// Builds the main camera (orthographic, size 5, 1920x1080, at z -10) with the given effects, as a scene does.
	T OnCamera<T>(Action<T> setup = null) where T : Component
	{
		T effect = null;
		// Components are added inside the scene build, so they see the camera and its tag from
		// their first frame.
		EngineHost.BuildScene(() =>
		{
			cam = Add<Camera>("Main Camera");
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			effect = cam.gameObject.AddComponent<T>();
			if (setup != null) setup(effect);
		});
		// One frame runs so that Start and the first render have happened before the test looks at
		// the effect.
		EngineHost.Step();
		return effect;
	}

	static GameObject At(string name, float x, float y)
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0);
		return go;
	}

	// E1: StartShake moves _ShakeOffset frame by frame, _Intensity follows the curve, and the shake ends after its time.
	[Fact]
	public void ShakeMovesItsOffsetFollowsItsCurveAndEnds()
	{
		// The shake starts disabled; StartShake is what turns it on.
		ShakeEffect shake = OnCamera<ShakeEffect>(s => LevelScene.WithShaders(s));
		Assert.False(shake.enabled);
		// The shake lasts 0.2 s; the ten further frames must get past it.
		ShakeEffect.StartShake(new ShakeEffect.shakeOptions(0.2f, blurActive: false, useCurve: true, intensityCurve: AnimationCurve.Linear(0, 0, 1, 1), curveFrequency: 0.5f));
		EngineHost.Step();
		// The material is read once and checked again after later frames, so the effect has to
		// keep the same instance between renders.
		Material material = Graphics.lastBlitMaterial;
		Assert.Equal("Hidden/ScreenShake", material.shader.name);
		Vector4 first = material.GetVector("_ShakeOffset");
		EngineHost.Step();
		Assert.NotEqual(first, material.GetVector("_ShakeOffset"));
		// _Intensity comes from intensityCurve at the time the shake has run, not from a fixed
		// strength.
		Assert.Equal(0.04f, material.GetFloat("_Intensity"), 4);
		EngineHost.Step(10);
		Assert.False(shake.enabled);
	}

	// The circle shake centres on its target and leaves the picture alone when the target is off screen;
	// copied options (as Crusher copies its own) shake as much as the originals.
	[Fact]
	public void CircleShakeFollowsItsTargetAndCopiedOptionsShakeAlike()
	{
		OnCamera<ShakeEffect>(s => LevelScene.WithShaders(s));
		GameObject boss = At("boss", 0, 2.5f);
		ShakeEffect.StartShake(new ShakeEffect.shakeOptions(-1, isCircle: true, circleTarget: boss, blurActive: false));
		EngineHost.Step();
		Material circle = Graphics.lastBlitMaterial;
		Assert.Equal("Hidden/CircleShake", circle.shader.name);
		// Screen coordinates run 0..1 with y from the top: half height 5, so y 2.5 maps to 1 -
		// (0.5 + 2.5 / 10) = 0.25.
		Assert.Equal(new Vector4(0.5f, 0.25f, 0.2f, 0), circle.GetVector("_CenterRadius"));
		boss.transform.position = new Vector3(100, 0, 0);
		EngineHost.Step();
		// Off screen, nothing is blitted at all; the last blit material is null, not a material
		// with a zero offset.
		Assert.Null(Graphics.lastBlitMaterial);

		// Built with the copy constructor; its widest horizontal offset must match what a plain
		// shake with these options gives.
		ShakeEffect.StartShake(new ShakeEffect.shakeOptions(new ShakeEffect.shakeOptions(-1, blurActive: false)));
		float widest = 0;
		// Four frames are enough for the offset to reach its widest.
		for (int i = 0; i < 4; i++)
		{
			EngineHost.Step();
			widest = Mathf.Max(widest, Mathf.Abs(Graphics.lastBlitMaterial.GetVector("_ShakeOffset").x));
		}
		Assert.Equal(0.012f, widest, 4);
	}

	// E2: ShakeRoundEffect shakes around its target's place on screen for the given time.
	[Fact]
	public void ShakeRoundCentresOnItsTargetForItsTime()
	{
		GameObject target = At("target", 3.5f, -1);
		// Shader and target are set as the scene would set them; the effect stays disabled until
		// ShakeForTime.
		ShakeRoundEffect round = OnCamera<ShakeRoundEffect>(r => { r.shakeRoundShader = Shader.Find("Hidden/ShakeRound"); r.targetObject = target; });
		Assert.False(round.enabled);
		round.ShakeForTime(0.1f);
		EngineHost.Step();
		Material material = Graphics.lastBlitMaterial;
		// Half width is 5 * 16 / 9, so x 3.5 maps to 0.5 + 3.5 / (10 * 16 / 9); y -1 maps to 1 -
		// (0.5 - 0.1) = 0.6.
		Assert.Equal(new Vector4(0.5f + 3.5f / (10 * 16 / 9f), 0.6f, 0.2f, 0), material.GetVector("_CenterRadius"));
		// _Aspect is the camera's 1920 / 1080.
		Assert.Equal(16 / 9f, material.GetFloat("_Aspect"), 4);
		Vector4 first = material.GetVector("_ShakeOffset");
		EngineHost.Step();
		Assert.NotEqual(first, material.GetVector("_ShakeOffset"));
		// 0.1 s has passed by now, and the effect has switched itself off.
		EngineHost.Step(5);
		Assert.False(round.enabled);
	}

	// E3: FakeHaloEffect puts each halo's centre at its object's place on screen; a removed halo leaves the screen.
	[Fact]
	public void HalosFollowTheirObjects()
	{
		FakeHaloEffect halo = OnCamera<FakeHaloEffect>();
		GameObject tv = At("tv", 0, 2.5f), lamp = At("lamp", -4, 0);
		Assert.Equal(0, halo.SetHaloOnObject(tv));
		Assert.Equal(1, halo.SetHaloOnObject(lamp));
		Assert.Equal(2, halo.SetHaloOnObject(At("other", 0, 0)));
		// Three halos are the most it holds; a fourth is refused with -1 and takes no slot.
		Assert.Equal(-1, halo.SetHaloOnObject(At("one too many", 0, 0)));
		EngineHost.Step();
		Material material = Graphics.lastBlitMaterial;
		// Slot 0 (tv at y 2.5) becomes _CenterRadius1: 1-based in the shader, 0-based in the
		// returned index.
		Assert.Equal(new Vector4(0.5f, 0.25f, 0.2f, 0), material.GetVector("_CenterRadius1"));
		Assert.Equal(new Vector4(0.5f - 4 / (10 * 16 / 9f), 0.5f, 0.2f, 0), material.GetVector("_CenterRadius2"));
		Assert.Equal(0.5f, material.GetFloat("_Intensity1"));

		halo.RemoveHaloOnObject(tv);
		EngineHost.Step();
		// A removed halo keeps its radius but its centre moves to (-1, 2), outside the 0..1
		// screen.
		Assert.Equal(new Vector4(-1, 2, 0.2f, 0), material.GetVector("_CenterRadius1"));
	}

	// E4: ImageOverlayEffect blends its texture at its intensity with the pass of its blend mode.
	[Fact]
	public void OverlayBlendsItsTextureAtItsIntensity()
	{
		Texture2D scratches = new Texture2D(64, 64);
		// No extra frame is stepped here: OnCamera has already rendered once with these values.
		OnCamera<ImageOverlayEffect>(o => { o.overlayShader = Shader.Find("Hidden/ImageOverlay"); o.overlayTexture = scratches; o.intensity = 40; o.pass = ImageOverlayEffect.BlendMode.Add; });
		Material material = Graphics.lastBlitMaterial;
		Assert.Same(scratches, material.GetTexture("_OverlayTex"));
		Assert.Equal(40, material.GetFloat("_Intensity"));
		// The blend mode picks the shader pass: Add is pass 3.
		Assert.Equal(3, Graphics.lastBlitPass);
	}

	// Watches, from the stencil camera, what the stencil render sees.
	class StencilProbe : MonoBehaviour
	{
		public GameObject crate;
		public Transform boxMesh;
		public int layer, cullingMask;
		public Material material;
		public bool boxShown, intoBuffer;

		/// <summary>
		/// Runs just before the stencil camera renders, which is the only moment the swapped layer,
		/// material and mesh exist.
		/// </summary>
		void OnPreRender()
		{
			layer = crate.layer;
			material = crate.renderer.sharedMaterial;
			boxShown = boxMesh.gameObject.activeSelf;
			cullingMask = camera.cullingMask;
			// Compared by reference with the static buffer, so the stencil camera must draw into
			// that exact texture.
			intoBuffer = camera.targetTexture == StencilBuffer.stencilBuffer;
		}
	}

	// E5: during the stencil render its objects are on the stencil layer with the stencil material and the box
	// colliders' meshes show; afterwards everything is as it was.
	[Fact]
	public void StencilBufferRendersItsObjectsOnTheStencilLayerThenPutsThemBack()
	{
		Material paint = new Material(Shader.Find("Diffuse"));
		GameObject crate = null, wall = null;
		StencilBuffer buffer = OnCamera<StencilBuffer>(b =>
		{
			// 1 << 7 | 1 << 1 is 130: layers 7 and 1.
			b.listeningLayers = 1 << 7 | 1 << 1;
			crate = new GameObject("crate");
			crate.AddComponent<MeshRenderer>().sharedMaterial = paint;
			crate.AddComponent<StencilObject>().color = Color.red;
			wall = new GameObject("wall");
			wall.AddComponent<BoxCollider>().size = new Vector3(2, 4, 1);
			wall.AddComponent<StencilBoxCollider>();
		});
		// StencilBuffer adds one camera of its own; Single fails if it adds none or more than one.
		Camera stencilCamera = UnityEngine.Object.FindObjectsOfType<Camera>().Single(c => c != cam);
		StencilProbe probe = stencilCamera.gameObject.AddComponent<StencilProbe>();
		probe.crate = crate;
		// StencilBoxCollider gives the wall a child object holding a box mesh of the collider's
		// size.
		probe.boxMesh = wall.transform.GetChild(0);
		EngineHost.Step();

		Assert.Equal(7, probe.layer);
		Assert.Equal("Melretra/Stencil/stencilOpaque", probe.material.shader.name);
		Assert.Equal(Color.red, probe.material.GetColor("_Outline"));
		Assert.True(probe.boxShown);
		Assert.Equal(1 << 7 | 1 << 1, probe.cullingMask);
		Assert.True(probe.intoBuffer);
		// After the render the crate is back on layer 0 with its own material, and the box mesh is
		// hidden again.
		Assert.Equal(0, crate.layer);
		Assert.Same(paint, crate.renderer.sharedMaterial);
		Assert.False(probe.boxMesh.gameObject.activeSelf);
		// The buffer is as wide as the camera's 1920 pixels.
		Assert.Equal(1920, StencilBuffer.stencilBuffer.width);
	}

	// E6: ShakeStencilEffect shakes through this frame's stencil buffer, for the given time.
	[Fact]
	public void ShakeStencilUsesTheStencilBufferAndShakesForItsTime()
	{
		ShakeStencilEffect shake = null;
		OnCamera<StencilBuffer>(b => shake = b.gameObject.AddComponent<ShakeStencilEffect>());
		// Taken before ShakeForTime: the same material must later hold the stencil texture and a
		// new offset.
		Material material = Graphics.lastBlitMaterial;
		Vector4 first = material.GetVector("_ShakeOffset");
		shake.ShakeForTime(0.1f);
		EngineHost.Step();
		Assert.Equal("Hidden/ShakeBlurStencilEffect", material.shader.name);
		Assert.Same(StencilBuffer.stencilBuffer, material.GetTexture("_StencilTex"));
		Assert.NotEqual(first, material.GetVector("_ShakeOffset"));
		// Six frames take the 0.1 s shake past its end.
		EngineHost.Step(6);
		Assert.False(shake.enabled);
	}

	// E7: WaveStencilEffect waves through the stencil buffer, offset by how far the camera moved since its start.
	[Fact]
	public void WaveFollowsTheCameraThroughTheStencilBuffer()
	{
		Texture2D noise = new Texture2D(32, 32);
		OnCamera<StencilBuffer>(b => b.gameObject.AddComponent<WaveStencilEffect>().NoiseTexture = noise);
		// The camera moves after the effect's start, so the wave sees this as movement since then.
		cam.transform.position += new Vector3(5, 2.5f, 0);
		EngineHost.Step();
		Material material = Graphics.lastBlitMaterial;
		Assert.Equal("Hidden/WaveStencilEffect", material.shader.name);
		Assert.Same(noise, material.GetTexture("_NoiseTex"));
		Assert.Same(StencilBuffer.stencilBuffer, material.GetTexture("_StencilTex"));
		Assert.Equal(5, material.GetFloat("_Spread"));
		// The offset is the camera's move scaled by 1/50: 5 gives 0.1 and 2.5 gives 0.05.
		Assert.Equal(new Vector4(0.1f, 0.05f, 0, 0), material.GetVector("_OffSet"));
	}

	// Each effect that checks its shader turns itself off when the card does not support it (or it is missing), and
	// only then: the stencil shake stays on until its own shader is the unsupported one.
	[Fact]
	public void EffectsTurnThemselvesOffWithoutTheirOwnShader()
	{
		// These three, plus the ShakeRound shader that is never given, cover the shaders of
		// StencilBuffer, ShakeEffect, WaveStencilEffect and ShakeRoundEffect.
		foreach (string shader in new[] { "Hidden/CircleShake", "Hidden/WaveStencilEffect", "Melretra/Stencil/stencilOpaque" })
			Shader.unsupported.Add(shader);
		MonoBehaviour[] effects = null;
		ShakeRoundEffect round = null;
		ShakeStencilEffect stencilShake = null;
		OnCamera<StencilBuffer>(b =>
		{
			round = b.gameObject.AddComponent<ShakeRoundEffect>();
			stencilShake = b.gameObject.AddComponent<ShakeStencilEffect>();
			// ShakeRoundEffect gets no shader at all, so it checks a missing shader rather than an
			// unsupported one.
			effects = new MonoBehaviour[] { b, LevelScene.WithShaders(b.gameObject.AddComponent<ShakeEffect>()), b.gameObject.AddComponent<WaveStencilEffect>(), round };
		});
		// The round shake starts disabled; enabling it here is what makes it run its shader check.
		round.ShakeForTime(1);
		EngineHost.Step();
		Assert.All(effects, e => Assert.False(e.enabled, e.GetType().Name));
		// The stencil shake keeps running even though StencilBuffer has turned itself off.
		Assert.True(stencilShake.enabled);

		// The first stencil shake is switched off so that only the new one below can show the
		// result.
		stencilShake.enabled = false;
		Shader.unsupported.Add("Hidden/ShakeBlurStencilEffect");
		// Added after its shader is marked unsupported, so its check has to see that.
		stencilShake = cam.gameObject.AddComponent<ShakeStencilEffect>();
		EngineHost.Step();
		Assert.False(stencilShake.enabled);
	}
}
