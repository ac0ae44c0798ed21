/*
 * Immovable Heavy block; its type and flag are set before the base Start snaps it to the grid.
 */
using UnityEngine;

public class HeavyBlock : Block
{
    protected override void Start()
    {
        blockType = BlockType.Heavy;
        isMovable = false;
        base.Start();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }
}
