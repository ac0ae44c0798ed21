/*
 * Singleton that converts between grid cells and world positions through a Unity Grid and paints
 * ground, wall and goal tiles. It also keeps a dictionary from cell to Block, which
 * RefreshAllBlocks rebuilds from the scene. Register, Unregister and UpdateBlockPosition keep that
 * dictionary in step as blocks move. Walkability combines the wall tilemap with the Block
 * registered at a cell. Boxes are not in the registry and are looked up through GameManager's list
 * instead.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections.Generic;

public class GridManager : MonoBehaviour
{
    public static GridManager Instance { get; private set; }

    [Header("Grid Components")]
    public Grid grid;
    public Tilemap groundTilemap;
    public Tilemap wallTilemap;
    public Tilemap goalTilemap;

    [Header("Tile Assets")]
    public TileBase floorTile;
    public TileBase wallTile;
    public TileBase goalTile;

    /// <summary>
    /// Holds at most one block per cell; registering a second block at the same cell replaces the
    /// first.
    /// </summary>
    private Dictionary<Vector2Int, Block> blockPositions = new Dictionary<Vector2Int, Block>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Returns the cell centre, which WorldToGrid maps back to the same cell. With cell size 1 and
    /// the grid at the origin, (3, 2) becomes (3.5, 2.5, 0) and converts back to (3, 2).
    /// </summary>
    public Vector3 GridToWorld(Vector2Int gridPos)
    {
        return grid.GetCellCenterWorld(new Vector3Int(gridPos.x, gridPos.y, 0));
    }

    public Vector2Int WorldToGrid(Vector3 worldPos)
    {
        Vector3Int cellPos = grid.WorldToCell(worldPos);
        return new Vector2Int(cellPos.x, cellPos.y);
    }

    /// <summary>
    /// A wall tile always blocks. A registered block blocks only when it is immovable, active and
    /// flagged isWall. Boxes are not consulted here.
    /// </summary>
    public bool IsWalkable(Vector2Int gridPos)
    {
        Vector3Int tileCoord = new Vector3Int(gridPos.x, gridPos.y, 0);
        
        if (wallTilemap.HasTile(tileCoord))
            return false;

        Block block = GetBlockAtPosition(gridPos);
        if (block != null && !block.IsMovable && block.gameObject.activeInHierarchy && block.isWall)
            return false;

        return true;
    }

    public Box GetBoxAtPosition(Vector2Int gridPos)
    {
        if (GameManager.Instance == null)
            return null;

        foreach (var box in GameManager.Instance.GetAllBoxes())
        {
            if (box.GridPosition == gridPos)
                return box;
        }

        return null;
    }

    public void PlaceWall(Vector2Int gridPos)
    {
        Vector3Int tileCoord = new Vector3Int(gridPos.x, gridPos.y, 0);
        wallTilemap.SetTile(tileCoord, wallTile);
    }

    public void PlaceFloor(Vector2Int gridPos)
    {
        Vector3Int tileCoord = new Vector3Int(gridPos.x, gridPos.y, 0);
        groundTilemap.SetTile(tileCoord, floorTile);
    }

    public void PlaceGoal(Vector2Int gridPos)
    {
        Vector3Int tileCoord = new Vector3Int(gridPos.x, gridPos.y, 0);
        goalTilemap.SetTile(tileCoord, goalTile);
        // 목표 지점 아래에는 바닥 타일 배치 (타일이 없으면 Box가 떨어짐!)
        groundTilemap.SetTile(tileCoord, floorTile);
    }

    public void ClearAllTilemaps()
    {
        groundTilemap.ClearAllTiles();
        wallTilemap.ClearAllTiles();
        goalTilemap.ClearAllTiles();
    }

    public void RegisterBlock(Block block)
    {
        if (block != null)
        {
            blockPositions[block.GridPosition] = block;
        }
    }

    /// <summary>
    /// The entry is found by the block's current position alone, so whatever block is stored at
    /// that cell is removed.
    /// </summary>
    public void UnregisterBlock(Block block)
    {
        if (block != null && blockPositions.ContainsKey(block.GridPosition))
        {
            blockPositions.Remove(block.GridPosition);
        }
    }

    /// <summary>
    /// Removes the old key whichever block it holds, then writes the new key, overwriting any block
    /// already there.
    /// </summary>
    public void UpdateBlockPosition(Block block, Vector2Int oldPosition, Vector2Int newPosition)
    {
        if (block != null)
        {
            if (blockPositions.ContainsKey(oldPosition))
            {
                blockPositions.Remove(oldPosition);
            }
            blockPositions[newPosition] = block;
        }
    }

    public T GetBlockAtPosition<T>(Vector2Int pos) where T : Block
    {
        if (blockPositions.TryGetValue(pos, out Block block))
        {
            // Returns null when the stored block is not of type T, the same as an empty cell.
            return block as T;
        }
        return null;
    }

    public Block GetBlockAtPosition(Vector2Int pos)
    {
        if (blockPositions.TryGetValue(pos, out Block block))
        {
            return block;
        }
        return null;
    }

    public Block GetMovableBlockAtPosition(Vector2Int pos)
    {
        if (blockPositions.TryGetValue(pos, out Block block))
        {
            if (block.IsMovable)
            {
                return block;
            }
        }
        return null;
    }

    public void ClearAllBlocks()
    {
        blockPositions.Clear();
    }

    /// <summary>
    /// Clears the registry, then rescans every active Block. If two blocks share a cell, the one
    /// found last wins, and with unsorted search that order is not fixed.
    /// </summary>
    public void RefreshAllBlocks()
    {
        blockPositions.Clear();
        var blocks = FindObjectsByType<Block>(FindObjectsSortMode.None);
        foreach (var block in blocks)
        {
            RegisterBlock(block);
        }
    }
}
