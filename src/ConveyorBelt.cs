/*
 * Moves whatever sits on the cells in front of it along one axis. The belt covers length cells
 * starting one past its own cell. Start normalises the direction, spawns one belt sprite per cell
 * and gives them one shared scrolling material. MoveObjects scans those cells, moves each block
 * and movable object found there times cells along the direction when the target is walkable, and
 * waits for every move. With isReapeat set, an item that ends just past the belt goes back to the
 * first belt cell. The texture scrolls only while MoveObjects runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConveyorBelt : Block
{
    [Header("Conveyor Settings")] [SerializeField]
    private Vector2Int direction = Vector2Int.right;

    /// <summary>
    /// The Length setter keeps this at 1 or more, e.g. 0 or -2 stores 1; values set in the
    /// inspector bypass that clamp.
    /// </summary>
    [SerializeField] private int length = 3;

    [Header("Visual Settings")] [SerializeField]
    private float scrollSpeed = 0.5f;

    [SerializeField] private bool enableScrollAnimation = true;

    private List<SpriteRenderer> beltSprites = new List<SpriteRenderer>();
    [SerializeField] private SpriteRenderer horizontalBelt;
    [SerializeField] private SpriteRenderer verticalBelt;
    [SerializeField] private SpriteRenderer horizontalBelt2;
    [SerializeField] private SpriteRenderer verticalBelt2;
    
    /// <summary>
    /// Snapshot of the items on the belt cells, rebuilt at the start of each MoveObjects call and
    /// reused by its repeat step.
    /// </summary>
    private List<MovableObject> movableObjectsOnBelt = new List<MovableObject>();
    private List<Block> blocksOnBelt = new List<Block>();
    [SerializeField] private bool isReapeat = false ;

    private Material beltMaterial;
    /// <summary>
    /// True only while MoveObjects runs, which is the only time Update scrolls the texture.
    /// </summary>
    private bool runbelt = false;

    public Vector2Int Direction
    {
        get { return direction; }
        set { direction = value; }
    }

    public int Length
    {
        get { return length; }
        set { length = Mathf.Max(1, value); }
    }

    protected override void Start()
    {
        base.Start();
        isMovable = false;
        blockType = BlockType.Conveyor;

        NormalizeDirection();
        SetupSpriteAndAnimation();
    }

    /// <summary>
    /// Reduces any vector to a unit step along its larger axis, with ties and zero going vertical:
    /// (3,-5) becomes (0,-1), (2,2) becomes (0,1) and (0,0) becomes (0,-1).
    /// </summary>
    private void NormalizeDirection()
    {
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            direction = new Vector2Int(direction.x > 0 ? 1 : -1, 0);
        else
            direction = new Vector2Int(0, direction.y > 0 ? 1 : -1);
    }
    
    /// <summary>
    /// Clones the template that matches the direction once per cell and places clone i at local
    /// offset i+1, so length 3 to the left gives x = -1, -2, -3.
    /// </summary>
    private void SetupSpriteAndAnimation()
    {
        if (direction.x != 0)
        {
            if (direction.x > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    SpriteRenderer belt = Instantiate(horizontalBelt, transform);
                    belt.transform.localPosition = new Vector2((i + 1), 0);
                    belt.gameObject.SetActive(true);
                    beltSprites.Add(belt);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    SpriteRenderer belt = Instantiate(horizontalBelt2, transform);
                    belt.transform.localPosition = new Vector2(-(i + 1), 0);
                    belt.gameObject.SetActive(true);
                    beltSprites.Add(belt);
                }
            }
        }
        else
        {
            if (direction.y > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    SpriteRenderer belt = Instantiate(verticalBelt, transform);
                    belt.transform.localPosition = new Vector2(0, (i + 1));
                    belt.gameObject.SetActive(true);
                    beltSprites.Add(belt);
                }
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    SpriteRenderer belt = Instantiate(verticalBelt2, transform);
                    belt.transform.localPosition = new Vector2(0, -(i + 1));
                    belt.gameObject.SetActive(true);
                    beltSprites.Add(belt);
                }
            }
        }
        if (enableScrollAnimation)
        {
            // Every segment shares one material copied from horizontalBelt's, whatever the
            // direction; Repeat wrap lets the offset texture tile.
            beltMaterial = new Material(horizontalBelt.sharedMaterial);
            if (beltMaterial.mainTexture != null)
            {
                beltMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
            }

            foreach (SpriteRenderer belt in beltSprites)
            {
                belt.material = beltMaterial;
            }
        }
    }

    private void Update()
    {
        if (!enableScrollAnimation || beltMaterial == null) return;

        if (!runbelt)
            return;

        // The material's shader must expose _ScrollOffset; the offset falls along the belt
        // direction, e.g. speed 0.5 to the right lowers x by 0.5 per second.
        Vector2 offset = beltMaterial.GetVector("_ScrollOffset");
        
        if (direction.x != 0)
            offset.x -= scrollSpeed * direction.x * Time.deltaTime ;

        if (direction.y != 0)
            offset.y -=  scrollSpeed * direction.y * Time.deltaTime ;

        beltMaterial.SetVector("_ScrollOffset", offset);
    }

    private void OnDestroy()
    {
        if (beltMaterial != null) Destroy(beltMaterial);
    }

    public IEnumerator MoveObjects(int times)
    {
        RefreshObjectsOnBelt();
        runbelt = true;
        
        AudioManager.Instance?.PlaySFX("Belt");
        List<Coroutine> activeMoves = new List<Coroutine>();
        // Each item jumps straight to the cell times steps ahead, e.g. from (5,2) with direction
        // (1,0) and times 2 it goes to (7,2). Items whose target is not walkable stay put. The
        // loops run from the far end of the belt and start all moves in parallel.
        for (int i = blocksOnBelt.Count - 1; i >= 0; i--)
        {
            Block block = blocksOnBelt[i];
            if (block != null)
            {
                Vector2Int newPos = block.GridPosition + direction * times;
                if (GridManager.Instance.IsWalkable(newPos))
                {
                    activeMoves.Add(StartCoroutine(block.MoveToPosition(newPos)));
                }
            }
        }
        for (int i = movableObjectsOnBelt.Count - 1; i >= 0; i--)
        {
            MovableObject obj = movableObjectsOnBelt[i];
            if (obj != null)
            {
                Vector2Int newPos = obj.GridPosition + direction * times;
                if (GridManager.Instance.IsWalkable(newPos))
                {
                    activeMoves.Add(StartCoroutine(obj.MoveToPosition(newPos, null)));
                }
            }
        }

        // With nothing to move, the belt still takes one move duration, so callers wait the same
        // time either way.
        if (activeMoves.Count == 0)
        {
            yield return new WaitForSeconds(GameVar.blockMoveTime);
        }

        // Yielding on each coroutine in turn ends only after all the parallel moves have finished.
        foreach (var move in activeMoves)
        {
            yield return move;
        }
        
        // repeat check
        if (isReapeat)
        {
            // The cell right after the last belt cell: a belt at (0,0) pointing right with length
            // 3 covers (1,0) to (3,0), so lastPos is (4,0) and wrapped items land on (1,0).
            Vector2Int lastPos = GridPosition + direction * (length + 1);
            foreach (var obj in movableObjectsOnBelt)
            {
                // Only the first movable object found at the exit cell is wrapped, and only if it
                // was on the belt when this call started.
                if (obj.GridPosition == lastPos)
                {
                    Vector2Int repeatPos = GridPosition + direction;
                    obj.SetPosition(repeatPos);
                    break;
                }
            }

            Block blockAtLast = GridManager.Instance.GetBlockAtPosition(lastPos);
            // A block at the exit cell is wrapped only if it was on the belt when this call
            // started, and the belt itself is excluded.
            if (blockAtLast != null && blockAtLast != this && blocksOnBelt.Contains(blockAtLast))
            {
                Vector2Int repeatPos = GridPosition + direction;
                blockAtLast.SetPosition(repeatPos);
            }
        }

        runbelt = false;
    }

    private void RefreshObjectsOnBelt()
    {
        movableObjectsOnBelt.Clear();
        blocksOnBelt.Clear();

        // Both registries are checked at each belt cell, so one cell can add both a movable object
        // and a block.
        for (int i = 0; i < length; i++)
        {
            Vector2Int checkPos = GridPosition + direction * (i +1);

            MovableObject obj = MoveableObjManager.Instance.GetObjAtPosition(checkPos);
            if (obj != null)
            {
                movableObjectsOnBelt.Add(obj);
            }

            Block block = GridManager.Instance.GetBlockAtPosition(checkPos);
            if (block != null && block != this)
            {
                blocksOnBelt.Add(block);
            }
        }
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Vector3 dir = new Vector3(direction.x, direction.y, 0);

        if (!Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(transform.position, Vector3.one * 1f);

            Gizmos.color = Color.yellow;
            for (int i = 0; i < length; i++)
            {
                Gizmos.DrawWireCube(transform.position + dir * (i + 1), Vector3.one * 0.7f);
            }

            DrawArrowEditor(transform.position, dir, length);
        }
        else if (GridManager.Instance != null)
        {
            for (int i = 0; i < length; i++)
            {
                Vector2Int pos = GridPosition + direction * (i+1);
                Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(pos), Vector3.one * 0.7f);
            }

            Vector3 startPos = GridManager.Instance.GridToWorld(GridPosition);
            Vector3 worldDir = new Vector3(direction.x, direction.y, 0);
            DrawArrowEditor(startPos, worldDir, length);
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]

    private void DrawArrowEditor(Vector3 startPos, Vector3 dir, int beltLength)
    {
        
    }

}
