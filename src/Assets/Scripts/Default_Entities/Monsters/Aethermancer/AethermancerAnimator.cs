using UnityEngine;

public class AethermancerAnimator : MonsterAnimator
{
    /// <summary>
    /// Unity still invokes these empty messages, and Update runs every frame.
    /// </summary>
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
