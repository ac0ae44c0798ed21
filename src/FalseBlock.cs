/*
 * Movable block that marks itself False at Start, after the base grid sync.
 */
using UnityEngine;

public class FalseBlock : Block
{
    protected override void Start()
    {
        base.Start();
        isMovable = true;
        blockType = BlockType.False;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }
}
