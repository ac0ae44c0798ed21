/*
 * Immovable Wall-type block, set up after the base grid sync.
 */
using UnityEngine;

public class WallBlock : Block
{
    protected override void Start()
    {
        base.Start();
        isMovable = false;
        blockType = BlockType.Wall;
    }

}
