/*
 * Fixed block whose inspector lists hold doors, conveyors and trigger offsets; at Start it forces
 * itself immovable with the Code type. Its gizmos mark its own cell in cyan and each trigger cell
 * in yellow.
 */
using System.Collections.Generic;
using UnityEngine;

public class CodeBlock : Block
{


    [Header("Code Block Settings")] [SerializeField]
    public List<DoorBlock> linkedDoors;

    [SerializeField] public List<ConveyorBelt> linkedConveyors;

    // set position from here
    [SerializeField] public List<Vector2Int> triggerPos;

    protected override void Start()
    {
        base.Start();
        isMovable = false;
        blockType = BlockType.Code;
    }

    protected override void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(transform.position, Vector3.one * 1f);

            Gizmos.color = Color.yellow;
            // In the editor each offset is added to the world position; during play it is added to
            // the grid cell, so at cell (3,2) an offset (1,0) marks cell (4,2).
            for (int i = 0; i < triggerPos.Count; i++)
            {
                Gizmos.DrawWireCube(transform.position + new Vector3(triggerPos[i].x, triggerPos[i].y, 0),
                    Vector3.one * 1f);
            }

            Gizmos.color = Color.cyan;
        }
        else if (Application.isPlaying && GridManager.Instance != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(GridPosition), Vector3.one * 1f);
            Gizmos.color = Color.yellow;
            for (int i = 0; i < triggerPos.Count; i++)
            {
                Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(GridPosition + triggerPos[i]), Vector3.one * 1f);
            }

            Gizmos.color = Color.cyan;
        }
    }
}
