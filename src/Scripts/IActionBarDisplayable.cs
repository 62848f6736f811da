/*
 * Implementers supply three sprites: a big icon, a small one and a cut small one.
 */
using UnityEngine;

public interface IActionBarDisplayable
{
    Sprite GetBigIcon();
    Sprite GetSmallIcon();
    Sprite GetCutSmallIcon();
}
