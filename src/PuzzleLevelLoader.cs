/*
 * Builds a level from a PuzzleLevelData asset. LoadPuzzleLevel spawns the player, blocks, items,
 * NPCs and an optional run button. Each is placed as a child of this transform at the world
 * position GridManager gives for its grid cell. While blocks spawn, code, door and conveyor
 * components are indexed by grid position. The later connection steps look them up there, so
 * wiring must come after spawning. Spawned objects whose expected component is found are recorded
 * for ClearAllSpawnedObjects. LoadPuzzleLevel itself does not clear earlier objects or lookup
 * tables.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 퍼즐 레벨 데이터(Scriptable Object)를 읽어 실제 게임 씬에 오브젝트들을 생성하여 배치하는 관리자 클래스
/// </summary>
public class PuzzleLevelLoader : MonoBehaviour
{
    [Header("Block Prefabs")]
    [SerializeField] private GameObject numberBlockPrefab;
    [SerializeField] private GameObject trueBlockPrefab;
    [SerializeField] private GameObject falseBlockPrefab;
    [SerializeField] private GameObject wallBlockPrefab;
    [SerializeField] private GameObject codeBlockPrefab;
    [SerializeField] private GameObject equalsBlockPrefab;
    [SerializeField] private GameObject doorBlockPrefab;
    [SerializeField] private GameObject conveyorBeltPrefab;
    [SerializeField] private GameObject heavyBlockPrefab;
    
    [Header("Item Prefabs")]
    [SerializeField] private GameObject ifItemPrefab;
    [SerializeField] private GameObject forItemPrefab;
    
    [Header("NPC Prefab")]
    [SerializeField] private GameObject npcPrefab;
    
    [Header("Player Prefab")]
    [SerializeField] private GameObject playerPrefab;
    
    [Header("Run Button Prefab")]
    [SerializeField] private GameObject runButtonPrefab;
    
    /// <summary>
    /// Set only by SpawnRunButton when the prefab carries a RunButton, and reset to null by
    /// ClearAllSpawnedObjects.
    /// </summary>
    private RunButton currentRunButton;
    
    // 생성된 오브젝트들을 추적하기 위한 리스트
    private List<GameObject> spawnedObjects = new List<GameObject>();

    // 블록 연결을 위한 임시 저장소
    private Dictionary<Vector2Int, CodeBlock> codeBlocks = new Dictionary<Vector2Int, CodeBlock>();
    /// <summary>
    /// Keyed by grid cell. Both this table and the other two are filled during SpawnBlocks and read
    /// by ConnectCodeBlocks and ConnectRunButton.
    /// </summary>
    private Dictionary<Vector2Int, DoorBlock> doorBlocks = new Dictionary<Vector2Int, DoorBlock>();
    private Dictionary<Vector2Int, ConveyorBelt> conveyorBelts = new Dictionary<Vector2Int, ConveyorBelt>();

    /// <summary>
    /// 퍼즐 레벨 데이터를 로드하여 씬에 배치
    /// </summary>
    public void LoadPuzzleLevel(PuzzleLevelData levelData)
    {
        // A null asset aborts before anything is spawned.
        if (levelData == null)
        {
            Debug.LogError("PuzzleLevelData가 null입니다!");
            return;
        }

        Debug.Log($"<color=cyan>===== 퍼즐 레벨 로드 시작: {levelData.LevelName} =====</color>");

        // 1. 플레이어 배치
        SpawnPlayer(levelData.PlayerStartPosition);

        // 2. 블록들 배치
        SpawnBlocks(levelData.Blocks);

        // 3. 아이템들 배치
        SpawnItems(levelData.Items);

        // 4. NPC들 배치
        SpawnNPCs(levelData.NPCs);

        // 5. Run 버튼 생성 (설정이 되어있는 경우)
        if (levelData.HasRunButton)
        {
            // Must run before ConnectRunButton, which needs currentRunButton.
            SpawnRunButton(levelData.RunButtonPosition);
        }

        // 6. 코드 블록-문/컨베이어 연결
        ConnectCodeBlocks(levelData.CodeBlockConnections);
        
        // 7. Run 버튼 연결
        if (levelData.HasRunButton && currentRunButton != null)
        {
            // Runs last because it looks up the code block in the codeBlocks table that
            // SpawnBlocks filled.
            ConnectRunButton(levelData.RunButtonLinkedCodeBlock);
        }

        Debug.Log($"<color=green>===== 퍼즐 레벨 로드 완료! =====</color>");
    }

    /// <summary>
    /// Run 버튼 생성
    /// </summary>
    private void SpawnRunButton(Vector2Int position)
    {
        if (runButtonPrefab == null)
        {
            Debug.LogWarning("Run Button Prefab이 설정되지 않았습니다!");
            return;
        }

        // Parenting under this transform keeps spawned objects grouped under the loader.
        GameObject runButtonObj = Instantiate(runButtonPrefab, GridManager.Instance.GridToWorld(position), Quaternion.identity, transform);

        // RunButton 컴포넌트 초기화
        RunButton runButton = runButtonObj.GetComponent<RunButton>();
        if (runButton != null)
        {
            runButton.GridPosition = position;
            // Setting GridPosition already moved the button, so this round-trips world to grid to
            // world, snapping gridPosition to the cell the transform actually lands in.
            runButton.SyncPositionToGrid();
            currentRunButton = runButton;
            spawnedObjects.Add(runButtonObj);
            Debug.Log($"Run 버튼 생성: {position}");
        }
    }
    
    /// <summary>
    /// Run 버튼을 특정 코드 블록에 연결 (각 코드 블록은 고유: 1개 버튼 = 1개 코드 블록)
    /// </summary>
    private void ConnectRunButton(Vector2Int codeBlockPosition)
    {
        if (currentRunButton == null)
        {
            Debug.LogWarning("Run 버튼이 생성되지 않았습니다!");
            return;
        }

        // An unknown position leaves the button without this link and only logs a warning.
        if (!codeBlocks.TryGetValue(codeBlockPosition, out CodeBlock codeBlock))
        {
            Debug.LogWarning($"Run 버튼 연결 실패: 코드 블록을 찾을 수 없습니다. 위치: {codeBlockPosition}");
            return;
        }

        // AddCodeBlock creates the list on first use and appends. The button runs every block in
        // that list when pressed.
        currentRunButton.AddCodeBlock(codeBlock);
        Debug.Log($"Run 버튼 → 코드 블록 연결: {currentRunButton.GridPosition} → {codeBlockPosition}");
    }

    /// <summary>
    /// 플레이어 생성
    /// </summary>
    private void SpawnPlayer(Vector2Int position)
    {
        if (playerPrefab == null)
        {
            Debug.LogError("Player Prefab이 설정되지 않았습니다!");
            return;
        }

        // The player is spawned even if it lacks a Character component. It is then neither synced
        // nor tracked.
        GameObject playerObj = Instantiate(playerPrefab, GridManager.Instance.GridToWorld(position), Quaternion.identity, transform);
        Character playerChar = playerObj.GetComponent<Character>();
        
        if (playerChar != null)
        {
            // SetPosition 대신 SyncPositionToGrid만 호출
            playerChar.SyncPositionToGrid();
            spawnedObjects.Add(playerObj);
            Debug.Log($"플레이어 생성: {position}");
        }
    }

    /// <summary>
    /// 블록들 생성
    /// </summary>
    private void SpawnBlocks(List<PuzzleLevelData.BlockPlacementData> blocksData)
    {
        // blocksData must not be null, since foreach over a null list throws.
        foreach (var blockData in blocksData)
        {
            // Null when the type has no case in GetBlockPrefab or that prefab field is unassigned.
            // That entry is then skipped with a warning.
            GameObject prefabToSpawn = GetBlockPrefab(blockData.blockType);
            
            if (prefabToSpawn == null)
            {
                Debug.LogWarning($"블록 프리팹을 찾을 수 없습니다: {blockData.blockType}");
                continue;
            }

            // Spawning
            GameObject blockObj = Instantiate(prefabToSpawn, GridManager.Instance.GridToWorld(blockData.position), Quaternion.identity, transform);
            
            // Getting Component and Initializing
            Block blockComp = blockObj.GetComponent<Block>();
            if (blockComp != null)
            {
                // 블록 타입별 추가 속성 설정
                if (blockComp is NumberBlock numberBlock)
                {
                    numberBlock.Number = blockData.numberValue;
                    numberBlock.IsMovable = blockData.isMovable;
                }
                else if (blockComp is ConveyorBelt conveyorBelt)
                {
                    conveyorBelt.Direction = blockData.conveyorDirection;
                    conveyorBelt.Length = blockData.conveyorLength;
                    // Assigning by indexer means a second conveyor at the same position replaces
                    // the first in the table.
                    conveyorBelts[blockData.position] = conveyorBelt;
                }
                else if (blockComp is CodeBlock codeBlock)
                {
                    // Registered so ConnectCodeBlocks and ConnectRunButton can find this block by
                    // its position.
                    codeBlocks[blockData.position] = codeBlock;
                }
                else if (blockComp is DoorBlock doorBlock)
                {
                    doorBlocks[blockData.position] = doorBlock;
                }

                // Only blocks with a Block component are tracked for later removal.
                spawnedObjects.Add(blockObj);
                Debug.Log($"블록 생성: {blockData.blockType} at {blockData.position}");
            }
        }
    }

    /// <summary>
    /// 아이템 생성
    /// </summary>
    private void SpawnItems(List<PuzzleLevelData.ItemPlacementData> itemsData)
    {
        foreach (var itemData in itemsData)
        {
            // Any item type other than IfStatement gets the for-item prefab.
            GameObject prefabToSpawn = itemData.itemType == ItemType.IfStatement 
                ? ifItemPrefab 
                : forItemPrefab;

            if (prefabToSpawn == null)
            {
                Debug.LogWarning($"아이템 프리팹을 찾을 수 없습니다: {itemData.itemType}");
                continue;
            }

            GameObject itemObj = Instantiate(prefabToSpawn, GridManager.Instance.GridToWorld(itemData.position), Quaternion.identity, transform);
            Item itemComp = itemObj.GetComponent<Item>();
            
            if (itemComp != null)
            {
                // Type is copied from the data, so it matches even when the for prefab is used for
                // another type.
                itemComp.Type = itemData.itemType;
                itemComp.SyncPositionToGrid(); // 실제 월드 좌표 동기화
                spawnedObjects.Add(itemObj);
                Debug.Log($"아이템 생성: {itemData.itemType} at {itemData.position}");
            }
        }
    }

    /// <summary>
    /// NPC 생성
    /// </summary>
    private void SpawnNPCs(List<PuzzleLevelData.NPCPlacementData> npcsData)
    {
        foreach (var npcData in npcsData)
        {
            // Checked per entry, so a missing prefab logs one warning for every NPC in the list.
            if (npcPrefab == null)
            {
                Debug.LogWarning("NPC Prefab이 설정되지 않았습니다!");
                continue;
            }

            GameObject npcObj = Instantiate(npcPrefab, GridManager.Instance.GridToWorld(npcData.position), Quaternion.identity, transform);
            NPC npcComp = npcObj.GetComponent<NPC>();
            
            if (npcComp != null)
            {
                npcComp.SyncPositionToGrid();
                // Renames the GameObject to the npcName from the data.
                npcObj.name = npcData.npcName;
                spawnedObjects.Add(npcObj);
                Debug.Log($"NPC 생성: {npcData.npcName} at {npcData.position}");
            }
        }
    }

    /// <summary>
    /// 코드 블록의 연결 정보 설정
    /// </summary>
    private void ConnectCodeBlocks(List<PuzzleLevelData.CodeBlockConnection> connections)
    {
        foreach (var connection in connections)
        {
            // Connections whose code block is missing are skipped entirely, including their door
            // and conveyor parts.
            if (!codeBlocks.TryGetValue(connection.codeBlockPosition, out CodeBlock codeBlock))
            {
                Debug.LogWarning($"코드 블록을 찾을 수 없습니다: {connection.codeBlockPosition}");
                continue;
            }

            // 문 연결
            if (connection.hasDoor && doorBlocks.TryGetValue(connection.doorPosition, out DoorBlock doorBlock))
            {
                // The list is appended to, so several connections naming the same code block give
                // it several doors.
                codeBlock.linkedDoors.Add(doorBlock);
                Debug.Log($"코드 블록 → 문 연결: {connection.codeBlockPosition} → {connection.doorPosition}");
            }

            // 컨베이어 벨트 연결
            if (connection.hasConveyor && conveyorBelts.TryGetValue(connection.conveyorPosition, out ConveyorBelt conveyor))
            {
                // Same rule as for doors: needs hasConveyor and a conveyor registered at
                // conveyorPosition.
                codeBlock.linkedConveyors.Add(conveyor);
                Debug.Log($"코드 블록 → 컨베이어 연결: {connection.codeBlockPosition} → {connection.conveyorPosition}");
            }
        }
    }

    /// <summary>
    /// 블록 타입에 해당하는 프리팹 반환
    /// </summary>
    private GameObject GetBlockPrefab(PuzzleLevelData.BlockPlacementData.BlockType blockType)
    {
        // Any type without a case maps to null, which SpawnBlocks treats as a missing prefab.
        return blockType switch
        {
            PuzzleLevelData.BlockPlacementData.BlockType.Number => numberBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.True => trueBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.False => falseBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Wall => wallBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Code => codeBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Equals => equalsBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Door => doorBlockPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Conveyor => conveyorBeltPrefab,
            PuzzleLevelData.BlockPlacementData.BlockType.Heavy => heavyBlockPrefab,
            _ => null
        };
    }

    /// <summary>
    /// 생성된 모든 오브젝트 제거
    /// </summary>
    public void ClearAllSpawnedObjects()
    {
        foreach (var obj in spawnedObjects)
        {
            // Unity's equality treats already destroyed objects as null, so entries removed
            // elsewhere are skipped.
            if (obj != null)
            {
                Destroy(obj);
            }
        }

        // Emptying the lookup tables as well keeps later connection steps from finding components
        // of a previous level.
        spawnedObjects.Clear();
        codeBlocks.Clear();
        doorBlocks.Clear();
        conveyorBelts.Clear();
        currentRunButton = null;
        Debug.Log("모든 생성된 오브젝트 제거 완료!");
    }
}
