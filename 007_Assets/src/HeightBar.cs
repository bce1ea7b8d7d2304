/*
 * Draws a vertical meter of dashAmount dash sprites that fills as a reported height rises and
 * falls, and marks the best height reached with a coloured dash and a label. Start clones the two
 * prototype dashes into parallel empty and full arrays and runs an entrance animation.
 * SetCurrentMeters turns each new height into a dash count and starts one grow or shrink
 * coroutine, first stopping any coroutine still running. SetMaxMeters raises the high-score mark,
 * either from SetCurrentMeters or from outside; before Start has built the arrays it only updates
 * the stored value and label. All motion uses iTween with unscaled time and one shared tag.
 */
using UnityEngine;
using ValedoHome;
using System.Collections;

public class HeightBar : MonoBehaviour {
    private const string TWEEN_TAG = "heightbar";
    [SerializeField]
    private int dashAmount;
    [SerializeField]
    private float dashDistance;
    [SerializeField]
    private Color normalColor;
    [SerializeField]
    private Color highscoreColor;
    [SerializeField]
    private GameObject protoEmptyDash;
    [SerializeField]
    private GameObject protoFullDash;
    [SerializeField]
    private Transform meterObject;
    [SerializeField]
    private Transform highscoreObject;
    [SerializeField]
    private UILabel meterText;
    [SerializeField]
    private UILabel highscoreText;

    private UISprite[] emptyDashes;
    private UISprite[] fullDashes;

    [SerializeField]
    private float testMeters;
    private float currentMaxMeters;
    private float currentMeters;
    private string highscoreString;
    private int lastRemovedDash;

    /// <summary>
    /// Dashes per meter: the fill count is CeilToInt(meters * this), capped at dashAmount, and
    /// UpdateScale replaces this default.
    /// </summary>
    private float metersToDashes = 0.035f;

    public void UpdateScale(float value) {
        // Scales the bar so that value meters fill it. With 20 dashes and a value of 40 this gives
        // 0.5, so 7.2 m shows CeilToInt(3.6) = 4 dashes.
        metersToDashes = dashAmount / value;
    }

    void Start() {
        fullDashes = new UISprite[dashAmount];
        emptyDashes = new UISprite[dashAmount];
        // Slot 0 reuses the prototypes themselves, so they keep their authored scale and active
        // state while the clones below start hidden.
        fullDashes[0] = protoFullDash.GetComponent<UISprite>();
        emptyDashes[0] = protoEmptyDash.GetComponent<UISprite>();

        for (int i = 1; i < dashAmount; i++) {
            GameObject emptyDash = Instantiate(protoEmptyDash) as GameObject;
            emptyDash.transform.parent = protoEmptyDash.transform.parent;
            GameObject fullDash = Instantiate(protoFullDash) as GameObject;
            fullDash.transform.parent = protoFullDash.transform.parent;
            // Clones start at zero scale, and the full ones also start inactive; DisplayDashes,
            // AddDash and SetMaxMeters tween them into view later.
            fullDash.transform.localScale = emptyDash.transform.localScale = Vector3.zero;
            fullDash.gameObject.SetActive(false);
            // Each clone sits dashDistance above the previous one in the parent's local space, so
            // dash i is at local height dashDistance * i.
            fullDash.transform.localPosition = emptyDash.transform.localPosition = Vector3.up * dashDistance * i;
            emptyDashes[i] = emptyDash.GetComponent<UISprite>();
            fullDashes[i] = fullDash.GetComponent<UISprite>();
        }
        StartCoroutine(DisplayDashes());
    }

    public void Hide() {
        iTween.MoveTo(gameObject, new iTween.ArgumentData("position", Vector3.up * -1600, "islocal", true, "duration", 0.5f, "easetype", iTween.EaseType.easeInBack, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
    }

    public void Remove() {
        gameObject.SetActive(false);
    }

    public void Show() {
        iTween.MoveTo(gameObject, new iTween.ArgumentData("position", Vector3.up * 81, "islocal", true, "duration", 0.5f, "easetype", iTween.EaseType.easeOutBack, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
    }

    public void SetCurrentMeters(float meters) {
        if (gameObject.active == false) {
            return;
        }
        // Only a changed value does any work, so repeated calls with the same height start no
        // coroutine and leave the label untouched.
        if (this.currentMeters != meters) {
            int prevHeight = Mathf.Min(Mathf.CeilToInt(currentMeters * metersToDashes), dashAmount);
            int height = Mathf.Min(Mathf.CeilToInt(meters * metersToDashes), dashAmount);
            if (height > prevHeight) {
                // Stopping first keeps at most one fill animation running; when a grow is cut
                // short by a shrink, or the other way round, the replacement works from the counts
                // computed here.
                StopAllCoroutines();
                StartCoroutine(AddDash(height));
            } else if (height < prevHeight) {
                StopAllCoroutines();
                StartCoroutine(RemoveDash(prevHeight, height));
            }
            // Going above the stored best moves the high-score mark and tints the meter label,
            // though SetMaxMeters still ignores a rise that stays within the same dash.
            if (meters > currentMaxMeters) {
                SetMaxMeters(meters);
                meterText.color = highscoreColor;
            } else {
                meterText.color = normalColor;
            }
            currentMeters = meters;
            // SetMaxMeters above reads this prefix as it was set by an earlier call, because this
            // assignment runs after that call.
            highscoreString = Localization.Localize("HIGHSCORE");
            meterText.text = Localization.Localize("METERS_SHORT", Mathf.RoundToInt(meters));
        }
    }

    public void SetMaxMeters(float maxMeters) {
        // Nothing changes for an equal value or a bar with no dashes; beyond that, the best only
        // moves when it reaches a higher dash.
        if (currentMaxMeters == maxMeters || dashAmount == 0) {
            return;
        }

        int prevHeight = Mathf.Min(Mathf.CeilToInt(currentMaxMeters * metersToDashes), dashAmount);
        int height = Mathf.Min(Mathf.CeilToInt(maxMeters * metersToDashes), dashAmount);

        // With 0.5 dashes per meter and a best of 7.2 m (4 dashes), 7.8 m gives CeilToInt(3.9) = 4
        // and is dropped, while 8.2 m gives 5 and is stored.
        if (height <= 0 || height <= prevHeight) {
            return;
        }

        currentMaxMeters = maxMeters;
        // The F format prints two decimals after the localized prefix, for example 8.20m.
        highscoreText.text = string.Format(highscoreString + "{0:F}m", currentMaxMeters);
        // Once the arrays exist, the old top dash reverts to the normal colour, and the dash at
        // index height - 1 takes the high-score colour and is tweened to full scale.
        if (fullDashes != null) {
            UISprite prevDash = fullDashes[Mathf.Max(prevHeight - 1, 0)];
            prevDash.color = normalColor;
            UISprite dash = fullDashes[height - 1];
            dash.color = highscoreColor;
            iTween.ScaleTo(dash.gameObject, new iTween.ArgumentData("scale", Vector3.one, "islocal", true, "duration", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        }
    }

    private IEnumerator DisplayDashes() {
        // Slides the bar in over 1.5 s, then after a 2 s pause grows the empty dashes from the
        // bottom, one every 0.03 s.
        iTween.MoveTo(gameObject, new iTween.ArgumentData("position", Vector3.up * 81, "islocal", true, "duration", 1.5f, "easetype", iTween.EaseType.easeOutBack, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        yield return new WaitForSeconds(2.0f);

        iTween.ArgumentData data = new iTween.ArgumentData("scale", Vector3.one, "islocal", true, "duration", 0.8f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG });
        int currentHeight = Mathf.Min(Mathf.CeilToInt(currentMaxMeters * metersToDashes), dashAmount);
        for (int i = 0; i < dashAmount; i++) {
            UISprite dash = emptyDashes[i];
            iTween.ScaleTo(dash.gameObject, data);
            // During this sweep the full dash at the index equal to the best's dash count is shown
            // in the high-score colour. When the best fills the whole bar, the loop ends first and
            // no dash is marked.
            if (i == currentHeight) {
                UISprite highscoreDash = fullDashes[i];
                highscoreDash.gameObject.SetActive(true);
                iTween.ScaleTo(highscoreDash.gameObject, data);
                highscoreDash.color = highscoreColor;
            }
            yield return new WaitForSeconds(0.03f);
        }
    }

    private IEnumerator AddDash(int height) {
        // The marker moves to the world position of the top full dash it will reach, is enlarged
        // to 1.5 while the dashes fill, and is set back to 1 after the sound.
        height = Mathf.Clamp(height, 0, this.fullDashes.Length);
        iTween.MoveTo(meterObject.gameObject, new iTween.ArgumentData("position", fullDashes[height - 1].transform.position, "duration", 0.2f, "easetype", iTween.EaseType.easeOutSine, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        iTween.ScaleTo(meterObject.gameObject, new iTween.ArgumentData("scale", Vector3.one * 1.5f, "islocal", true, "duration", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        iTween.ArgumentData data = new iTween.ArgumentData("scale", Vector3.one, "islocal", true, "duration", 0.5f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG });
        // Every dash from the bottom is re-tweened, not only the new ones, so dashes left
        // part-scaled by an interrupted routine are brought to full size here.
        for (int i = 0; i < height; i++) {
            UISprite dash = fullDashes[i];
            fullDashes[i].gameObject.SetActive(true);
            iTween.ScaleTo(dash.gameObject, data);
            yield return new WaitForSeconds(0.05f);
        }
        AudioController.Play("lightup_ping", this.transform.position, null, 1F, 0, 0);

        iTween.ScaleTo(meterObject.gameObject, new iTween.ArgumentData("scale", Vector3.one, "islocal", true, "duration", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
    }

    private IEnumerator RemoveDash(int prevHeight, int height) {
        // Dashes from the starting index down to and including index height are scaled to zero,
        // which leaves indices 0 to height - 1 visible.
        height = Mathf.Clamp(height, 0, this.fullDashes.Length);
        iTween.ArgumentData data = new iTween.ArgumentData("scale", Vector3.zero, "islocal", true, "duration", 0.5f, "easetype", iTween.EaseType.easeInBack, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG });
        int currentMax = Mathf.Min(Mathf.CeilToInt(currentMaxMeters * metersToDashes), dashAmount);
        // Starts from the last index this routine shrank when that is above prevHeight, then caps
        // the start at the last array slot.
        if (lastRemovedDash > prevHeight) {
            prevHeight = lastRemovedDash;
        }
        if (prevHeight >= this.fullDashes.Length) {
            prevHeight = this.fullDashes.Length - 1;
        }
        for (int i = prevHeight; i >= height; i--) {
            // The dash at currentMax - 1 marks the best and is skipped. Shrinking from 6 down to 3
            // with a best of 5 dashes shrinks indices 6, 5 and 3, while 4 stays.
            if(i == currentMax - 1){
                continue;
            }
            UISprite dash = fullDashes[i];
            iTween.ScaleTo(dash.gameObject, data);
            lastRemovedDash = i;
            yield return new WaitForSeconds(0.05f);
        }

        // After the shrink, the marker moves to the new top dash and briefly squashes to half size
        // before returning to full scale 0.2 s later.
        iTween.MoveTo(meterObject.gameObject, new iTween.ArgumentData("position", fullDashes[height - 1].transform.position, "duration", 0.2f, "easetype", iTween.EaseType.easeOutSine, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        iTween.ScaleTo(meterObject.gameObject, new iTween.ArgumentData("scale", Vector3.one * 0.5f, "islocal", true, "duration", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
        yield return new WaitForSeconds(0.2f);
        iTween.ScaleTo(meterObject.gameObject, new iTween.ArgumentData("scale", Vector3.one, "islocal", true, "duration", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "ignoretimescale", true, "tags", new string[] { TWEEN_TAG }));
    }
}
