using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 퍼즐(코드 블록) 레벨 데이터를 저장하는 ScriptableObject
/// </summary>
[CreateAssetMenu(fileName = "PuzzleLevel", menuName = "CodeMask/Puzzle Level Data")]
public class PuzzleLevelData : ScriptableObject
{
    [Header("Level Info")]
    [SerializeField]
    private string levelName = "Puzzle Level 1";
    [SerializeField]
    private int levelNumber = 1;
    [TextArea(3, 5)]
    [SerializeField]
    private string levelDescription = "레벨 설명을 입력하세요.";

    [Header("Grid Settings")]
    [SerializeField]
    private int gridWidth = 20;
    [SerializeField]
    private int gridHeight = 15;

    [Header("Player Start")]
    [SerializeField]
    private Vector2Int playerStartPosition = new Vector2Int(1, 1);

    [Header("Blocks")]
    [SerializeField]
    private List<BlockPlacementData> blocks = new List<BlockPlacementData>();

    [Header("Items")]
    [SerializeField]
    private List<ItemPlacementData> items = new List<ItemPlacementData>(); // if문, 조건문 아이템 위치

    [Header("NPCs")]
    [SerializeField]
    private List<NPCPlacementData> npcs = new List<NPCPlacementData>(); // 조작할 NPC 위치

    [Header("Run Button")]
    [SerializeField]
    private Vector2Int runButtonPosition = new Vector2Int(10, 1); // 실행 버튼 위치

    [SerializeField]
    private bool hasRunButton = true; // 실행 버튼이 있는지 (레벨 1은 없음)

    [SerializeField]
    private Vector2Int runButtonLinkedCodeBlock = new Vector2Int(5, 5); // 실행 버튼과 연결된 코드 블록

    [Header("Code Block Connections")]
    [SerializeField]
    private List<CodeBlockConnection> codeBlockConnections = new List<CodeBlockConnection>();

    // 프로퍼티
    public string LevelName => levelName;
    public int LevelNumber => levelNumber;
    public string LevelDescription => levelDescription;
    public int GridWidth => gridWidth;
    public int GridHeight => gridHeight;
    public Vector2Int PlayerStartPosition => playerStartPosition;
    /// <summary>
    /// These return the serialized lists themselves, so changes made through them alter the asset's
    /// data.
    /// </summary>
    public List<BlockPlacementData> Blocks => blocks;
    public List<ItemPlacementData> Items => items; // if문, 조건문 아이템 위치
    public List<NPCPlacementData> NPCs => npcs; // 조작할 NPC 위치
    public Vector2Int RunButtonPosition => runButtonPosition; // 실행 버튼 위치
    public bool HasRunButton => hasRunButton; // 실행 버튼이 있는지
    public Vector2Int RunButtonLinkedCodeBlock => runButtonLinkedCodeBlock; // 실행 버튼과 연결된 코드 블록
    public List<CodeBlockConnection> CodeBlockConnections => codeBlockConnections; // 코드 블록과 연결된 문, 컨테이어 벨트 정보

    /// <summary>
    /// 블록 배치 데이터
    /// </summary>
    [System.Serializable]
    public class BlockPlacementData
    {
        public BlockType blockType;
        public Vector2Int position;

        [Header("Number Block Settings (숫자 블록만)")]
        public int numberValue = 1;
        public bool isMovable = true;

        [Header("Conveyor Belt Settings (컨베이어만)")]
        public Vector2Int conveyorDirection = Vector2Int.right;
        public int conveyorLength = 3;

        /// <summary>
        /// Values are serialized by index, so inserting or reordering members changes what existing
        /// assets load as.
        /// </summary>
        public enum BlockType
        {
            Number,
            True,
            False,
            Wall,
            Code,
            Equals,
            Door,
            Conveyor,
            Heavy,
        }
    }

    /// <summary>
    /// 아이템 배치 데이터
    /// </summary>
    [System.Serializable]
    public class ItemPlacementData
    {
        public ItemType itemType;
        public Vector2Int position;
    }

    /// <summary>
    /// NPC 배치 데이터
    /// </summary>
    [System.Serializable]
    public class NPCPlacementData
    {
        public Vector2Int position;
        public string npcName = "NPC";
    }

    /// <summary>
    /// 코드 블록 연결 데이터 (코드 블록과 연결된 문, 컨테이어 벨트 정보)
    /// </summary>
    [System.Serializable]
    public class CodeBlockConnection
    {
        [Tooltip("코드 블록의 위치 (좌하단 기준)")]
        public Vector2Int codeBlockPosition;

        [Tooltip("연결된 문의 위치 (선택적)")]
        public Vector2Int doorPosition;
        /// <summary>
        /// The flag marks whether doorPosition applies, because an unset Vector2Int is (0, 0),
        /// which is also a valid cell.
        /// </summary>
        public bool hasDoor;

        [Tooltip("연결된 컨베이어 벨트의 위치 (선택적)")]
        public Vector2Int conveyorPosition;
        /// <summary>
        /// The same applies to conveyorPosition.
        /// </summary>
        public bool hasConveyor;
    }

    /// <summary>
    /// 유효성 검증
    /// </summary>
    private void OnValidate()
    {
        if (string.IsNullOrWhiteSpace(levelName))
        {
            Debug.LogWarning("레벨 이름이 비어있습니다!");
        }

        // Valid cells run from 0 to width-1 and from 0 to height-1, so the 20 x 15 defaults allow
        // x 0..19 and y 0..14. All checks here only log warnings.
        if (gridWidth <= 0 || gridHeight <= 0)
        {
            Debug.LogWarning($"그리드 크기가 올바르지 않습니다! ({gridWidth} x {gridHeight})");
        }

        // 플레이어 시작 위치가 그리드 내에 있는지 확인
        if (playerStartPosition.x < 0 || playerStartPosition.x >= gridWidth ||
            playerStartPosition.y < 0 || playerStartPosition.y >= gridHeight)
        {
            Debug.LogWarning($"플레이어 시작 위치가 그리드 범위를 벗어났습니다! {playerStartPosition}");
        }

        // 블록 위치가 그리드 내에 있는지 확인
        foreach (var block in blocks)
        {
            if (block.position.x < 0 || block.position.x >= gridWidth ||
                block.position.y < 0 || block.position.y >= gridHeight)
            {
                Debug.LogWarning($"블록 위치가 그리드 범위를 벗어났습니다! {block.blockType} at {block.position}");
            }
        }

        // OnValidate runs in the editor on load and on every inspector change, so this summary is
        // logged each time.
        Debug.Log($"[{levelName}] 블록: {blocks.Count}개, 아이템: {items.Count}개, NPC: {npcs.Count}개");
    }
}
