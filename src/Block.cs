/*
 * Base for all grid pieces: it reads its cell from the transform through GridManager, snaps to
 * that cell's centre at Start and remembers the cell as its reset point. Each move first updates
 * the GridManager record from the current cell to the target, then moves the transform either
 * instantly or with a tween. Grid lookups therefore see the new cell before the motion ends.
 * SetDefault sends the block back to the remembered cell and reactivates it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public abstract class Block : MonoBehaviour
{
    public enum BlockType { Number, True, False, Wall, Code, Equals, Door, Conveyor, Heavy}
    
    [Header("Block Settings")]
    [SerializeField] protected bool isMovable = false;
    [SerializeField] protected Block.BlockType blockType;
    
    /// <summary>
    /// Cell recorded by SyncPositionToGrid; SetDefault moves the block back here.
    /// </summary>
    private Vector2Int OriginalPos;

    [Header("Movement Settings")] [SerializeField] protected Ease moveEase = Ease.InOutQuad ;
    protected bool isMoving = false;
    public bool isWall =true;
    public Vector2Int GridPosition 
    { 
        get 
        { 
            if (GridManager.Instance != null)
                return GridManager.Instance.WorldToGrid(transform.position);
            // Without a GridManager the cell falls back to truncated world coordinates, e.g. (2.7,
            // -0.4) becomes (2, 0).
            return new Vector2Int((int)transform.position.x, (int)transform.position.y);
        }
    }
    
    public bool IsMovable 
    { 
        get => isMovable; 
        set => isMovable = value; 
    }
    
    public bool IsMoving => isMoving;
    public BlockType BlockTypeValue => blockType;

    protected virtual void Start()
    {
        SyncPositionToGrid();
    }

    public void SyncPositionToGrid()
    {
        if (GridManager.Instance != null)
        {
            Vector2Int gridPos = GridManager.Instance.WorldToGrid(transform.position);
            transform.position = GridManager.Instance.GridToWorld(gridPos);
            OriginalPos = gridPos;            
            Debug.Log($"좌표 동기화 완료: {gridPos}");
        }
    }
    
    public void SetPosition(Vector2Int targetGridPos)
    {
        if (GridManager.Instance != null)
        {
            GridManager.Instance.UpdateBlockPosition(this, GridPosition, targetGridPos);
        }
        
        Vector3 targetWorldPos = GridManager.Instance.GridToWorld(targetGridPos);
        transform.position = targetWorldPos;
    }
    
    public IEnumerator MoveToPosition(Vector2Int targetGridPos, System.Action callback = null)
    {
        // isMoving stays true from here until the tween completes, so IsMoving covers the whole
        // animation.
        isMoving = true;

        if (GridManager.Instance != null)
        {
            GridManager.Instance.UpdateBlockPosition(this, GridPosition, targetGridPos);
        }

        Vector3 targetWorldPos = GridManager.Instance.GridToWorld(targetGridPos);

        // Waits for the DOTween move lasting GameVar.blockMoveTime; the callback runs only after
        // isMoving is cleared.
        yield return transform.DOMove(targetWorldPos, GameVar.blockMoveTime)
                              .SetEase(moveEase)
                              .WaitForCompletion();
        isMoving = false;

        callback?.Invoke();
    }

    protected virtual void OnDrawGizmos()
    {
        if (Application.isPlaying && GridManager.Instance != null)
        {
            Gizmos.color = isMovable ? Color.green : Color.red;
            Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(GridPosition), Vector3.one * 0.8f);
        }
    }
    public void SetDefault()
    {
        if (GridManager.Instance != null)
        {
            // The block is re-registered from its current cell to its original cell before the
            // transform moves. It is then reactivated, which also restores a door hidden by
            // DoorBlock.Open.
            GridManager.Instance.UpdateBlockPosition(this, this.GridPosition, OriginalPos);
        }

        transform.position = GridManager.Instance.GridToWorld(OriginalPos);
        gameObject.SetActive(true); 
    } 
}
