/*
 * Turns keyboard, Xbox pad and THT arcade input into menu navigation events. Each public
 * InputHandler field checks one key or one axis direction and reports down, repeat and up. Awake
 * wires several handlers to each private _On*Event method, which logs when debug is set and raises
 * the matching public event, so a keyboard arrow, a stick and a pad can all drive OnNext. First
 * presses of up, down, next and previous also go to a sequence matcher that raises OnKonamiCode.
 * Update polls the handlers that Awake gathers by reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class MenuNavInput : MonoBehaviour {

	public delegate void inputEvent (inputType type);

	/// <summary>
	/// Only down, repeat and up are distinct values; kb, pressedDown, valid and BUTTON all equal
	/// down, so comparing against any of them matches a first press.
	/// </summary>
	public enum inputType
	{
		down,
		repeat,
		up,
		kb = down,
		pressedDown = down,
		valid = down,
		BUTTON = down,
	}
	public event inputEvent			OnValidation;
	public event inputEvent			OnNext;
	public event inputEvent			OnPrevious;
	public event inputEvent			OnBack;
	public event inputEvent			OnUp;
	public event inputEvent			OnDown;
	public event inputEvent			OnLeftShoulder;
	public event inputEvent			OnRightShoulder;
	public event inputEvent			OnJKey;
	public event inputEvent			OnOKey;
	public event inputEvent			OnKonamiCode;

	public	bool debug;

	// Keys handlers
	public InputHandler		enterKey		= new InputHandler(KeyCode.Return);
	public InputHandler		escapeKey		= new InputHandler(KeyCode.Escape);
	public InputHandler		EKey			= new InputHandler(KeyCode.E);
	public InputHandler		AKey			= new InputHandler(KeyCode.A);
	public InputHandler		QKey			= new InputHandler(KeyCode.Q);
	public InputHandler		JKey			= new InputHandler(KeyCode.J);
	public InputHandler		OKey			= new InputHandler(KeyCode.O);
	// Keyboard
	public InputHandler		keyboardUpArrow	 = new InputHandler("Keyboard Vertical", string.Empty, 			false);
	public InputHandler		keyboardDownArrow= new InputHandler("Keyboard Vertical", string.Empty, 			true );
	public InputHandler		keyboardLeftArrow= new InputHandler("Keyboard Horizontal", string.Empty, 		true );
	public InputHandler		keyboardRightArrow=new InputHandler("Keyboard Horizontal", string.Empty, 		false);
	// XBOX controller
	public InputHandler		xboxButtonA		 =new InputHandler("Xbox Button A",		"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxButtonB		 =new InputHandler("Xbox Button B", 	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxButtonY		 =new InputHandler("Xbox Button Y",		"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxButtonX		 =new InputHandler("Xbox Button X", 	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxButtonLB	 =new InputHandler("Xbox Button LB",	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxButtonRB	 =new InputHandler("Xbox Button RB", 	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxUpJoystick	 =new InputHandler("Xbox Vertical joystick",	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxDownJoystick =new InputHandler("Xbox Vertical joystick",	"Controller (XBOX 360 For Windows)",true );
	public InputHandler		xboxLeftJoystick =new InputHandler("Xbox Horizontal joystick", 	"Controller (XBOX 360 For Windows)",true );
	public InputHandler		xboxRightJoystick=new InputHandler("Xbox Horizontal joystick", 	"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxUpPad		 =new InputHandler("Xbox Vertical pad",		"Controller (XBOX 360 For Windows)",false);
	public InputHandler		xboxDownPad		 =new InputHandler("Xbox Vertical pad",		"Controller (XBOX 360 For Windows)",true );
	public InputHandler		xboxLeftPad		 =new InputHandler("Xbox Horizontal pad", 	"Controller (XBOX 360 For Windows)",true );
	public InputHandler		xboxRightPad	 =new InputHandler("Xbox Horizontal pad", 	"Controller (XBOX 360 For Windows)",false);
	// THT USB arcade box Joysticks
	public InputHandler		THTUsbUp		 = new InputHandler("THT USB Up",		 	"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbDown		 = new InputHandler("THT USB Down",		 	"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbLeft		 = new InputHandler("THT USB Left",		 	"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbRight		 = new InputHandler("THT USB Right",		"THT Arcade console 2P USB Player",false);
	// THT USB arcade box Buttons
	public InputHandler		THTUsbButton1	 = new InputHandler("THT USB Button 1",		"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbButton2	 = new InputHandler("THT USB Button 2",		"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbButton3	 = new InputHandler("THT USB Button 3",		"THT Arcade console 2P USB Player",false);
	public InputHandler		THTUsbButton4	 = new InputHandler("THT USB Button 4",		"THT Arcade console 2P USB Player",false);

	/// <summary>
	/// Edge detector for a single key or axis direction: inputPressed holds the check, released
	/// remembers the previous frame, and eventOnInput receives the result.
	/// </summary>
	public class InputHandler
	{
		private delegate bool inputPressedCheck();
		private inputPressedCheck inputPressed;

		public readonly string targetControllerName = string.Empty;

		public readonly string input = string.Empty;
		public bool released = true;

		public delegate void inputEvent (inputType t);
		public	inputEvent eventOnInput;

		/// <summary>
		/// The lambda reads the input field on each call. With invert true, a value below 0 counts
		/// as pressed, otherwise a value above 0 does; exactly 0 is never pressed.
		/// </summary>
		public InputHandler(string _input, string _targetControllerName, bool invert)
		{
			targetControllerName = _targetControllerName;
			input = _input;

			if (invert)
				inputPressed = () => (Input.GetAxis(input) < 0);
			else
				inputPressed = () => (Input.GetAxis(input) > 0);
		}

		/// <summary>
		/// Leaves input as an empty string; only the captured KeyCode is used.
		/// </summary>
		public InputHandler(KeyCode key)
		{
			targetControllerName = string.Empty;
			inputPressed = () => (Input.GetKey(key));
		}

		/// <summary>
		/// Call once per frame. A press reports down on its first frame and repeat on every later
		/// frame while held, and the first frame without it reports up. E.g. held for three frames
		/// gives down, repeat, repeat, then up. released changes even when no listener is attached.
		/// </summary>
		public void Update()
		{
			if(inputPressed())
			{
				if (released)
				{
					released = false;
					if (eventOnInput != null)
						eventOnInput(inputType.down);
				}
				else if (eventOnInput != null)
					eventOnInput(inputType.repeat);
			}
			else if (!released)
			{
				released = true;
				if (eventOnInput != null)
					eventOnInput(inputType.up);
			}
		}
	}

	private InputHandler[] inputHandlers;

	void _OnBackEvent(inputType t)
	{
		if (OnBack != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: Back Event " + t);
			OnBack(t);
		}
	}

	void _OnValidationEvent(inputType t)
	{
		if (OnValidation != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: Validate Event " + t);
			OnValidation(t);
		}
	}

	void _OnNextEvent(inputType t)
	{
		if (OnNext != null)
		{
			if (debug)
				Debug.Log(name + " MenuNavInput: Next Event " + t);
			OnNext(t);
		}
		// The sequence matcher gets only first presses, and gets them whether or not anything
		// listens to OnNext.
		if (t == inputType.down)
			_konami_AddInput(_konami_inputs.droite);
	}

	void _OnPreviousEvent(inputType t)
	{
		if (OnPrevious != null)
		{
			if (debug)
				Debug.Log(name + " MenuNavInput: Previous Event " + t);
			OnPrevious(t);
		}
		if (t == inputType.down)
			_konami_AddInput(_konami_inputs.gauche);
	}

	void _OnUpEvent(inputType t)
	{
		if (OnUp != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: Up Event " + t);
			OnUp(t);
		}
		if (t == inputType.down)
			_konami_AddInput(_konami_inputs.haut);
	}

	void _OnDownEvent(inputType t)
	{
		if (OnDown != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: Down Event " + t);
			OnDown(t);
		}
		if (t == inputType.down)
			_konami_AddInput(_konami_inputs.bas);
	}

	void _OnLeftShoulderEvent(inputType t)
	{
		if (OnLeftShoulder != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: LeftShoulder Event " + t);
			OnLeftShoulder(t);
		}
	}

	void _OnRightShoulderEvent(inputType t)
	{
		if (OnRightShoulder != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: RightShoulder Event " + t);
			OnRightShoulder(t);
		}
	}

	void _OnJKeyEvent(inputType t)
	{
		if (OnJKey != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: OnJKey Event " + t);
			OnJKey(t);
		}
	}

	void _OnOKeyEvent(inputType t)
	{
		if (OnOKey != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: OnOKey Event " + t);
			OnOKey(t);
		}
	}
	
	/// <summary>
	/// Steps of the sequence: _OnUpEvent adds haut, _OnDownEvent bas, _OnNextEvent droite and
	/// _OnPreviousEvent gauche.
	/// </summary>
	private enum _konami_inputs
	{
		haut,
		bas,
		droite,
		gauche
	}
	/// <summary>
	/// Holds the longest recent run of inputs that is still a prefix of _konami_validInputs.
	/// </summary>
	private List<_konami_inputs> _konami_lastInputs = new List<_konami_inputs>();
	/// <summary>
	/// Target sequence, read through the mappings above: up, up, down, down, previous, next,
	/// previous, next.
	/// </summary>
	private static List<_konami_inputs> _konami_validInputs = new List<_konami_inputs>(new _konami_inputs[]{
		_konami_inputs.haut,
		_konami_inputs.haut,
		_konami_inputs.bas,
		_konami_inputs.bas,
		_konami_inputs.gauche,
		_konami_inputs.droite,
		_konami_inputs.gauche,
		_konami_inputs.droite
	});

	private void _konami_AddInput(_konami_inputs input)
	{
		_konami_lastInputs.Add(input);
		// Drops inputs from the front until the history is a prefix of the target, and i = -1
		// restarts the scan at index 0 after each removal. E.g. with history haut, haut, another
		// haut mismatches bas at index 2; the first haut is removed, leaving haut, haut, which
		// matches. A wrong first step such as bas empties the list.
		for (int i =0 ; i<_konami_validInputs.Count ; i ++)
		{
			if (_konami_lastInputs.Count > i &&
			    _konami_lastInputs[i] != _konami_validInputs[i])
			{
				_konami_lastInputs.RemoveAt(0);
				i = -1;
			}
		}
		// A full match has reached the target length; clearing the history means the next code
		// must be entered from scratch.
		if (_konami_lastInputs.Count == _konami_validInputs.Count)
		{
			_konami_lastInputs.Clear();
			_OnKonamiCode(inputType.down);
		}
	}
	void _OnKonamiCode(inputType t)
	{
		if (OnKonamiCode != null)
		{
			if (debug)
				Debug.Log("MenuNavInput: OnKonamiCode Event " + t);
			OnKonamiCode(t);
		}
		// This log runs on every match, even with debug off.
		Debug.Log("KONAMI !");
	}

	// EVENTS
	void Awake () {
		// EVENTS
		enterKey.eventOnInput		+= _OnValidationEvent;
		xboxButtonA.eventOnInput	+= _OnValidationEvent;
		THTUsbButton1.eventOnInput	+= _OnValidationEvent;

		// Several handlers share one _On*Event method, so Escape, Xbox B and THT button 2 all
		// raise OnBack. THTUsbButton4 is wired to no event.
		escapeKey.eventOnInput 		+= _OnBackEvent;
		xboxButtonB.eventOnInput	+= _OnBackEvent;
		THTUsbButton2.eventOnInput	+= _OnBackEvent;

		keyboardRightArrow.eventOnInput	+= _OnNextEvent;
		xboxRightJoystick.eventOnInput	+= _OnNextEvent;
		xboxRightPad.eventOnInput		+= _OnNextEvent;
		THTUsbRight.eventOnInput		+= _OnNextEvent;

		keyboardLeftArrow.eventOnInput	+= _OnPreviousEvent;
		xboxLeftJoystick.eventOnInput	+= _OnPreviousEvent;
		xboxLeftPad.eventOnInput		+= _OnPreviousEvent;
		THTUsbLeft.eventOnInput			+= _OnPreviousEvent;

		keyboardUpArrow.eventOnInput	+= _OnUpEvent;
		xboxUpJoystick.eventOnInput		+= _OnUpEvent;
		xboxUpPad.eventOnInput			+= _OnUpEvent;
		THTUsbUp.eventOnInput			+= _OnUpEvent;

		keyboardDownArrow.eventOnInput	+= _OnDownEvent;
		xboxDownJoystick.eventOnInput	+= _OnDownEvent;
		xboxDownPad.eventOnInput		+= _OnDownEvent;
		THTUsbDown.eventOnInput			+= _OnDownEvent;

		QKey.eventOnInput				+= _OnLeftShoulderEvent;
		AKey.eventOnInput				+= _OnLeftShoulderEvent;
		xboxButtonLB.eventOnInput		+= _OnLeftShoulderEvent;

		EKey.eventOnInput				+= _OnRightShoulderEvent;
		xboxButtonRB.eventOnInput		+= _OnRightShoulderEvent;

		JKey.eventOnInput				+= _OnJKeyEvent;
		xboxButtonY.eventOnInput		+= _OnJKeyEvent;

		OKey.eventOnInput				+= _OnOKeyEvent;
		xboxButtonX.eventOnInput		+= _OnOKeyEvent;
		THTUsbButton3.eventOnInput		+= _OnOKeyEvent;

		// Objects casting
		inputHandlers = typeof(MenuNavInput).GetFields(BindingFlags.Public | BindingFlags.Instance)
			.Where(field => field.FieldType == typeof(InputHandler))
			.Select(field => field.GetValue(this) as InputHandler).ToArray();
	}
	/// <summary>
	/// Polls every public InputHandler field found by reflection in Awake, so a newly added public
	/// handler field is picked up without changing this loop. Handlers named for the THT controller
	/// are skipped.
	/// </summary>
	void Update () {
		for (int i =0; i<inputHandlers.Length ; i++)
			if (inputHandlers[i].targetControllerName != "THT Arcade console 2P USB Player")
				inputHandlers[i].Update();
	}

	/// <summary>
	/// Returns the THT controller name if any connected joystick reports it, otherwise the Xbox
	/// name, otherwise an empty string. THT wins whatever the joystick order.
	/// </summary>
	public string GetControllerName () {
		string[] controllerNames = Input.GetJoystickNames();
		foreach (string name in controllerNames)
			if (name == "THT Arcade console 2P USB Player")
				return name;
		foreach (string name in controllerNames)
			if (name == "Controller (XBOX 360 For Windows)")
				return name;
		return string.Empty;
	}
}
