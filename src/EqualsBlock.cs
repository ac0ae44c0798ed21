/*
 * Fixed block that takes the Equals type at Start and keeps the base grid behaviour.
 */
using UnityEngine;


public class EqualsBlock : Block
{
    protected override void Start()
    {
        base.Start();
        isMovable = false;
        blockType = BlockType.Equals;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }
}
