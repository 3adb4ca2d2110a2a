/*
 * Shows a volume level as a row of sprites, where the first nbActiveBar entries of bars are
 * enabled and the rest are disabled.
 */
using UnityEngine;

public class AudioBarOption : MonoBehaviour
{
	
	// Statics datas
	
	public SpriteRenderer[] bars;
	
	// Dynamics datas
	
	private int _nbActiveBar = 3;

	// Getters & setters

	public int nbActiveBar
	{
		get
		{
			return _nbActiveBar;
		}
		
		set
		{
			// A value outside 0..bars.Length is ignored, but the bars are still redrawn.
			if(value != _nbActiveBar && value <= bars.Length && value >= 0)
			{
				_nbActiveBar = value;
			}
			RefreshBars();
		}
	}
	
	public void RefreshBars()
	{
		for(int i = 0; i < bars.Length; ++i)
		{
			if(i < _nbActiveBar)
				bars[i].enabled = true;
			else
				bars[i].enabled = false;
		}
	}
}
