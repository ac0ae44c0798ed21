// Stand-in for Unity's Grid and Tilemaps (UnityEngine.Grid / GridLayout, UnityEngine.Tilemaps):
// cell <-> world conversion from the grid's position, cell size and gap; tiles kept per cell.
using System;
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public enum CellLayout { Rectangle }
        public enum CellSwizzle { XYZ }

        // The grid this layout's cells belong to: itself, or the Grid above a Tilemap.
        internal Grid LayoutGrid
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Grid>() is Grid g) return g;
                return null;
            }
        }

        internal Vector3 CellOrigin(Vector3Int cell)
        {
            Grid g = LayoutGrid;
            return transform.position + new Vector3(cell.x * (g.cellSize.x + g.cellGap.x), cell.y * (g.cellSize.y + g.cellGap.y), 0);
        }
    }

    public class Grid : GridLayout
    {
        public Vector3 cellSize = new Vector3(1, 1, 0);
        public Vector3 cellGap = Vector3.zero;
        public CellLayout cellLayout;
        public CellSwizzle cellSwizzle;

        public Vector3 GetCellCenterWorld(Vector3Int position) =>
            CellOrigin(position) + new Vector3(cellSize.x / 2, cellSize.y / 2, 0);

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            // Only the grid's position is taken off. Unity's WorldToCell also applies the grid's
            // rotation and scale, and here z always comes back 0.
            return new Vector3Int((int)Math.Floor(local.x / (cellSize.x + cellGap.x)), (int)Math.Floor(local.y / (cellSize.y + cellGap.y)), 0);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject { }

    public class Tilemap : GridLayout
    {
        public enum Orientation { XY }

        public Vector3 tileAnchor = new Vector3(0.5f, 0.5f, 0);
        public Orientation orientation;
        internal readonly Dictionary<(int, int), TileBase> tiles = new Dictionary<(int, int), TileBase>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            // Only x and y key a tile here, so tiles at different z overwrite each other, unlike
            // Unity, which keeps them apart.
            if (tile == null) tiles.Remove((position.x, position.y));
            else tiles[(position.x, position.y)] = tile;
        }

        public bool HasTile(Vector3Int position) => tiles.ContainsKey((position.x, position.y));
        public void ClearAllTiles() => tiles.Clear();

        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            Vector3 size = LayoutGrid.cellSize;
            return CellOrigin(position) + new Vector3(tileAnchor.x * size.x, tileAnchor.y * size.y, 0);
        }
    }
}
