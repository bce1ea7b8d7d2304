/*
 * Shakes this object in a coroutine. For the given duration, each frame it eases toward a random
 * offset of up to magnitude plus a shrinking kick. It then eases back to its starting local
 * position and snaps there once within 0.1 units.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScreenShake : MonoBehaviour {

    public void StartShake(float magnitude, float duration)
    {
        StartCoroutine(Shake(Vector3.zero, magnitude, duration, 3.0f));
    }

    public void StartShake(Vector3 kick, float magnitude, float duration)
    {
        StartCoroutine(Shake(kick, magnitude, duration, 5.0f));
    }

    private IEnumerator Shake(Vector3 kick, float magnitude, float duration, float smoothness)
    {
        // The local position is captured so the return phase can restore it, even though the shake
        // phase moves the world position.
        Vector3 startPos = transform.localPosition;

        while (duration > 0.0f)
        {
            yield return new WaitForEndOfFrame();

            transform.position = Vector3.Lerp(transform.position, kick + transform.position + Random.insideUnitSphere * magnitude, Time.deltaTime * smoothness);
            duration -= Time.deltaTime;
            // The kick loses its own share each frame, so a kick of 10 at 0.1 s per frame becomes
            // 9 and then 8.1.
            kick -= kick * Time.deltaTime;
        }

        while (Vector3.Distance(transform.localPosition, startPos) > 0.1f)
        {
            yield return new WaitForEndOfFrame();

            transform.localPosition = Vector3.Lerp(transform.localPosition, startPos, Time.deltaTime * smoothness);
        }

        transform.localPosition = startPos;
    }
}
