/*
 * Makes a collectible grid object whose cell is always derived from its current transform. At
 * Start it snaps to that cell's centre. Pickup reports the item to ItemManager and deactivates it,
 * and SetDefault reactivates it for reuse.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    [Header("Item Settings")]
    [SerializeField] private ItemType itemType;

    public Vector2Int GridPosition
    {
        get
        {
            if (GridManager.Instance != null)
            {
                return GridManager.Instance.WorldToGrid(transform.position);
            }
            // Without a GridManager, the cast truncates toward zero, so x = -0.5 gives cell 0
            // rather than -1.
            return new Vector2Int((int)transform.position.x, (int)transform.position.y);
        }
    }

    public ItemType Type
    {
        get { return itemType; }
        set { itemType = value; }
    }

    void Start()
    {
        SyncPositionToGrid();
    }

    /// <summary>
    /// Reads the cell from the current transform and writes back that cell's centre, so a slightly
    /// offset item snaps into place.
    /// </summary>
    public void SyncPositionToGrid()
    {
        if (GridManager.Instance != null)
        {
            Vector3 worldPos = GridManager.Instance.GridToWorld(GridPosition);
            transform.position = worldPos;
        }
    }

    public void Pickup()
    {
        // Inactive items return early, so an item can be picked up only once until SetDefault
        // reactivates it.
        if (!gameObject.activeInHierarchy)
            return;

        Debug.Log($"<color=cyan>아이템 획득!</color> 타입: {itemType}, 위치: {GridPosition}");
        
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.OnItemPickedUp(this);
        }
        
        gameObject.SetActive(false);
    }

    void OnDrawGizmos()
    {
        if (Application.isPlaying && GridManager.Instance != null)
        {
            Gizmos.color = itemType == ItemType.IfStatement ? Color.blue : Color.magenta;
            Vector3 worldPos = GridManager.Instance.GridToWorld(GridPosition);
            Gizmos.DrawWireSphere(worldPos, 0.3f);
        }
    }

    public void SetDefault()
    {
        gameObject.SetActive(true);
    }
}
