/*
 * Runs one world's level-select map. The levelsItems nodes are the choices, currentSelectionID is
 * the chosen level, and save data supplies the unlock, star, time and death values. Each direction
 * input moves to the neighbouring level when that level lies in the pressed direction on screen;
 * moving forward also requires the next level to be unlocked. When the selection changes, a
 * coroutine hides the mech and moves an electric ball along the waypoint path between the two
 * levels. It then restores the mech on the new level, enlarges that level's node and shows its
 * best time and death count. WorldNavMenu calls the world-targeted methods, so only the world in
 * focus takes input.
 */
using UnityEngine;
using System.Collections;

public class WorldMenu : MenuNav {
    public int world = 1;
    public SpriteRenderer mechSprite;
    public Animator mechAnimator;
    public RuntimeAnimatorController[] mechAvatar;
    public SpriteRenderer ElectrickBall;

    /// <summary>
    /// One node per level, and the code assumes 20, since getNextPoint stops at index 19. Index 0
    /// is the world entry, and the names of the other nodes form the level scene names.
    /// </summary>
    public GameObject[] levelsItems;
    public ChangeSprite[] levelSprites;
    public ChangeSprite[] levelStars;
    public float ballSpeed = 3;
    public SpriteRenderer[] levelTexts;
    
    public float SelectionSizeRatio = 1.5f;

    /// <summary>
    /// One entry per level index. The path from level i to i+1 is navWayPoints[i], listed from i
    /// towards i+1.
    /// </summary>
    [System.Serializable]
    public class LevelNavWayPoints
    {
        public GameObject[] waypoints = new GameObject[0];
    }
    public LevelNavWayPoints[] navWayPoints;

    public Transform bestTimePosition;
    public TextMesh bestTimeText;
    public TextMesh deathCounterText;

    /// <summary>
    /// True while the ball travels. Every direction handler does nothing while it is set.
    /// </summary>
    private bool reachingPoint;
    /// <summary>
    /// The previous selection, stored by OnUnselected. OnSelected and the ball coroutines rely on
    /// it already being set.
    /// </summary>
    private int leavingPoint;

    public void OnEnable()
    {
        // Refreshes the mech, node sprites, stars and labels from the save data each time the menu
        // is enabled.
        nbSelections = levelsItems.Length;
        ElectrickBall.enabled = false;
        mechSprite.enabled = true;
        // The outfit index saved in the save data picks which animator controller the mech uses.
        mechAnimator.runtimeAnimatorController = mechAvatar[SavesLoader.data.outfit];
        mechAnimator.SetBool("Selected", true);
        UpdateMechPosition();
        UpdateLevelMeshes();
        UpdateStars();
        ShowBestTime();
        DisplayDeathValue();
    }

    private void OnDisable()
    {
        activeInputs = false;
    }

    #region world targeted methods
    public void OnWorldReached()
    {
        if (debug)
            Debug.Log(gameObject.name + " Reached.");
    }

    public void OnWorldTargeted()
    {
        if (debug)
            Debug.Log(gameObject.name + " Targeted.");

        // Inputs are switched on only here, when this world becomes the target, and off again in
        // OnOtherWorldTarget and OnDisable.
        activeInputs = true;
        UpdateLevelMeshes();
        ShowBestTime();
        DisplayDeathValue();
    }

    public void OnOtherWorldTarget()
    {
        if (debug)
            Debug.Log(gameObject.name + " Other World Target.");
        activeInputs = false;
    }

    public void OnWorldLeft()
    {
        if (debug)
            Debug.Log(gameObject.name + " Left.");
    }
    #endregion

    /// <summary>
    /// change the current level selection
    /// </summary>
    /// <param name="level">level number in this world</param>
    public void SetLevel(int level)
    {
        // Writes the backing field instead of the currentSelectionID property, then refreshes the
        // mech position, nodes and labels directly, so the selection jumps to the level without
        // going through the property.
        _currentSelectionID = level;
        UpdateMechPosition();
        UpdateLevelMeshes();
        ShowBestTime();
        DisplayDeathValue();
    }

    #region inputs methods
    protected override void OnValidation(MenuNavInput.inputType type)
    {
        // Selection 0 opens the world's welcome scene, from WelcomeW1 for world 0 to WelcomeW4 for
        // world 3. Any other world value loads nothing here but still returns.
        if (currentSelectionID == 0)
        {
            if (world == 0) //factory world
                Application.LoadLevel("WelcomeW1");
            else if (world == 1) //electric swap world
                Application.LoadLevel("WelcomeW2");
            else if (world == 2) //robot hell world
                Application.LoadLevel("WelcomeW3");
            else if (world == 3) //world 4
                Application.LoadLevel("WelcomeW4");
            return;
        }
        // For example, world 1 with a selected node named "05" loads "level_02_05_build". The
        // world number gets a leading 0 and the level comes from the node name.
        Application.LoadLevel("level_0" + (world + 1) + "_" + levelsItems[currentSelectionID].name + "_build");
    }

    /// <summary>
    /// Right input moves forward if the next level is unlocked and more than 1 unit further right.
    /// Otherwise it moves back if the previous level is more than 1 unit further right. Forward is
    /// checked first, so it wins when both qualify, and on a winding path this key can step
    /// backwards.
    /// </summary>
    protected override void OnNext(MenuNavInput.inputType type)
    {
        if (!reachingPoint)
        {
            GameObject nextPoint = getNextPoint();
            GameObject lastPoint = getLastPoint();

            // levelArray[currentSelectionID + 1] is read only when nextPoint exists. That needs an
            // index below 19, so the lookup stays within the 20 levels.
            if (nextPoint != null && SavesLoader.data.worldArray[world].levelArray[currentSelectionID + 1].unlocked)
            {
                if (nextPoint.transform.position.x > levelsItems[currentSelectionID].transform.position.x + 1)
                {
                    currentSelectionID++;
                    return;
                }
            }

            if (lastPoint != null)
            {
                if (lastPoint.transform.position.x > levelsItems[currentSelectionID].transform.position.x + 1)
                {
                    currentSelectionID--;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors OnNext for leftward input, with two exceptions. In world 3 at level 12, the
    /// selection always steps back to the previous level.
    /// </summary>
    protected override void OnPrevious(MenuNavInput.inputType type)
    {
        if (!reachingPoint)
        {
            GameObject nextPoint = getNextPoint();
            GameObject lastPoint = getLastPoint();

            // gestion speciale des transitions
            if (world == 3 && currentSelectionID == 12 && lastPoint != null)
            {
                currentSelectionID--;
            }
            else
            {
                // normal transition
                if (nextPoint != null && SavesLoader.data.worldArray[world].levelArray[currentSelectionID + 1].unlocked)
                {
                    if (nextPoint.transform.position.x < levelsItems[currentSelectionID].transform.position.x - 1)
                    {
                        // In world 2 at level 1, the forward step also requires the next node to
                        // sit higher than the previous one. The difference test reduces to next.y
                        // > previous.y.
                        if(world != 2 || currentSelectionID != 1 || (lastPoint != null && levelsItems[currentSelectionID].transform.position.y - nextPoint.transform.position.y < levelsItems[currentSelectionID].transform.position.y - lastPoint.transform.position.y))
                        {
                            currentSelectionID++;
                            return;
                        }                        
                    }
                }

                if (lastPoint != null)
                {
                    if (lastPoint.transform.position.x < levelsItems[currentSelectionID].transform.position.x - 1)
                    {
                        currentSelectionID--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same rule as OnNext, but on the y axis: a neighbour counts only when it is more than 1 unit
    /// higher.
    /// </summary>
    protected override void OnUp(MenuNavInput.inputType type)
    {
        if (!reachingPoint)
        {
            GameObject nextPoint = getNextPoint();
            GameObject lastPoint = getLastPoint();

            if (nextPoint != null && SavesLoader.data.worldArray[world].levelArray[currentSelectionID + 1].unlocked)
            {
                if (nextPoint.transform.position.y > levelsItems[currentSelectionID].transform.position.y + 1)
                {
                    currentSelectionID++;
                    return;
                }
            }

            if (lastPoint != null)
            {
                if (lastPoint.transform.position.y > levelsItems[currentSelectionID].transform.position.y + 1)
                {
                    currentSelectionID--;
                }
            }
        }
    }

    /// <summary>
    /// Same rule as OnUp for a neighbour more than 1 unit lower.
    /// </summary>
    protected override void OnDown(MenuNavInput.inputType type)
    {
        if (!reachingPoint)
        {
            GameObject nextPoint = getNextPoint();
            GameObject lastPoint = getLastPoint();

            if (nextPoint != null && SavesLoader.data.worldArray[world].levelArray[currentSelectionID + 1].unlocked)
            {
                if (nextPoint.transform.position.y < levelsItems[currentSelectionID].transform.position.y - 1)
                {
                    currentSelectionID++;
                    return;
                }
            }

            if (lastPoint != null)
            {
                if (lastPoint.transform.position.y < levelsItems[currentSelectionID].transform.position.y - 1)
                {
                    currentSelectionID--;
                }
            }
        }
    }

    protected override void OnSelected(int itemID)
    {
        UpdateMechPosition();
        // A higher previous index means the player went back, so the ball retraces the lower
        // segment in reverse. Otherwise it follows the segment that starts at the level it left.
        if (leavingPoint > itemID)
        {
            StartCoroutine("ReachPreviousPoint");
        }
        else
        {
            StartCoroutine("ReachNextPoint");
        }
    }

    protected override void OnUnselected(int itemID)
    {
        leavingPoint = itemID;
    }

    /// <summary>
    /// Resets the node it left to normal size with its label shown, then moves the ball from
    /// waypoint 0 along navWayPoints[leavingPoint]. It then puts the mech on the new level and
    /// clears reachingPoint, so input resumes only after arrival.
    /// </summary>
    IEnumerator ReachNextPoint()
    {
        HideBestTime();
        reachingPoint = true;
        mechSprite.enabled = false;
        ElectrickBall.enabled = true;
        levelSprites[leavingPoint].SetSprite(1);
        levelSprites[leavingPoint].transform.localScale = new Vector3(1, 1, 1);
        levelTexts[leavingPoint].enabled = true;

        GameObject[] wayPoints = navWayPoints[leavingPoint].waypoints;
        ElectrickBall.transform.position = wayPoints[0].transform.position;

        for (int i = 1; i < wayPoints.Length; i++)
        {
            Vector3 deltaPos = (wayPoints[i].transform.position - ElectrickBall.transform.position);
            // A waypoint counts as reached within 0.1 on both x and y; z is ignored. Each step
            // moves at most ballSpeed × deltaTime, then waits for the next fixed update.
            while (!(deltaPos.x < 0.1f && deltaPos.x > -0.1f && deltaPos.y < 0.1f && deltaPos.y > -0.1f))
            {
                ElectrickBall.transform.position = Vector3.MoveTowards(ElectrickBall.transform.position, wayPoints[i].transform.position, Time.deltaTime * ballSpeed);
                yield return new WaitForFixedUpdate();
                deltaPos = (wayPoints[i].transform.position - ElectrickBall.transform.position);
            }
        }

        ElectrickBall.enabled = false;
        mechSprite.enabled = true;
        mechAnimator.runtimeAnimatorController = mechAvatar[SavesLoader.data.outfit];
        mechAnimator.SetBool("Selected", true);
        levelSprites[currentSelectionID].SetSprite(1);
        // The selected node keeps sprite 1, is scaled by SelectionSizeRatio and loses its label,
        // matching UpdateLevelMeshes.
        levelSprites[currentSelectionID].transform.localScale = new Vector3(1, 1, 1) * SelectionSizeRatio;
        levelTexts[currentSelectionID].enabled = false;
        ShowBestTime();
        DisplayDeathValue();
        reachingPoint = false;
        yield return 0;
    }

    IEnumerator ReachPreviousPoint()
    {
        HideBestTime();
        reachingPoint = true;
        mechSprite.enabled = false;
        ElectrickBall.enabled = true;
        levelSprites[leavingPoint].SetSprite(1);
        levelSprites[leavingPoint].transform.localScale = new Vector3(1, 1, 1);
        levelTexts[leavingPoint].enabled = true;

        // Going back uses the path that starts at the newly selected lower level. The ball starts
        // at its last waypoint and walks the list in reverse down to index 0.
        GameObject[] wayPoints = navWayPoints[currentSelectionID].waypoints;
        ElectrickBall.transform.position = wayPoints[wayPoints.Length - 1].transform.position;

        for (int i = wayPoints.Length - 2; i >= 0; i--)
        {
            Vector3 deltaPos = (wayPoints[i].transform.position - ElectrickBall.transform.position);
            while (!(deltaPos.x < 0.1f && deltaPos.x > -0.1f && deltaPos.y < 0.1f && deltaPos.y > -0.1f))
            {
                ElectrickBall.transform.position = Vector3.MoveTowards(ElectrickBall.transform.position, wayPoints[i].transform.position, Time.deltaTime * ballSpeed);
                yield return new WaitForFixedUpdate();
                deltaPos = (wayPoints[i].transform.position - ElectrickBall.transform.position);
            }
        }

        ElectrickBall.enabled = false;
        mechSprite.enabled = true;
        mechAnimator.runtimeAnimatorController = mechAvatar[SavesLoader.data.outfit];
        mechAnimator.SetBool("Selected", true);
        levelSprites[currentSelectionID].SetSprite(1);
        levelSprites[currentSelectionID].transform.localScale = new Vector3(1, 1, 1) * SelectionSizeRatio;
        levelTexts[currentSelectionID].enabled = false;
        ShowBestTime();
        DisplayDeathValue();
        reachingPoint = false;
        yield return 0;
    }
    #endregion
    private void HideBestTime()
    {
        bestTimePosition.gameObject.SetActive(false);
    }

    private void ShowBestTime()
    {
        // Both branches show the label 1.3 units below the mech, so it must run after
        // UpdateMechPosition. A best time of 0 or less shows 00:00:00.
        zenmevik.p.k currentLevel = SavesLoader.data.worldArray[world].levelArray[currentSelectionID];
        if (currentLevel.bestTime > 0)
        {
            bestTimePosition.gameObject.SetActive(true);
            bestTimePosition.position = mechSprite.transform.position + new Vector3(0, -1.3f);
            System.TimeSpan ts = System.TimeSpan.FromSeconds(currentLevel.bestTime);
            // Shows minutes:seconds:hundredths without hours. For example, 83.456 s shows
            // 01:23:45, and 3700 s shows 01:40:00.
            bestTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        }
        else
        {
            bestTimePosition.gameObject.SetActive(true);
            bestTimePosition.position = mechSprite.transform.position + new Vector3(0, -1.3f);
            System.TimeSpan ts = System.TimeSpan.FromSeconds(0);
            bestTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10);
        }
    }

    private void DisplayDeathValue()
    {
        int currentDeathValue = SavesLoader.data.worldArray[world].levelArray[currentSelectionID].deathCount;
        if(currentDeathValue == 0)
        {
            deathCounterText.text = "0";                   
        }
        else
        {
            // Display is capped at three digits, so 1500 deaths shows "999".
            if (currentDeathValue >= 999)
                currentDeathValue = 999;
            deathCounterText.text = "" + currentDeathValue;                  
        }
    }

    /// <summary>
    /// The selected node gets sprite 1, enlarged, with no label. An unlocked node gets sprite 1 at
    /// normal size with its label, and a locked node gets sprite 0 with no label. levelTexts and
    /// the save's levelArray are indexed like levelSprites.
    /// </summary>
    private void UpdateLevelMeshes()
    {
        for (int i = 0; i < levelSprites.Length; i++)
        {
            levelTexts[i].enabled = false;
            levelSprites[i].transform.localScale = new Vector3(1, 1, 1);
            if (i == currentSelectionID)
            {
                levelSprites[i].SetSprite(1);
                levelSprites[i].transform.localScale = new Vector3(1, 1, 1) * SelectionSizeRatio;
            }
            else if(SavesLoader.data.worldArray[world].levelArray[i].unlocked)
            {
                levelTexts[i].enabled = true;
                levelSprites[i].SetSprite(1);
            }
            else
            {
                levelSprites[i].SetSprite(0);
            }
        }
    }

    private void UpdateStars()
    {
        for (int i = 0; i < levelStars.Length; i++)
        {
            int starIndex = -1;

            int totalTVS = SavesLoader.data.worldArray[world].levelArray[i].miniTVSaved;
            // A big TV counts as 10 mini TVs. starIndex starts at −1 and goes up once for each 25
            // taken off while at least 50 remain. For example, 3 big and 47 mini make 77, which
            // goes 52, 27, giving index 1.
            totalTVS += SavesLoader.data.worldArray[world].levelArray[i].bigTVSaved * 10;

            while (totalTVS >= 50)
            {
                totalTVS -= 25;
                starIndex += 1;
            }

            // Index 0, reached with a total of 50 to 74, counts as no star. A star appears only
            // from 75 up.
            if (starIndex > 0)
            {
                levelStars[i].spriteRenderer.enabled = true;
                levelStars[i].SetSprite(starIndex);
            }
            else
            {
                levelStars[i].spriteRenderer.enabled = false;
            }
        }
    }

    private void UpdateMechPosition()
    {
        // The mech stands 0.55 units above the selected node. ShowBestTime places its label
        // relative to this.
        mechSprite.transform.position = levelsItems[currentSelectionID].transform.position + new Vector3(0, 0.55f, 0);
    }

    private GameObject getNextPoint()
    {
        GameObject target = null;
        // Null on the last of the 20 levels, and getLastPoint is null on level 0. The direction
        // handlers use these nulls to block stepping off the ends.
        if (currentSelectionID < 19)
        {
            target = levelsItems[currentSelectionID + 1].gameObject;
        }
        return target;
    }

    private GameObject getLastPoint()
    {
        GameObject target = null;
        if (currentSelectionID > 0)
        {
            target = levelsItems[currentSelectionID - 1].gameObject;
        }
        return target;
    }
}
