// Stand-in for the EZCameraShake library: a small working camera shaker. It moves its own object off
// its rest place (relative to its parent) by a random offset that rises to the magnitude and falls back.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        Vector3 rest;
        float start, fadeIn, fadeOut, magnitude;
        bool shaking;

        public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            if (!shaking)
            {
                rest = transform.localPosition;
            }
            shaking = true;
            start = Time.time;
            this.magnitude = magnitude;
            fadeIn = fadeInTime;
            fadeOut = fadeOutTime;
        }

        void Update()
        {
            if (!shaking)
            {
                return;
            }
            float t = Time.time - start;
            float size = t < fadeIn ? magnitude * t / fadeIn : magnitude * (1 - (t - fadeIn) / fadeOut);
            shaking = t < fadeIn + fadeOut;
            Vector3 direction = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
            transform.localPosition = shaking ? rest + direction * size : rest;
        }
    }
}
