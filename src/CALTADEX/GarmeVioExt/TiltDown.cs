using UnityEngine;

namespace CALTADEX.GarmeVioExt
{
    /// <summary>
    /// Rocks its object to and fro around z while enabled and puts it back when disabled.
    /// </summary>
    public class TiltDown : MonoBehaviour
    {
        // The largest tilt in degrees, and swings per second.
        public float angle = 8f;

        public float speed = 0.5f;

        Quaternion rest;

        float time;

        void OnEnable()
        {
            rest = transform.localRotation;
            time = 0;
        }

        void Update()
        {
            time += Time.deltaTime;
            float z = angle * Mathf.Sin(time * speed * 2 * Mathf.PI);
            transform.localRotation = rest * Quaternion.Euler(0, 0, z);
        }

        void OnDisable()
        {
            transform.localRotation = rest;
        }
    }
}
