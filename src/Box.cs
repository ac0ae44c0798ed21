/*
 * Pushable object that tints itself and sets IsOnGoal when its cell holds a tile on GridManager's
 * goal tilemap. The check runs once at Start and again after each completed move. The flag
 * therefore reflects the last resting cell, not the positions passed during a tween.
 */
using System.Collections;
using UnityEngine;

public class Box : MovableObject
{
    [Header("Visual Feedback")] [SerializeField]
    private Color normalColor = Color.white;

    [SerializeField] private Color onGoalColor = new Color(0.5f, 1f, 0.5f);
    [SerializeField] private SpriteRenderer spriteRenderer;

    private bool isOnGoal = false;


    public bool IsOnGoal => isOnGoal;

    void Start()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        UpdateGoalStatus();
    }

    protected override void OnMoveComplete()
    {
        base.OnMoveComplete();
        UpdateGoalStatus();
    }

    private void UpdateGoalStatus()
    {
        if (GridManager.Instance == null) return;

        // The grid cell is used directly as a tilemap cell with z 0, so the grid and the goal
        // tilemap must share the same cell origin.
        Vector3Int cellPosition = new Vector3Int(GridPosition.x,  GridPosition.y, 0);
        isOnGoal = GridManager.Instance.goalTilemap.HasTile(cellPosition);

        if (spriteRenderer != null)
        {
            spriteRenderer.color = isOnGoal ? onGoalColor : normalColor;
        }

        if (isOnGoal)
        {
            Debug.Log($"<color=green>박스가 목표 지점에 도달했습니다!</color> 위치: {GridPosition}");
        }
    }

    /// <summary>
    /// Overload that forwards to the base move with no completion callback.
    /// </summary>
    public new IEnumerator MoveToPosition(Vector2Int targetGridPos)
    {
        return MoveToPosition(targetGridPos, null);
    }

    protected override void OnDrawGizmos()
    {
        if (Application.isPlaying && GridManager.Instance != null)
        {
            Gizmos.color = isOnGoal ? Color.green : Color.cyan;
            Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(GridPosition), Vector3.one * 0.85f);
        }
    }
}
