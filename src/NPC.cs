/*
 * A grid unit the player can steer once it carries an if or for type. A typed NPC sets its sprite
 * and registers with the character switcher at start; ApplyItem turns an untyped NPC into a typed
 * one, registers it and switches control to it. While input is enabled, each frame reads the held
 * direction key and tries one step, checking walls, the player, other NPCs and blocks, and pushing
 * a single movable block when one is in the way.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class NPC : MovableObject
{
    /// <summary>
    /// None means the NPC is not controllable and may still receive an item.
    /// </summary>
    public enum NPCType
    {
        None,
        IfStatement,
        ForStatement,
    }

    [Header("NPC Settings")]
    [SerializeField]
    private NPCType npcType = NPCType.None;

    /// <summary>
    /// Set by SetInputEnabled; Update ignores keys while this is false.
    /// </summary>
    [SerializeField]
    private bool inputEnabled = false;

    [Header("NPC Sprites")]
    [SerializeField]
    private Sprite noneSprite;
    
    [SerializeField]
    private Sprite ifSprite;
    
    [SerializeField]
    private Sprite forSprite;

    [SerializeField]
    private Animator animator;

    private SpriteRenderer spriteRenderer;

    public NPCType Type
    {
        get => npcType;
        set => npcType = value;
    }

    public bool IsControllable => npcType != NPCType.None;

    private void Start()
    {
        // The renderer is fetched before UpdateSprite runs, since UpdateSprite does nothing
        // without it.
        spriteRenderer = GetComponent<SpriteRenderer>();
        SyncPositionToGrid();

        // Only NPCs placed with a type register at start; untyped ones register later through
        // ApplyItem.
        if (npcType == NPCType.IfStatement)
        {
            UpdateSprite(ifSprite);

            if (CharacterSwitchManager.Instance != null)
            {
                CharacterSwitchManager.Instance.RegisterNPC(this);
            }
        }
        else if (npcType == NPCType.ForStatement)
        {
            UpdateSprite(forSprite);

            if (CharacterSwitchManager.Instance != null)
            {
                CharacterSwitchManager.Instance.RegisterNPC(this);
            }
        }
    }

    private void Update()
    {
        // Skipping while isMoving means a held key steps once per finished move instead of every
        // frame.
        if (!inputEnabled || isMoving || !IsControllable)
            return;

        // While the engine's runLogic flag is set, manual movement pauses.
        if (CodeExecutionEngine.Instance.runLogic)
            return;

        HandleMovementInput();
    }

    private void HandleMovementInput()
    {
        Vector2Int direction = Vector2Int.zero;

        // Keys are polled as held, and the first match wins, so up beats down, then left, then
        // right.
        if (UnityEngine.InputSystem.Keyboard.current.wKey.isPressed || UnityEngine.InputSystem.Keyboard.current.upArrowKey.isPressed)
            direction = Vector2Int.up;
        else if (UnityEngine.InputSystem.Keyboard.current.sKey.isPressed || UnityEngine.InputSystem.Keyboard.current.downArrowKey.isPressed)
            direction = Vector2Int.down;
        else if (UnityEngine.InputSystem.Keyboard.current.aKey.isPressed || UnityEngine.InputSystem.Keyboard.current.leftArrowKey.isPressed)
            direction = Vector2Int.left;
        else if (UnityEngine.InputSystem.Keyboard.current.dKey.isPressed || UnityEngine.InputSystem.Keyboard.current.rightArrowKey.isPressed)
            direction = Vector2Int.right;

        if (direction != Vector2Int.zero)
        {
            TryMove(direction);
        }
    }

    private void TryMove(Vector2Int direction)
    {
        Vector2Int targetPos = GridPosition + direction;

        // 이동 가능 체크
        if (!GridManager.Instance.IsWalkable(targetPos))
            return;

        // 플레이어 체크
        Character player = FindAnyObjectByType<Character>();
        // The player is looked up on every move attempt, and its cell blocks the step.
        if (player != null && player.GridPosition == targetPos)
        {
            Debug.Log("<color=orange>플레이어가 있어서 이동할 수 없습니다!</color>");
            return;
        }

        // NPC끼리 충돌 체크
        if (IsOtherNPCAtPosition(targetPos))
        {
            Debug.Log("<color=orange>다른 NPC가 있어서 이동할 수 없습니다!</color>");
            return;
        }

        // 블록 체크 (밀 수 있음)
        Block block = GridManager.Instance.GetMovableBlockAtPosition(targetPos);
        // A block in the target cell turns the step into a push; if the push is refused the NPC
        // stays put.
        if (block != null)
        {
            TryPushBlock(block, direction);
        }
        else
        {
            StartCoroutine(MoveToPosition(targetPos));
        }
    }

    private bool IsOtherNPCAtPosition(Vector2Int pos)
    {
        // Every NPC in the scene is scanned, excluding this one.
        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);
        foreach (var npc in npcs)
        {
            if (npc != this && npc.GridPosition == pos)
                return true;
        }
        return false;
    }

    #region Push

    /// <summary>
    /// A push needs a movable block and a free cell behind it with no wall, block, NPC or player;
    /// for an NPC at (2,2) pushing right, the block at (3,2) needs (4,2) free, so chains are
    /// refused.
    /// </summary>
    private bool TryPushBlock(Block block, Vector2Int direction)
    {
        // 블록이 이동 가능한지 확인
        if (!block.IsMovable)
        {
            Debug.Log("<color=orange>이 블록은 밀 수 없습니다! (컨베이어 벨트를 사용하세요)</color>");
            return false;
        }

        Vector2Int blockTargetPos = block.GridPosition + direction;

        // 블록이 밀릴 위치가 비어있는지(벽, 맵 범위 밖) 확인
        if (!GridManager.Instance.IsWalkable(blockTargetPos))
        {
            Debug.Log("<color=orange>블록 뒤가 막혀있습니다!</color>");
            return false;
        }

        // 블록 뒤에 다른 블록이 있으면 밀 수 없음
        if (GridManager.Instance.GetBlockAtPosition(blockTargetPos) != null)
        {
            Debug.Log("<color=orange>블록을 연쇄로 밀 수 없습니다!</color>");
            return false;
        }

        // 블록 뒤에 다른 npc가 있으면 밀 수 없음
        if (IsNPCAtPosition(blockTargetPos))
        {
            Debug.Log("<color=orange>npc 때문에 밀 수 없습니다!</color>");
            return false;
        }

        // 블록 뒤에 플레이어가 있으면 밀 수 없음
        Character player = FindAnyObjectByType<Character>();
        if (player != null && player.GridPosition == blockTargetPos)
        {
            Debug.Log("<color=orange>플레이어 때문에 밀 수 없습니다!</color>");
            return false;
        }

        StartCoroutine(MoveWithBlock(direction, block, blockTargetPos));
        return true;
    }

    private IEnumerator MoveWithBlock(Vector2Int direction, Block block, Vector2Int blockTargetPos)
    {
        Vector2Int oldBlockPos = block.GridPosition;

        // 블록 위치 즉시 업데이트 (충돌 방지)
        if (GridManager.Instance != null)
        {
            // The block's grid entry moves before any animation, so checks made during the tween
            // already see it at its new cell.
            GridManager.Instance.UpdateBlockPosition(block, oldBlockPos, blockTargetPos);
        }

        // 블록 이동 시작 (비동기)
        StartCoroutine(block.MoveToPosition(blockTargetPos));

        // NPC 이동
        yield return MoveToPosition(GridPosition + direction);

        // Logged once the NPC's tween ends; the block's coroutine runs on its own.
        Debug.Log($"<color=cyan>NPC 블록 밀기 성공!</color> {oldBlockPos} → {blockTargetPos}");
    }

    #endregion

    // 특정 위치의 npc 가져오기
    private NPC GetNPCAtPosition(Vector2Int pos)
    {
        // Unlike IsOtherNPCAtPosition, this includes the calling NPC itself.
        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);
        foreach (var npc in npcs)
        {
            if (npc.GridPosition == pos)
                return npc;
        }
        return null;
    }

    // 특정 위치에 npc 있는지 확인
    private bool IsNPCAtPosition(Vector2Int pos)
    {
        return GetNPCAtPosition(pos) != null;
    }

    #region npc type 변경

    // 아이템 적용 (NPC 타입 변경)
    public void ApplyItem(ItemType itemType)
    {
        // Any typed NPC refuses a second item, so the type can be set only once.
        if (npcType != NPCType.None)
        {
            Debug.LogWarning("아이템을 적용할 수 없습니다. (이미 적용되었음)");
            return;
        }

        // 아이템 타입에 따라 NPC 타입 변경
        if (itemType == ItemType.IfStatement)
        {
            npcType = NPCType.IfStatement;
            UpdateSprite(ifSprite);
            Debug.Log($"<color=cyan>NPC에게 if문 적용!</color> 위치: {GridPosition}");
        }
        else if (itemType == ItemType.ForStatement)
        {
            npcType = NPCType.ForStatement;
            UpdateSprite(forSprite);
            Debug.Log($"<color=magenta>NPC에게 for문 적용!</color> 위치: {GridPosition}");
        }

        // CharacterSwitchManager에 등록
        if (CharacterSwitchManager.Instance != null)
        {
            // Registration comes before switching so the switcher knows this NPC when control
            // moves to it.
            CharacterSwitchManager.Instance.RegisterNPC(this);
        }

        // 아이템 착용 즉시 해당 NPC로 시점 전환
        if (CharacterSwitchManager.Instance != null)
        {
            CharacterSwitchManager.Instance.SwitchToNPC(this);
        }

        // 효과음 재생
        AudioManager.Instance?.PlaySFX("Equip");
    }

    // 스프라이트 변경
    private void UpdateSprite(Sprite newSprite)
    {
        // A null renderer or sprite leaves the current sprite unchanged.
        if (spriteRenderer != null && newSprite != null)
        {
            spriteRenderer.sprite = newSprite;
        }
    }

    #endregion

    // 입력 활성화/비활성화
    public void SetInputEnabled(bool enabled)
    {
        // Besides gating Update, this fires the animator's "Selected" or "Idle" trigger when an
        // animator is assigned.
        inputEnabled = enabled;

        if (animator != null)
        {
            if (enabled)
            {
                animator.SetTrigger("Selected");
            }
            else
            {
                animator.SetTrigger("Idle");
            }
        }
    }

    /// <summary>
    /// Only delegates to the base grid-cell gizmo.
    /// </summary>
    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    public bool GetInputEnabled()
    {
        return inputEnabled;
    }
}
