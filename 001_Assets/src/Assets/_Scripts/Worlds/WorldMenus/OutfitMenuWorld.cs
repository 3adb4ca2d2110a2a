/*
 * A MenuNav that only holds the outfit bars and buttons as inspector references.
 */
using UnityEngine;

public class OutfitMenuWorld : MenuNav {
    public ExtandBar[] outfitBars;
    public ButtonText[] buttons;
}
