/*
 * Shows the outfit picker, unlocks outfits from the saved big-TV total, and stores the highlighted
 * outfit as the player's choice. OnEnable recomputes the unlocks, updates labels, button sprites
 * and mech skins, saves, and then restores the saved selection. OnDisable retracts the four tabs
 * and re-enables lastMenu from the third tab's callback. Back and validation both just disable the
 * component, so leaving always goes through OnDisable.
 */
using UnityEngine;

public class OutfitMenu : MenuNav
{
	public MenuNav            lastMenu;

    public HideSpriteChilds sprites;
    public ExtandBar[] outfitsTab;
    public ButtonText[] outfitButton;
    private Color32 unlockedcolor = new Color32(45, 78, 99, 255);
    private Color32 lockedColor = new Color32(255, 255, 255, 255);
    public SpriteRenderer[] outfitMechSkin;
    public Animator[] outfitMechAnimator;
    public TextMesh[] requirementsText;
    public SpriteRenderer[] bigTV;
    public ChangeSprite title;

    private void OnEnable()
    {
        sprites.Hide(false);

        nbSelections = 4;

		foreach (var ex in outfitsTab)
            ex.DoExtand();

        // title
        if (title != null)
        {
            title.SetSprite(9);
        }

        //unlock a new outfit ?
        if (SavesLoader.data.outfitUnlocked <= 0)
        {
            SavesLoader.data.outfitUnlocked = 1;
            SavesLoader.Save();
        }

        // Runs before the loop below recomputes outfitUnlocked, so it compares against the stored
        // count.
        if (SavesLoader.data.outfit > SavesLoader.data.outfitUnlocked)
        {
            SavesLoader.data.outfit = 0;
            SavesLoader.Save();
        }

        // Outfit i (starting at 1) needs 50 * i big TVs. With a total of 120, outfits 1 and 2
        // unlock, outfitUnlocked ends at 3, and outfit 3 shows 120/150. Each threshold that is met
        // writes i + 1, so the last one met sets the count. Index 0 is never touched here.
        int nextBigTVUnlock = 50;
        int totalBigTV = SavesLoader.data.totalBigTV;

        for (int i = 1; i < requirementsText.Length; i++)
        {
            if (totalBigTV >= nextBigTVUnlock)
            {
                requirementsText[i].text = "Unlocked";
                Vector3 pos = requirementsText[i].transform.localPosition;
                pos.x = 1.4f;
                requirementsText[i].transform.localPosition = pos;
                SavesLoader.data.outfitUnlocked = i + 1;
                bigTV[i].enabled = false;
            }
            else
            {
                requirementsText[i].text = totalBigTV + "/" + nextBigTVUnlock;
                Vector3 pos = requirementsText[i].transform.localPosition;
                pos.x = 0.8f;
                requirementsText[i].transform.localPosition = pos;
                bigTV[i].enabled = true;
            }
            nextBigTVUnlock += 50;
        }

        for (int i = 1; i < outfitButton.Length; i++)
        {
            // Indices below outfitUnlocked count as available and get sprite 1, unlockedcolor and
            // a visible mech skin. The rest get sprite 2, white text and a hidden skin.
            outfitButton[i].sprite.SetSprite(i < SavesLoader.data.outfitUnlocked ? 1 : 2);
            if (i < SavesLoader.data.outfitUnlocked)
            {
                requirementsText[i].color = unlockedcolor;
                outfitMechSkin[i].enabled = true;
            }
            else
            {
                requirementsText[i].color = lockedColor;
                outfitMechSkin[i].enabled = false;
            }
        }
        SavesLoader.data.newOutfit = false;

        SavesLoader.Save();

        //current outfit
        currentSelectionID = SavesLoader.data.outfit;

        activeInputs = true;
    }
	
	private void OnDisable()
	{
        // The tab 0 callback hides the sprites and the tab 2 callback hands control back to
        // lastMenu, each once its own retract finishes.
        outfitsTab[0].DoBackExtand(() =>
        {
            sprites.Hide(true);
        });
        outfitsTab[1].DoBackExtand();
        outfitsTab[2].DoBackExtand(() =>
		{
			lastMenu.enabled = true;
		});
		outfitsTab[3].DoBackExtand();

		activeInputs = false;
	}

	protected override void OnBack(MenuNavInput.inputType type)
	{
        if (type != MenuNavInput.inputType.pressedDown)
            return;
		
		enabled = false;
	}

    protected override void OnValidation(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.pressedDown)
            return;

        enabled = false;
    }

    protected override void OnNext(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.pressedDown)
            return;

        // Stops at the last unlocked outfit. With outfitUnlocked at 2, the selection can only go
        // from 0 to 1.
        if (currentSelectionID + 1 < SavesLoader.data.outfitUnlocked)
            currentSelectionID++;
    }

    protected override void OnPrevious(MenuNavInput.inputType type)
    {
        if (type != MenuNavInput.inputType.pressedDown)
            return;

        if (currentSelectionID > 0)
            currentSelectionID--;
    }

    protected override void OnSelected(int itemID)
    {
        outfitButton[itemID].Selected();
        outfitMechAnimator[itemID].SetBool("Selected", true);
        // Highlighting saves the outfit at once, so there is no separate confirm step.
        SavesLoader.data.outfit = itemID;
        SavesLoader.Save();
    }

    protected override void OnUnselected(int itemID)
    {
        outfitButton[itemID].UnSelected();
        outfitMechAnimator[itemID].SetBool("Selected", false);
    }
}
