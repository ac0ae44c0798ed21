/*
 * Keeps a singleton map from grid cell to the movable object standing there. Objects are added by
 * registration or a full scene rescan, moved by UpdateObjPosition, and looked up by cell, with
 * null for an empty cell. Each cell holds at most one object, and a later write to a cell replaces
 * the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveableObjManager : MonoBehaviour
{
    public static MoveableObjManager Instance { get; private set; }

    private Dictionary<Vector2Int, MovableObject> objPositions = new Dictionary<Vector2Int, MovableObject>();

    private void Awake()
    {
        // The first instance becomes the singleton; any later one destroys its own game object.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    // 레벨 재시작 시 오브젝트 딕셔너리 초기화 및 재등록
    public void RefreshAllBlocks()
    {
        // Clearing first drops stale cells; the rescan then re-adds objects at their current
        // positions, and inactive ones are not found.
        objPositions.Clear();
        MovableObject[] allBlocks = FindObjectsByType<MovableObject>(FindObjectsSortMode.None);
        foreach (var block in allBlocks)
        {
            RegisterBlock(block);
        }
    }

    // 블록 등록
    public void RegisterBlock(MovableObject block)
    {
        if (block != null)
        {
            // The indexer overwrites any object already stored at this cell.
            objPositions[block.GridPosition] = block;
        }
    }

    // 블록 등록 해제
    public void UnregisterBlock(MovableObject block)
    {
        if (block != null && objPositions.ContainsKey(block.GridPosition))
        {
            objPositions.Remove(block.GridPosition);
        }
    }

    // 블록 위치 업데이트
    public void UpdateObjPosition(MovableObject movableObject, Vector2Int oldPosition, Vector2Int newPosition)
    {
        if (movableObject != null)
        {
            // 이전 위치에서 제거
            if (objPositions.ContainsKey(oldPosition))
            {
                // The old key is removed whatever object is stored there, then the new cell is
                // written; moving from (2,3) to (3,3) drops (2,3) and stores at (3,3).
                objPositions.Remove(oldPosition);
            }

            // 새 위치에 등록
            objPositions[newPosition] = movableObject;
        }
    }

    // 특정 위치의 블록 가져오기
    public MovableObject GetObjAtPosition(Vector2Int position)
    {
        if (objPositions.TryGetValue(position, out MovableObject block))
        {
            return block;
        }
        return null;
    }
}
