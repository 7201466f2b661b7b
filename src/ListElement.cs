/*
 * Draws one rankable tile and keeps its display in step with its rank. ListController calls Init
 * with a name and starting rank, then calls UpdateRank whenever the order changes. UpdateRank may
 * play a flip animation showing the old rank on the front and the new one on the back, then
 * rewrites the labels, the points text and the arrows showing the distance from the starting rank.
 * Every frame, Update recolours the background: a timed error fade, a selected colour while
 * dragged out of its original parent, or, in moves mode, a moved colour. Timer measures elapsed
 * Time.time for the error fade.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Timer
{

    float startTime;
    float numSeconds;
    public Timer(float _seconds)
    {
        startTime = Time.time;
        numSeconds = _seconds;
    }

    /// <summary>
    /// Returns elapsed time divided by the duration; it goes past 1 once the time has run out.
    /// </summary>
    public float GetPercentComplete()
    {
        return ((Time.time - startTime) / numSeconds);
    }

    public bool IsFinished()
    {
        // Strictly greater, so the timer is not finished at exactly numSeconds.
        return ((Time.time - startTime) > numSeconds);
    }

}

public class ListElementSettings
{
    public bool showPoints;
    public bool useFlipsNotMoves;

    /// <summary>
    /// Leaving out the second argument selects flips mode.
    /// </summary>
    public ListElementSettings(bool _showPoints, bool _useFlipsNotMoves = true)
    {
        showPoints = _showPoints;
        useFlipsNotMoves = _useFlipsNotMoves;
    }
}

public class ListElement : MonoBehaviour
{
    [Header("Settings")]
    public bool useReadout;

    [Header("Objects")]
    public new string name;
    /// <summary>
    /// Current one-based position; startRank keeps the position it had when created.
    /// </summary>
    public int rank;
    public bool useRankID;
    public TMP_Text frontLabel, backLabel, frontRank, backRank;
    public RectTransform arrowParent;
    public TMP_Text effectLabel;

    public TMP_Text arrowReadout;


    public int startRank;


    public Color upArrowColor, downArrowColor;

    public ListElementSettings settings;


    /// <summary>
    /// Pool of arrow instances. It grows as needed and is never shrunk; unused arrows are only
    /// deactivated.
    /// </summary>
    List<GameObject> drawnArrows = new List<GameObject>();

    private ElementState state = ElementState.noError;
    Timer errorDecayTimer;

    public AudioClip flipSound;
    AudioSource audioSource;
    Image background;

    //this is set in the inspector
    public Color selectedColor, unselectedColor, errorColor, movedColor;

    //we need to store this so that we can just play the animations without calculating the index of the flip.
    public Animation flipAnimations;


    Transform originalParent;
    public bool hasBeenMoved = false;
    GameObject arrow;
    /// <summary>
    /// The parent is recorded here so that UpdateColor can tell when the tile is dragged out.
    /// Labels are written before the arrow prefab is loaded from Resources and the object named
    /// "Audio Source" is found.
    /// </summary>
    public void Init(string _name, int _startRank, ListElementSettings _settings)
    {
        originalParent = transform.parent;
        name = _name;
        startRank = _startRank;
        rank = _startRank;
        settings = _settings;
        UpdateLabels();


        arrow = Resources.Load<GameObject>("Arrow");
        background = GetComponentInChildren<Image>();
        audioSource = GameObject.Find("Audio Source").GetComponent<AudioSource>();
    }



    //could make these labels more robust with checks to make sure the items still have their original labels
    public void UpdateRank(int newRank, bool showArrows, bool animate=false)
    {
        // A rank decrease plays "Flip Down" and an increase plays "Flip Up". An unchanged rank
        // plays nothing, as does animate=false.
        if (newRank < rank & animate)
        {
            AnimateFlipDown(newRank);
        }
        if(newRank > rank & animate)
        {
            AnimateFlipUp(newRank);
        }
        rank = newRank;
        UpdateLabels();
        if (showArrows)
        {
            UpdateArrows();
        }
    }

    private void AnimateFlipUp(int newRank)
    {
        // The front shows the old rank and the back the new one, so the flip reveals the new rank.
        frontLabel.text = rank.ToString() + ") " + name;
        backLabel.text = newRank.ToString() + ") " + name;

        //a nifty trick to use when clicking really quickly
        if (flipAnimations.isPlaying)
        {
            flipAnimations.Stop();
        }

        flipAnimations["Flip Up"].speed = 4f;
        flipAnimations.Play("Flip Up");


        if (settings.showPoints)
        {
            // The points text comes from 120 − 20 × rank: rank 1 gives "Win 100 Pts", rank 6 gives
            // "Win 0 Pts" and rank 8 gives "Lose 40 Pts".
            int effect = 120 - 20 * newRank;
            if (effect < 0)
            {
                effectLabel.text = string.Format("Lose {0} Pts", -effect);
            }
            else
            {
                effectLabel.text = string.Format("Win {0} Pts", effect);
            }
        }
        else
        {
            effectLabel.text = "";
        }


        // The flip sound plays only when the parent is named "FlipChart Scroll View".
        if (transform.parent.name == "FlipChart Scroll View")
        {
            audioSource.PlayOneShot(flipSound);
        }
    }

    private void AnimateFlipDown(int newRank)
    {
        frontLabel.text = rank.ToString() + ") " + name;
        backLabel.text = newRank.ToString() + ") " + name;


        //a nifty trick to use when clicking really quickly
        if (flipAnimations.isPlaying)
        {
            flipAnimations.Stop();
        }

        flipAnimations["Flip Down"].speed = 4f;            
        flipAnimations.Play("Flip Down");




        if (settings.showPoints)
        {
            int effect = 120 - 20 * newRank;
            if (effect < 0)
            {
                effectLabel.text = string.Format("Lose {0} Pts", -effect);
            }
            else
            {
                effectLabel.text = string.Format("Win {0} Pts", effect);
            }
        }
        else
        {
            effectLabel.text = "";
        }

        if (transform.parent.name == "FlipChart Scroll View")
        {
            audioSource.PlayOneShot(flipSound);
        }
    }

    private void UpdateOffset()
    {
    }

    /// <summary>
    /// With useRankID the rank goes in its own labels and the name stands alone; otherwise both
    /// labels read "rank) name".
    /// </summary>
    private void UpdateLabels()
    {
        if (useRankID)
        {
            frontRank.text = rank.ToString();
            backRank.text = rank.ToString();
            frontLabel.text = name;
            backLabel.text = name;
        }
        else
        {
            frontLabel.text = rank.ToString() + ") " + name;
            backLabel.text = rank.ToString() + ") " + name;
        }

        if (settings.showPoints)
        {
            int effect = 120 - 20 * rank;
            if (effect < 0)
            {
                effectLabel.text = string.Format("Lose {0} Pts", -effect);
            }
            else
            {
                effectLabel.text = string.Format("Win {0} Pts", effect);
            }
        } else
        {
            effectLabel.text = "";
        }
    }


    /// <summary>
    /// offset is rank − startRank. A negative offset means the tile moved toward the top: up
    /// colour, no rotation. A positive one means down colour, rotated 180°. Example: startRank 5
    /// and rank 2 give −3.
    /// </summary>
    private void UpdateArrows()
    {
        int offset = rank - startRank;
        //reset all of the arrows
        //on failure: if this is bugging out, try assigning it to Get child 0
        if (useReadout)
        {
            // Readout mode uses one arrow plus a number; for an offset of −3 it shows "3" in the
            // up colour.
            if (drawnArrows.Count < 1)
            {
                GameObject instArrow = Instantiate(arrow, arrowParent, false);
                drawnArrows.Add(instArrow);
            }
            if (offset != 0)
            {
                arrowReadout.text = Mathf.Abs(offset).ToString();
                arrowReadout.color = (offset < 0)? upArrowColor : downArrowColor;
                drawnArrows[0].SetActive(true);
                drawnArrows[0].GetComponent<Image>().color = (offset < 0) ? upArrowColor : downArrowColor;
                drawnArrows[0].GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, (offset < 0) ? 0 : 180);
            }
            else
            {
                arrowReadout.text ="";
                drawnArrows[0].SetActive(false);
            }

            
        }
        else
        {
            // Otherwise one arrow is drawn per step. All pooled arrows are hidden, then the first
            // |offset| are shown.
            while (drawnArrows.Count < Mathf.Abs(offset))
            {
                GameObject instArrow = Instantiate(arrow, arrowParent, false);
                drawnArrows.Add(instArrow);
            }
            foreach (GameObject o in drawnArrows)
            {
                o.SetActive(false);
            }
            for (int i = 0; i < Mathf.Abs(offset); i++)
            {
                drawnArrows[i].SetActive(true);
                drawnArrows[i].GetComponent<Image>().color = (offset < 0) ? upArrowColor : downArrowColor;
                drawnArrows[i].GetComponent<RectTransform>().rotation = Quaternion.Euler(0, 0, (offset < 0) ? 0 : 180);
            }
        }
    }

    /// <summary>
    /// Starts a 1.5-second fade; clearing the error takes effect at once.
    /// </summary>
    public void SetError(bool errorPresent)
    {
        state = errorPresent? ElementState.error : ElementState.noError;
        if (errorPresent)
        {
            errorDecayTimer = new Timer(1.5f);
        }
    }
    
    private void UpdateColor()
    {
        // The error colour fades toward unselectedColor as the timer runs. Once the timer
        // finishes, the state goes back to noError and normal colouring starts on the next frame.
        if (state == ElementState.error)
        {
            if (errorDecayTimer.IsFinished())
            {
                state = ElementState.noError;
            }
            else
            {
                background.color = Color.Lerp(errorColor, unselectedColor, errorDecayTimer.GetPercentComplete());
            }
        }
        else if (state == ElementState.noError)
        {
            
            if (settings.useFlipsNotMoves)
            {
                // Flips mode marks only a tile dragged out of its original parent. Moves mode also
                // shows movedColor for tiles recorded as moved.
                background.color = (transform.parent == originalParent) ? unselectedColor : selectedColor;
            } else
            {
                if(transform.parent != originalParent)
                {
                    background.color = selectedColor;
                } 
                else if (hasBeenMoved)
                {
                    background.color = movedColor;
                }
                else
                {
                    background.color = unselectedColor;
                }
            }
        }        
    }

    /// <summary>
    /// Plays the roll-over animation with bold labels after a delay.
    /// </summary>
    public IEnumerator AnimateChange(float delayToStart, float delayToUnColor, float speed)
    {
        // Needs an Animation component with a "RollOverTile2" clip. Both labels turn bold, the
        // roll plays after delayToStart, the back label goes back to normal when it starts, and
        // the front label after 2 / speed seconds.
        GetComponent<Animation>()["RollOverTile2"].speed = speed;
        frontLabel.fontStyle = FontStyles.Bold;
        backLabel.fontStyle = FontStyles.Bold;

        yield return new WaitForSeconds(delayToStart);
        GetComponent<Animation>().Play("RollOverTile2");
        backLabel.fontStyle = FontStyles.Normal;
        yield return new WaitForSeconds(2 / speed);

        frontLabel.fontStyle = FontStyles.Normal;

    }

    private void Update()
    {
        UpdateColor();
    }

}
