/*
 * Places one small monster HUD buff icon in a horizontal row: each index gets a slot BuffViewWidth
 * apart, mirrored to the left when stackToTheRight is false, plus the caller's offset, with z
 * dropping by one per index.
 */
using UnityEngine;

public class BuffViewMonsterHUD : BuffView
{
    [Space]
    [Header("Monster HUD Settings")]
    public int BuffViewWidth = 11;
    public bool stackToTheRight = true;

    public override void Init(BuffInstance buff, BuffContainer buffContainer)
    {
        base.Init(buff, buffContainer);
        Icon.sprite = buff.Buff.MonsterHUDIconSmall;
    }

    public override void UpdatePosition(int index, int buffsPerRow, Vector3 offset)
    {
        // Wraps the index by buffsPerRow before scaling, e.g. index 7 with 6 per row gives 7 % 6 =
        // 1, times 11 = x of 11; no y is added per row here.
        int xPositionIndex = index % buffsPerRow * BuffViewWidth;
        if (!stackToTheRight)
            xPositionIndex *= -1;

        Vector3 targetPos = new Vector3(xPositionIndex, 0, 0) + offset;
        targetPos.z = -1 - index;

        this.transform.localPosition = targetPos;
    }
}
