/*
 * Movable block that marks itself True at Start, after the base grid sync.
 */
using UnityEngine;

public class TrueBlock : Block
{
    protected override void Start()
    {
        base.Start();
        isMovable = true;
        blockType = BlockType.True;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }
}
