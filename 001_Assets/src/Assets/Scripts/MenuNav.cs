/*
 * Base class for menus driven by MenuNavInput: subclasses override the virtual On* hooks and set
 * nbSelections. Turning activeInputs on subscribes every hook to the matching inputManager event,
 * and turning it off removes them. Writing currentSelectionID wraps the index around nbSelections,
 * then calls OnUnselected for the old item before OnSelected for the new one.
 */
using UnityEngine;

public class MenuNav : MonoBehaviour {



	public MenuNavInput	inputManager;

	[SerializeField] protected bool	debug;

	protected int	_currentSelectionID;
	/// <summary>
	/// The setter never stores the value itself; _OnSelectionChangeEvent wraps it and writes
	/// _currentSelectionID, so assigning the same index still fires unselect and then select.
	/// </summary>
	protected int	currentSelectionID
	{
		get{return _currentSelectionID;}
		set
		{
			_OnSelectionChangeEvent(value);
		}
	}
	protected int	nbSelections;

	private	bool _activeInputs;
	protected bool	activeInputs
	{
		get
		{
			return _activeInputs;
		}
		set
		{
			// Only a real change subscribes or unsubscribes, so setting true twice does not add
			// each hook a second time and make it fire twice per input.
			if (value != _activeInputs)
				if (value)
					EnableInputs();
				else
					DisableInputs();
			_activeInputs = value;
		}
	}

	// Events
	protected virtual void OnSelected(int itemID){}
	protected virtual void OnUnselected(int itemID){}
	protected virtual void OnValidation(MenuNavInput.inputType type){}
	protected virtual void OnNext(MenuNavInput.inputType type){}
	protected virtual void OnPrevious(MenuNavInput.inputType type){}
	protected virtual void OnBack(MenuNavInput.inputType type){}
	protected virtual void OnUp(MenuNavInput.inputType type){}
	protected virtual void OnDown(MenuNavInput.inputType type){}
	protected virtual void OnLeftShoulder(MenuNavInput.inputType type){}
	protected virtual void OnRightShoulder(MenuNavInput.inputType type){}
	protected virtual void OnJKey(MenuNavInput.inputType type){}
	protected virtual void OnOKey(MenuNavInput.inputType type){}
	protected virtual void OnKonamiCode(MenuNavInput.inputType type){}
	
	// private events processing
	private void _OnSelectionChangeEvent(int newSelectionID)
	{
		// Wraps anything past either end: with nbSelections 3, -1 or -5 becomes 2, and 3 or 7
		// becomes 0.
		if (newSelectionID < 0)
			newSelectionID = nbSelections-1;
		else if (newSelectionID >= nbSelections)
			newSelectionID = 0;
		// This fails only when nbSelections is 0 or less, e.g. -1 stays -1; the selection is then
		// left unchanged.
		if ((newSelectionID < nbSelections) && (newSelectionID >= 0))
		{
			_OnUnselectedEvent(_currentSelectionID);
			if (debug)
				Debug.Log(gameObject.name + "MenuNav: selection change: " + _currentSelectionID + " => " + newSelectionID);
			_currentSelectionID = newSelectionID;
			_OnSelectedEvent(newSelectionID);
		}
		else
			if (debug)
				Debug.Log(gameObject.name + "MenuNav: invalid selection: " + newSelectionID);
	}

	private void _OnSelectedEvent(int selectedID)
	{
		if(debug) Debug.Log(gameObject.name + "MenuNav: selected: " + selectedID);
		OnSelected(selectedID);
	}
	private void _OnUnselectedEvent(int unselectedID)
	{
		if(debug) Debug.Log(gameObject.name + "MenuNav: unselected: " + unselectedID);
		OnUnselected(unselectedID);
	}

	//private funcs
	private void EnableInputs()
	{
		inputManager.OnValidation		+= OnValidation;
		inputManager.OnNext				+= OnNext;
		inputManager.OnPrevious			+= OnPrevious;
		inputManager.OnBack				+= OnBack;
		inputManager.OnUp				+= OnUp;
		inputManager.OnDown				+= OnDown;
		inputManager.OnLeftShoulder		+= OnLeftShoulder;
		inputManager.OnRightShoulder	+= OnRightShoulder;
		inputManager.OnJKey				+= OnJKey;
		inputManager.OnOKey				+= OnOKey;
		inputManager.OnKonamiCode		+= OnKonamiCode;
	}
	private void DisableInputs()
	{
		inputManager.OnValidation		-= OnValidation;
		inputManager.OnNext				-= OnNext;
		inputManager.OnPrevious			-= OnPrevious;
		inputManager.OnBack				-= OnBack;
		inputManager.OnUp				-= OnUp;
		inputManager.OnDown				-= OnDown;
		inputManager.OnLeftShoulder		-= OnLeftShoulder;
		inputManager.OnRightShoulder	-= OnRightShoulder;
		inputManager.OnJKey				-= OnJKey;
		inputManager.OnOKey				-= OnOKey;
		inputManager.OnKonamiCode		-= OnKonamiCode;
	}
}
