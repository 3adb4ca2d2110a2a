/*
 * Switches between world maps. Each WorldMenu is one entry, and worldMenuBody slides so the chosen
 * world comes to the centre. Start takes the saved current level and splits it into a world and a
 * level, with 20 levels per world. It snaps the body there, enables every world menu and jumps
 * that world to the level. Changing worlds calls OnOtherWorldTarget on the old one and
 * OnWorldTargeted on the new one, so only the target world takes input. On arrival, OnWorldLeft
 * and OnWorldReached follow. Back fades out to "Menu", and the O key hands control to the outfit
 * menu.
 */
using UnityEngine;
using System.Collections;

public class WorldNavMenu : MenuNav {
    public FadeInOutEffect fadeEffect;

    public GameObject worldMenuBody;
    public OutfitMenu outfitMenu;
    public HideSpriteChilds menuSprites;

    public WorldMenu[] worldsMenu;
    public ChangeSprite lastButtonWorld;
    public ChangeSprite nextButtonWorld;
    public ChangeSprite backButton;
    public ChangeSprite validButton;
    public ChangeSprite moveButton;
    public ChangeSprite outfitButton;

    public pulseEffect pulseOutfit;
    public SpriteRenderer newOutfitSprite;

    public int defaultWorldSelected = 0;
    private int currentTargetID = 0;
    public float moveSpeed = 3;

    private int lastTargetID = -1;

    enum worldSelected
    {
        TheFactory,
        ElectricSwap,
        RobotHell
    }

    private Vector3 currentTargetPosition
    {
        // The world's local position is negated, so putting the body here cancels that world's
        // offset inside the body.
        get { return -worldsMenu[currentTargetID].transform.localPosition; }
    }

    private Vector3 currentTargetPositionLerp
    {
        get 
        {
            Vector3 result = -worldsMenu[currentTargetID].transform.localPosition;
            // The slide aims 0.5 units past the real target in the travel direction. Because Lerp
            // slows down near its goal, this overshoot lets reachTargetPos get within its 0.1
            // tolerance in finite time.
            result += (result - worldMenuBody.transform.localPosition).normalized * 0.5f;
            return result;
        }
    }

    private worldSelected currentWorld
    {
        get { return (worldSelected)currentSelectionID; }
    }

    void Start()
    {
        int currentLevel = SavesLoader.data.currentLevel;
                
        // A saved level that is not unlocked falls back to level 0. Then, for example, 45 becomes
        // world 2, level 5.
        if (!SavesLoader.isLevelUnlocked(currentLevel))
        {
            currentLevel = 0;
        }
        currentTargetID = 0;
        while (currentLevel > 19)
        {
            currentLevel -= 20;
            currentTargetID += 1;
        }

       

        nbSelections = worldsMenu.Length;
        // Placed immediately at the start, with no slide.
        worldMenuBody.transform.localPosition = currentTargetPosition;

        currentSelectionID = currentTargetID;
        lastTargetID = currentSelectionID;

        activeInputs = true;

        menuSprites.Hide(false);

        foreach (WorldMenu w in worldsMenu)
        {
            w.ElectrickBall.enabled = false;
            // Menus that are already enabled get OnEnable called again to refresh. Setting enabled
            // on the others triggers it.
            if(w.enabled)
            {
                w.OnEnable();
            }
            else
            {
                w.enabled = true;
            }
        }

        // Targeting first turns that world's inputs on. SetLevel then jumps to the saved level
        // without a ball animation.
        worldsMenu[currentSelectionID].OnWorldTargeted();
        worldsMenu[currentSelectionID].OnWorldReached();
        worldsMenu[currentSelectionID].SetLevel(currentLevel);
        UpdateNextLastButton(currentSelectionID);

    }

    void OnEnable()
    {
        currentSelectionID = currentTargetID;
        lastTargetID = currentSelectionID;

        activeInputs = true;
        foreach (WorldMenu w in worldsMenu)
        {
            if (w.enabled)
            {
                w.OnEnable();
            }
            else
            {
                w.enabled = true;
            }
        }

        // The pulse and badge on the outfit button show only while the save data flags a new
        // outfit.
        if (SavesLoader.data.newOutfit)
        {
            pulseOutfit.enabled = true;
            newOutfitSprite.enabled = true;
        }
        else
        {
            pulseOutfit.enabled = false;
            newOutfitSprite.enabled = false;
        }
    }

    void OnDisable()
    {
        activeInputs = false;
        foreach (WorldMenu w in worldsMenu)
        {
            // Disabling each world menu also turns its inputs off through its OnDisable.
            w.enabled = false;
        }
    }

    protected override void OnBack(MenuNavInput.inputType t)
    {
        // Any input type other than BUTTON is ignored. Inputs are switched off before the fade so
        // the menu cannot react while it loads "Menu".
        if (t != MenuNavInput.inputType.BUTTON)
            return;

        activeInputs = false;
        fadeEffect.FadeIn(new FadeInOutEffect.endFade(
            delegate
            {
                Application.LoadLevel("Menu");
            }
            ),false);
        
    }

    protected override void OnLeftShoulder(MenuNavInput.inputType type)
    {
        if(type != MenuNavInput.inputType.BUTTON)
            return;

        if (currentSelectionID > 0)
            currentSelectionID--;
    }

    protected override void OnRightShoulder(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.BUTTON)
            return;

        // Moves right only when the save marks the next world as unlocked.
        if (SavesLoader.data.worldArray[currentSelectionID + 1].unlocked)
            currentSelectionID++;
    }

    protected override void OnSelected(int itemID)
    {
        UpdateNextLastButton(itemID);
        currentTargetID = itemID;
        // Restarting the coroutine keeps a single slide running, always towards the latest target.
        StopCoroutine("reachTargetPos");
        StartCoroutine("reachTargetPos");
    }

    protected override void OnUnselected(int itemID)
    {
        worldsMenu[itemID].OnOtherWorldTarget();
    }

    protected override void OnOKey(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.BUTTON)
            return;

        enabled = false;
        outfitMenu.enabled = true;
    }

    IEnumerator reachTargetPos()
    {
        Vector3 deltaPos = (currentTargetPosition - worldMenuBody.transform.localPosition);
        worldsMenu[currentTargetID].OnWorldTargeted();

        // The loop stops within 0.1 of the real target on x and y, while each Lerp step aims at
        // the overshot point.
        while (!(deltaPos.x < 0.1f && deltaPos.x > -0.1f && deltaPos.y < 0.1f && deltaPos.y > -0.1f))
        {
            worldMenuBody.transform.localPosition = Vector3.Lerp(worldMenuBody.transform.localPosition, currentTargetPositionLerp, moveSpeed * Time.deltaTime);
            yield return null;
            deltaPos =(currentTargetPosition - worldMenuBody.transform.localPosition);
        }
        
        // lastTargetID is −1 only before Start has set it; in that case there is no earlier world
        // to send OnWorldLeft to.
        if (lastTargetID >= 0)
        {
            worldsMenu[lastTargetID].OnWorldLeft();
        }
        worldsMenu[currentTargetID].OnWorldReached();
        lastTargetID = currentTargetID;
    }

    /// <summary>
    /// Cancels the slide and places the body at the same point the slide aims for. It then sends
    /// the same left and reached notifications as a finished slide.
    /// </summary>
    void StopReachTarget()
    {
        StopCoroutine("reachTargetPos");
        
        worldMenuBody.transform.localPosition = currentTargetPositionLerp;
        if (lastTargetID >= 0)
        {
            worldsMenu[lastTargetID].OnWorldLeft();
        }
        worldsMenu[currentTargetID].OnWorldReached();
        lastTargetID = currentTargetID;
    }

    /// <summary>
    /// Sprite index 0 is used with a joystick and 1 without one. The next button adds 1 when locked
    /// and 2 without a joystick, so a locked next world with no joystick shows sprite 3. The next
    /// button is hidden on world index 3, and the previous button on world 0.
    /// </summary>
    private void UpdateNextLastButton(int itemID)
    {
        bool joystickPlugged = Input.GetJoystickNames().Length > 0;
        if (itemID < 1)
        {
            lastButtonWorld.spriteRenderer.enabled = false;
        }
        else
        {
            lastButtonWorld.spriteRenderer.enabled = true;
            lastButtonWorld.SetSprite((joystickPlugged) ? 0 : 1);
        }

        if (SavesLoader.data.worldArray[itemID + 1].unlocked)
        {
            nextButtonWorld.SetSprite(0 + ((joystickPlugged) ? 0 : 2));
        }
        else
        {
            nextButtonWorld.SetSprite(1 + ((joystickPlugged) ? 0 : 2));
        }

        if (itemID == 3)
        {
            nextButtonWorld.spriteRenderer.enabled = false;
        }
        else
        {
            nextButtonWorld.spriteRenderer.enabled = true;
        }
        backButton.SetSprite((joystickPlugged) ? 0 : 1);
        moveButton.SetSprite((joystickPlugged) ? 0 : 1);
        validButton.SetSprite((joystickPlugged) ? 0 : 1);
        outfitButton.SetSprite((joystickPlugged) ? 0 : 1);
    }

}
