/*
 * Moves this object back and forth between two offsets from its starting position, one leg every
 * TimeStartToEnd seconds of time since the app started.
 */
using UnityEngine;

public class MoveBetweenPoints : MonoBehaviour
{
    [Tooltip("Position relative to the transform")]
    public Vector3 StartPosition;
    [Tooltip("Position relative to the transform")]
    public Vector3 EndPosition;
    public float TimeStartToEnd;

    Vector3 absoluteStartPosition;
    Vector3 absoluteEndPosition;

    // Start is called before the first frame update
    void Start()
    {
        absoluteStartPosition = transform.position + StartPosition;
        absoluteEndPosition = transform.position + EndPosition;
    }

    // Update is called once per frame
    void Update()
    {
        float totalTime = Time.realtimeSinceStartup / TimeStartToEnd;
        // Even legs run from start to end and odd legs run back. With TimeStartToEnd set to 2, at
        // 3 seconds the object is on leg 1, running from end to start, and is at the midpoint.
        Vector3 startPosition = (int)totalTime % 2 == 0 ? absoluteStartPosition : absoluteEndPosition;
        Vector3 endPosition = (int)totalTime % 2 == 0 ? absoluteEndPosition : absoluteStartPosition;

        transform.position = Vector3.Lerp(startPosition, endPosition, Time.realtimeSinceStartup % TimeStartToEnd / TimeStartToEnd);
    }
}
