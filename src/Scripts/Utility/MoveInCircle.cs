/*
 * Moves this object around center in the XY plane, one full turn every timeForCircle real-time
 * seconds. The offset shifts the phase in whole turns, so 0.25 starts a quarter turn ahead.
 */
using UnityEngine;

public class MoveInCircle : MonoBehaviour
{
    public bool apply = true;
    public Transform center;
    public float radius;
    public float timeForCircle;
    public float offset;

    // Update is called once per frame
    void Update()
    {
        if (!apply)
        {
            return;
        }

        float angle = (Time.realtimeSinceStartup / timeForCircle) + offset;
        float x = Mathf.Cos(angle * Mathf.PI * 2) * radius;
        float y = Mathf.Sin(angle * Mathf.PI * 2) * radius;
        float z = 0f;
        transform.position = center.position + new Vector3(x, y, z);
    }
}
