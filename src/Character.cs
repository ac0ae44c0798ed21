using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 플레이어 캐릭터 클래스
/// 키보드 입력, 이동, 아이템 상호작용 처리
/// </summary>
public class Character : MovableObject
{
    [Header("Input Settings")]
    private readonly float inputCooldown = 0.1f;    // 입력 쿨다운 (초) - 연속 이동 방지
    private float lastInputTime;                    // 마지막 입력 시간

    private bool inputEnabled = true;               // 입력 활성화 여부
    [SerializeField] private Animator animator;

    /// <summary>
    /// 매 프레임마다 키보드 입력 감지
    /// isMoving이 false일 때만 입력 받음
    /// </summary>
    void Update()
    {
        // 입력이 비활성화되어 있으면 무시
        if (!inputEnabled)
            return;

        // 게임이 Playing 상태가 아니면 입력 방지
        if (GameManager.Instance == null || GameManager.Instance.CurrentState != GameManager.GameState.Playing)
            return;

        // Manual moves are refused while any code block is running. runLogic stays true until the
        // last running block finishes.
        if (CodeExecutionEngine.Instance.runLogic == true) return;

        // 이미 이동 중이면 새 입력 무시
        if (isMoving)
            return;

        // 스페이스바: 아이템 상호작용
        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            // Space is handled before the cooldown check and ends the frame, so interacting never
            // also moves in the same frame.
            TryInteract();
            return;
        }

        // 쿨다운 체크
        if (Time.time - lastInputTime < inputCooldown)
            return;

        // 방향키 입력 감지
        float horizontal = 0f;
        // When opposite keys are held, left beats right and down beats up.
        float vertical = 0f;

        if (Keyboard.current != null)
        {
            // 좌우 입력
            if (Keyboard.current.aKey.isPressed || Keyboard.current.leftArrowKey.isPressed)
                horizontal = -1f;
            else if (Keyboard.current.dKey.isPressed || Keyboard.current.rightArrowKey.isPressed)
                horizontal = 1f;

            // 위아래 입력
            if (Keyboard.current.sKey.isPressed || Keyboard.current.downArrowKey.isPressed)
                vertical = -1f;
            else if (Keyboard.current.wKey.isPressed || Keyboard.current.upArrowKey.isPressed)
                vertical = 1f;
        }

        // 입력이 있으면 이동 처리
        if (horizontal != 0 || vertical != 0)
        {
            ProcessMove(new Vector2(horizontal, vertical));
            // The cooldown restarts on every attempted move, even one that TryMove refuses.
            // Holding a key repeats the move every 0.1 s once the previous slide has ended.
            lastInputTime = Time.time;
        }
    }

    /// <summary>
    /// 입력을 정수 좌표로 변환 (4방향만 가능)
    /// 대각선 입력 시 큰 값 방향만 사용
    /// </summary>
    void ProcessMove(Vector2 moveInput)
    {
        // Keyboard input is always ±1 on each axis, so a diagonal such as (1,1) ties and resolves
        // to vertical, giving (0,1).
        Vector2Int direction = NormalizeToGridDirection(moveInput);

        if (direction != Vector2Int.zero)
        {
            TryMove(direction);
        }
    }

    /// <summary>
    /// 연속 입력을 그리드 4방향으로 정규화
    /// 대각선 입력 시 더 큰 값의 방향 선택
    /// </summary>
    Vector2Int NormalizeToGridDirection(Vector2 input)
    {
        // 대각선 입력 처리 (|x| > |y|면 좌우 우선, 아니면 상하 우선)
        if (Mathf.Abs(input.x) > Mathf.Abs(input.y))
        {
            // 좌우 이동
            return new Vector2Int(input.x > 0 ? 1 : -1, 0);
        }
        else if (input.y != 0)
        {
            // 상하 이동
            return new Vector2Int(0, input.y > 0 ? 1 : -1);
        }

        return Vector2Int.zero;
    }

    /// <summary>
    /// 이동 시도
    /// 이동 가능하면 Board의 moveCount 증가
    /// 벽이면 박스 밀기 시도
    /// </summary>
    bool TryMove(Vector2Int direction)
    {
        // 이미 이동 중이면 무시
        if (isMoving)
            return false;

        Vector2Int newPos = GridPosition + direction;

        // 이동 가능 확인
        if (!GridManager.Instance.IsWalkable(newPos))
            return false;

        // NPC 체크: NPC가 있으면 이동 불가 (밀기 불가)
        if (IsNPCAtPosition(newPos))
        {
            Debug.Log("<color=orange>NPC가 있어서 이동할 수 없습니다!</color>");
            return false;
        }

        // 움직일 수 있는 블록 체크 (GameManager에서 Box 제거됨)
        Block pushableBlock = GridManager.Instance.GetMovableBlockAtPosition(newPos);
        // Only blocks flagged isWall are pushed. A movable block without that flag does not stop
        // the player, who walks onto its cell.
        if (pushableBlock != null && pushableBlock.isWall)
        {
            // 블록 밀기 시도
            return TryPushBlock(pushableBlock, direction);
        }

        // The move count rises only after the slide finishes, and never for a refused move.
        StartCoroutine(MoveAndCount(newPos));
        return true;
    }

    System.Collections.IEnumerator MoveAndCount(Vector2Int targetPos)
    {
        yield return MoveToPosition(targetPos);
        GameManager.Instance.IncrementMoveCount();

        // 이동 사운드
        AudioManager.Instance?.PlaySFX("Move");
    }

    // GameManager.cs에서 boxList 제거했으니 Box 밀기 함수는 사실상 사용 안 함,
    // 하지만 남겨둬도 Box 타입 검색 X 상태라면 컴파일 문제 없음.
    bool TryPushBox(Box box, Vector2Int direction)
    {
        Vector2Int boxNewPos = box.GridPosition + direction;

        if (!GridManager.Instance.IsWalkable(boxNewPos))
            return false;
        if (GridManager.Instance.GetBoxAtPosition(boxNewPos) != null)
            return false;

        StartCoroutine(MoveWithBox(direction, box, boxNewPos));
        return true;
    }

    System.Collections.IEnumerator MoveWithBox(Vector2Int direction, Box box, Vector2Int boxTargetPos)
    {
        StartCoroutine(box.MoveToPosition(boxTargetPos));
        yield return MoveToPosition(GridPosition + direction);

        GameManager.Instance.IncrementMoveCount();
        GameManager.Instance.CheckVictoryCondition();
    }

    /// <summary>
    /// Block 밀기 시도 (코루틴 사용)
    /// 이동 가능한 블록만 밀 수 있음
    /// </summary>
    bool TryPushBlock(Block block, Vector2Int direction)
    {
        // IsMovable 체크 (이동 가능한 블록만 밀기)
        if (!block.IsMovable)
        {
            Debug.Log("<color=orange>이 블록은 밀 수 없습니다! (컨베이어 벨트를 사용하세요)</color>");
            return false;
        }

        // The block goes one cell further in the push direction. A player at (2,2) pushing right
        // onto a block at (3,2) sends it to (4,2).
        Vector2Int blockNewPos = block.GridPosition + direction;

        // 1. Block 뒤에 벽이 있는지 확인
        if (!GridManager.Instance.IsWalkable(blockNewPos))
        {
            Debug.Log("<color=orange>블록 뒤가 막혀있습니다!</color>");
            return false;
        }

        // 2. Block 뒤에 다른 Block이 있는지 확인
        if (GridManager.Instance.GetBlockAtPosition(blockNewPos) != null)
        {
            // Only one block is pushed at a time. A second block behind it cancels the whole push.
            Debug.Log("<color=orange>블록을 연쇄로 밀 수 없습니다!</color>");
            return false;
        }

        // 3. Block 뒤에 Box가 있는지 확인
        if (GridManager.Instance.GetBoxAtPosition(blockNewPos) != null)
        {
            Debug.Log("<color=orange>블록 뒤에 박스가 있습니다!</color>");
            return false;
        }

        //4. Block 뒤에 캐릭터가 있는지 확인
        if (IsNPCAtPosition(blockNewPos))
        {
            Debug.Log("<color=orange>npc 때문에 밀 수 없습니다!</color>");
            return false;
        }

        // 블록 밀기 가능 -> 코루틴으로 Block과 Player 동시 이동
        StartCoroutine(MoveWithBlock(direction, block, blockNewPos));
        return true;
    }

    System.Collections.IEnumerator MoveWithBlock(Vector2Int direction, Block block, Vector2Int blockTargetPos)
    {
        Vector2Int oldBlockPos = block.GridPosition;

        // Block 위치 먼저 업데이트
        if (GridManager.Instance != null)
        {
            // The grid entry moves to the target before either animation starts. Lookups during
            // the push already see the block in its new cell and its old cell as free. oldBlockPos
            // must be read before this call.
            GridManager.Instance.UpdateBlockPosition(block, oldBlockPos, blockTargetPos);
        }

        StartCoroutine(block.MoveToPosition(blockTargetPos));
        // The block's coroutine is started without waiting, so both slide together. Only the
        // player's arrival is awaited before the move is counted.
        yield return MoveToPosition(GridPosition + direction);

        // Board에 이동 횟수 보고
        GameManager.Instance.IncrementMoveCount();

        Debug.Log($"<color=cyan>블록 밀기 성공!</color> {oldBlockPos} → {blockTargetPos}");
    }

    /// <summary>
    /// 스페이스바 상호작용: 캐릭터 중앙/사방위(칸 1개 범위)에서 아이템 획득 또는 NPC에게 사용
    /// </summary>
    void TryInteract()
    {
        // 1. 캐릭터가 밟고 있는 칸 → 아이템 획득
        Vector2Int[] interactionPositions = {
            Vector2Int.zero,     // 캐릭터 중앙
            Vector2Int.up,       // 위
            Vector2Int.down,     // 아래
            Vector2Int.left,     // 왼쪽
            Vector2Int.right     // 오른쪽
        };

        // Cells are checked centre, up, down, left, right. The first item picked up or item given
        // ends the search, and on each cell an item is tried before an NPC.
        foreach (var offset in interactionPositions)
        {
            Vector2Int checkPos = GridPosition + offset;

            // 1. 아이템 획득 시도
            if (ItemManager.Instance != null)
            {
                Item item = ItemManager.Instance.GetItemAtPosition(checkPos);
                if (item != null)
                {
                    item.Pickup();
                    Debug.Log($"<color=green>아이템 획득!</color> {item.Type}");
                    return;
                }
            }

            // 2. NPC 아이템 적용 시도
            NPC npc = GetNPCAtPosition(checkPos);
            // Only NPCs whose type is still None take an item.
            if (npc != null && npc.Type == NPC.NPCType.None)
            {
                if (ItemManager.Instance != null && ItemManager.Instance.HasItems())
                {
                    // Only the first inventory item is given, one per key press.
                    ItemType? firstItem = ItemManager.Instance.GetFirstItem();
                    if (firstItem != null)
                    {
                        ApplyItemToNPC(npc, firstItem.Value);
                        return;
                    }
                }
                else
                {
                    // With an empty inventory this only logs, and the loop goes on to the next
                    // cell.
                    Debug.Log("<color=yellow>아이템을 먼저 획득하세요!</color>");
                }
            }
        }
    }

    /// <summary>
    /// NPC에게 아이템 적용
    /// </summary>
    void ApplyItemToNPC(NPC npc, ItemType itemType)
    {
        // NPC에게 아이템 직접 적용
        npc.ApplyItem(itemType);

        // 인벤토리에서 아이템 제거
        ItemManager.Instance.RemoveItem(itemType);

        Debug.Log($"<color=cyan>NPC에게 {itemType} 적용!</color> 위치: {npc.GridPosition}");
    }

    /// <summary>
    /// 특정 위치의 NPC 찾기
    /// </summary>
    NPC GetNPCAtPosition(Vector2Int pos)
    {
        // Scans the scene on every call. The result order is unspecified, so if two NPCs share a
        // cell, either may be returned.
        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);

        foreach (NPC npc in npcs)
        {
            if (npc.GridPosition == pos)
            {
                return npc;
            }
        }

        return null;
    }

    bool IsNPCAtPosition(Vector2Int pos)
    {
        return GetNPCAtPosition(pos) != null;
    }

    #region NPC 지원 메서드

    /// <summary>
    /// 입력 활성화/비활성화 설정 (조작 캐릭터 전환용)
    /// </summary>
    public void SetInputEnabled(bool enabled)
    {
        inputEnabled = enabled;

        // Enabling fires Selected and disabling fires Idle, so the animator shows which character
        // is under control.
        if (animator != null)
        {
            // 비활성화면 Idle 상태 강제
            if (enabled == true) animator.SetTrigger("Selected");
            else animator.SetTrigger("Idle");
        }
    }

    /// <summary>
    /// 입력 활성화 상태 확인
    /// </summary>
    public bool GetInputEnabled()
    {
        return inputEnabled;
    }

    #endregion
}
