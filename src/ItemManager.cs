using System.Collections.Generic;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
    public static ItemManager Instance { get; private set; }

    [Header("Inventory")]
    [SerializeField]
    private List<ItemType> playerInventory = new List<ItemType>();

    // 아이템 위치 추적용 (그리드 좌표 → Item)
    private Dictionary<Vector2Int, Item> itemPositions = new Dictionary<Vector2Int, Item>();

    /// <summary>
    /// Only the first instance survives. A later duplicate destroys its whole GameObject, including
    /// any other components on it.
    /// </summary>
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

    // 아이템 등록 (Item.Start()에서 호출)
    public void RegisterItem(Item item)
    {
        if (item == null)
            return;

        // Only one item is kept per cell, so registering at an occupied cell replaces the earlier
        // entry.
        itemPositions[item.GridPosition] = item;
    }

    // 아이템 등록 해제
    public void UnregisterItem(Item item)
    {
        if (item == null)
            return;

        // Removal goes by the item's current GridPosition, so it clears whatever entry is stored
        // at that cell.
        if (itemPositions.ContainsKey(item.GridPosition))
        {
            itemPositions.Remove(item.GridPosition);
        }
    }

    // 특정 위치의 아이템 조회
    public Item GetItemAtPosition(Vector2Int pos)
    {
        if (itemPositions.TryGetValue(pos, out Item item))
        {
            return item;
        }
        return null;
    }

    // 아이템 획득 (플레이어가 밟았을 때)
    public void PickupItem(Item item)
    {
        if (item == null)
            return;

        // 아이템 타입 가져오기
        ItemType pickedItemType = item.Type;

        // 인벤토리에 추가
        playerInventory.Add(pickedItemType);

        // 맵에서 제거
        UnregisterItem(item);

        // 효과음 재생
        AudioManager.Instance?.PlaySFX("ItemPickup");

        // 아이템 획득 팝업 표시 (UIManager가 자동으로 파괴 및 사운드 재생)
        UIManager.Instance?.ShowItemPopup(pickedItemType);

        Debug.Log($"<color=green>아이템 획득!</color> {pickedItemType} (인벤토리: {playerInventory.Count}개)");
    }

    // 아이템 획득 (별칭 - PickupItem과 동일)
    public void OnItemPickedUp(Item item)
    {
        PickupItem(item);
    }

    // 인벤토리에서 아이템 사용 (첫 번째 아이템)
    public ItemType? GetFirstItem()
    {
        // Returns null rather than a default ItemType when the inventory is empty.
        if (playerInventory.Count > 0)
        {
            return playerInventory[0];
        }
        return null;
    }

    // 특정 타입의 아이템 보유 확인
    public bool HasItemOfType(ItemType type)
    {
        return playerInventory.Contains(type);
    }

    // 아이템 제거 (사용 시)
    public void RemoveItem(ItemType itemType)
    {
        // Duplicates are kept in the list, so this removes only the first matching entry; for
        // example, [If, If] becomes [If].
        if (playerInventory.Contains(itemType))
        {
            playerInventory.Remove(itemType);
            Debug.Log($"<color=yellow>아이템 사용!</color> {itemType} (남은 개수: {playerInventory.Count}개)");
        }
    }

    // 인벤토리 초기화 (레벨 재시작 시)
    public void ClearInventory()
    {
        playerInventory.Clear();
    }

    // 맵의 모든 아이템 초기화 및 재등록 (레벨 재시작 시)
    public void RefreshAllItems()
    {
        itemPositions.Clear();

        // FindObjectsByType skips inactive objects by default, so items on disabled GameObjects
        // are not registered again.
        Item[] allItems = FindObjectsByType<Item>(FindObjectsSortMode.None);

        foreach (var item in allItems)
        {
            RegisterItem(item);
        }
    }

    // 모든 아이템 제거
    public void ClearAllItems()
    {
        itemPositions.Clear();
    }

    // 인벤토리 조회
    public IReadOnlyList<ItemType> GetInventory()
    {
        // The wrapper is a live view, so later adds and removes show through it.
        return playerInventory.AsReadOnly();
    }

    // 인벤토리에 아이템이 있는지
    public bool HasItems()
    {
        return playerInventory.Count > 0;
    }

    // 특정 아이템 타입 개수 확인
    public int GetItemCount(ItemType type)
    {
        int count = 0;
        foreach (var item in playerInventory)
        {
            if (item == type)
                count++;
        }
        return count;
    }
}
