/*
 * Fixed Door-type block; Open plays the door sound and deactivates the object, and
 * Block.SetDefault reactivates it.
 */
using UnityEngine;

public class DoorBlock : Block
{
    protected override void Start()
    {
        base.Start();
        isMovable = false;
        blockType = BlockType.Door;
    }

    public void Open()
    {
        Debug.Log($"<color=green>문이 열렸습니다!</color> 위치: {GridPosition}");
        AudioManager.Instance?.PlaySFX("OpenDoor");
        gameObject.SetActive(false);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }
}
