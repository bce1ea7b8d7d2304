/*
 * Places a marker at a scaled input point kept within radius clamp, animates every GrayscaleEffect
 * when the marker enters or leaves the rim band, and tints the outer material by the marker's
 * distance from the centre.
 */
using UnityEngine;

public class ConcentricPoint : MonoBehaviour 
{
    [SerializeField]
    private float range;
    [SerializeField]
    private float clamp;
    [SerializeField]
    private Material outerMaterial;
    [SerializeField]
    private GrayscaleEffect[] grayScaleEffects;

    [SerializeField]
    private Color positiveColor, negativeColor;

    [SerializeField]
    private float fadeTimer;

    private bool grayscaleActive;
    private float lastTime;
    private float timeInCenter;

    public void Awake()
    {
        outerMaterial.SetColor("_TintColor", positiveColor);
    }

    public void SetPoint(float x, float y)
    {
        Vector3 oldPoint = new Vector3(x * range, y * range, 0);
        // Example: range 2, clamp 1, input (0.6, 0.8) gives (1.2, 1.6) of length 2, which is
        // clamped to length 1, so disToOuter is 0 and the grayscale branch runs.
        Vector3 newPoint = Vector3.ClampMagnitude(oldPoint, clamp);
        newPoint.z = -0.001f;
        this.transform.localPosition = newPoint;

        float disToOuter = Mathf.Abs(newPoint.magnitude - clamp);
        // grayscaleActive makes each effect animate only on entering or leaving the 0.1 band, not
        // every call.
        if(!grayscaleActive && disToOuter < 0.1f)
        {
            for(int i = 0; i < grayScaleEffects.Length; ++i)
            {
                grayScaleEffects[i].AnimateTo(0);
            }
            grayscaleActive = true;
        }
        else if(grayscaleActive && disToOuter >= 0.1f)
        {
            for (int i = 0; i < grayScaleEffects.Length; ++i)
            {
                grayScaleEffects[i].AnimateTo(1);
            }
            grayscaleActive = false;
        }

        // Lerp clamps its factor to 0..1. The length never exceeds clamp, so the tint reaches
        // negativeColor only when clamp is at least five times range.
        outerMaterial.SetColor("_TintColor", Color.Lerp(positiveColor, negativeColor, this.transform.localPosition.magnitude / (range*5)));
    }
}
