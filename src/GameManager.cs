/*
 * Central singleton that builds levels, owns the player and box list, counts moves and decides
 * victory. Text levels go through LoadLevel. It clears the scene, parses the map string into
 * tiles, a player and boxes, then re-initializes the other managers. Puzzle levels go through
 * LoadPuzzleLevel. It wipes objects, hands the data to a loader, then finds the player in the
 * scene. Start loads whichever level data is assigned, and R reloads it through ResetLevel.
 * ExecuteCode runs the code blocks and then checks whether any doors remain.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first Awake. GridManager reaches the box list through it and null-checks it,
    /// because it stays null until that Awake runs.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public enum GameState { Playing, Victory, Paused }

    [Header("Game Objects")]
    [SerializeField] private Character player;
    /// <summary>
    /// Filled by SpawnBox and emptied by both clear methods. GridManager finds boxes by scanning
    /// this list rather than through its block registry.
    /// </summary>
    [SerializeField] private List<Box> boxes = new List<Box>();

    [Header("Prefabs")]
    [SerializeField] private GameObject characterPrefab;
    [SerializeField] private GameObject boxPrefab;

    [Header("Level")]
    [SerializeField] private LevelData currentLevelData;
    [SerializeField] private PuzzleLevelData currentPuzzleLevelData;
    [SerializeField] private PuzzleLevelLoader puzzleLevelLoader;

    [Header("Sound")]
    [SerializeField] private AudioClip bgmClip;

    [Header("Game State")]
    private GameState currentState = GameState.Playing;
    private int moveCount = 0;

    public GameState CurrentState => currentState;
    public int MoveCount => moveCount;
    public Character Player => player;

    /// <summary>
    /// The first instance registers itself. Any later one destroys its whole GameObject, including
    /// other components on it.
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

    public List<Box> GetAllBoxes()
    {
        // Returns the live list, not a copy, so callers see boxes added or cleared afterwards.
        return boxes;
    }

    public void IncrementMoveCount()
    {
        moveCount++;
        Debug.Log($"Move Count: {moveCount}");
    }

    /// <summary>
    /// Example: with three boxes of which two report IsOnGoal, All is false and the state stays
    /// Playing. Once the third does, the state becomes Victory and the move count is logged. All
    /// over an empty list returns true, which is why the empty case must return first.
    /// </summary>
    public void CheckVictoryCondition()
    {
        // 상자가 하나도 없으면 (퍼즐 기반 레벨) 승리 조건 체크 안함
        if (boxes.Count == 0)
            return;

        // 모든 Box가 목표 위치에 있는지 확인
        if (boxes.All(box => box.IsOnGoal))
        {
            currentState = GameState.Victory;
            OnVictory();
        }
    }

    private void OnVictory()
    {
        Debug.Log($"<color=green>레벨 클리어!</color> 이동 횟수: {moveCount}");
    }

    /// <summary>
    /// Replaces any existing player with a fresh instance at the cell centre, parented under this
    /// object. Destroy is deferred to the end of the frame, so the old player lingers briefly.
    /// </summary>
    public void SpawnPlayer(Vector2Int gridPos)
    {
        if (player != null)
        {
            Destroy(player.gameObject);
        }

        GameObject go = Instantiate(characterPrefab, GridManager.Instance.GridToWorld(gridPos), Quaternion.identity, transform);
        player = go.GetComponent<Character>();
        player.SyncPositionToGrid();
    }

    public void SpawnBox(Vector2Int gridPos)
    {
        // Adds the new box without checking whether one already occupies that cell.
        GameObject go = Instantiate(boxPrefab, GridManager.Instance.GridToWorld(gridPos), Quaternion.identity, transform);
        Box box = go.GetComponent<Box>();
        box.SyncPositionToGrid();
        boxes.Add(box);
    }

    /// <summary>
    /// Tears down a text-based level, including all tilemaps. Every Destroy here is deferred to the
    /// end of the frame, unlike the immediate removal in ClearPuzzleLevelObjects.
    /// </summary>
    public void ClearLevel()
    {
        if (player != null)
        {
            Destroy(player.gameObject);
            player = null;
        }

        foreach (var box in boxes)
        {
            if (box != null)
            {
                Destroy(box.gameObject);
            }
        }
        boxes.Clear();

        Block[] blocks = FindObjectsByType<Block>(FindObjectsSortMode.None);
        foreach (var block in blocks)
        {
            if (block != null)
            {
                Destroy(block.gameObject);
            }
        }

        Item[] items = FindObjectsByType<Item>(FindObjectsSortMode.None);
        foreach (var item in items)
        {
            if (item != null)
            {
                Destroy(item.gameObject);
            }
        }

        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);
        foreach (var npc in npcs)
        {
            if (npc != null)
            {
                Destroy(npc.gameObject);
            }
        }

        // Each manager is null-checked because this can run while that singleton is absent from
        // the scene.
        if (GridManager.Instance != null)
        {
            GridManager.Instance.ClearAllTilemaps();
            GridManager.Instance.ClearAllBlocks();
        }

        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.ClearInventory();
            ItemManager.Instance.ClearAllItems();
        }

        if (CharacterSwitchManager.Instance != null)
        {
            CharacterSwitchManager.Instance.ClearAllNPCs();
        }

        currentState = GameState.Playing;
        moveCount = 0;
    }

    /// <summary>
    /// A null argument returns before any state changes. The data is stored before clearing so that
    /// ResetLevel can rebuild the same level. currentPuzzleLevelData is left as it was, and
    /// ResetLevel prefers it whenever it is set.
    /// </summary>
    public void LoadLevel(LevelData levelData)
    {
        if (levelData == null)
        {
            Debug.LogError("LevelData가 null입니다!");
            return;
        }

        currentLevelData = levelData;

        // Clearing first empties the tilemaps and box list that the parser refills. Systems
        // initialize last so that they register the newly built objects.
        ClearLevel();
        ParseAndBuildLevel(levelData.LevelMapText);
        InitializeAllSystems();

        Debug.Log($"<color=cyan>레벨 로드 완료:</color> {levelData.LevelName}");
    }

    /// <summary>
    /// Both null checks run before anything is cleared, so a rejected call leaves the current level
    /// intact.
    /// </summary>
    public void LoadPuzzleLevel(PuzzleLevelData puzzleData)
    {
        if (puzzleData == null)
        {
            Debug.LogError("PuzzleLevelData가 null입니다!");
            return;
        }

        if (puzzleLevelLoader == null)
        {
            Debug.LogError("PuzzleLevelLoader가 설정되지 않았습니다!");
            return;
        }

        currentPuzzleLevelData = puzzleData;

        // The objects here are removed with DestroyImmediate, so the loader and the scene search
        // below do not find leftovers from the previous level.
        ClearPuzzleLevelObjects();
        puzzleLevelLoader.LoadPuzzleLevel(puzzleData);

        // The player is found rather than spawned. If none exists, player stays null and the
        // player-dependent steps of InitializeAllSystems are skipped.
        player = Object.FindAnyObjectByType<Character>();

        InitializeAllSystems();

        Debug.Log($"<color=cyan>퍼즐 레벨 로드 완료:</color> {puzzleData.LevelName}");
    }

    /// <summary>
    /// Unlike ClearLevel, this leaves the tilemaps painted and also removes RunButtons.
    /// </summary>
    private void ClearPuzzleLevelObjects()
    {
        if (player != null)
        {
            DestroyImmediate(player.gameObject);
            player = null;
        }

        foreach (var box in boxes)
        {
            if (box != null)
            {
                DestroyImmediate(box.gameObject);
            }
        }
        boxes.Clear();

        Block[] blocks = FindObjectsByType<Block>(FindObjectsSortMode.None);
        foreach (var block in blocks)
        {
            if (block != null)
            {
                DestroyImmediate(block.gameObject);
            }
        }

        Item[] items = FindObjectsByType<Item>(FindObjectsSortMode.None);
        foreach (var item in items)
        {
            if (item != null)
            {
                DestroyImmediate(item.gameObject);
            }
        }

        NPC[] npcs = FindObjectsByType<NPC>(FindObjectsSortMode.None);
        foreach (var npc in npcs)
        {
            if (npc != null)
            {
                DestroyImmediate(npc.gameObject);
            }
        }

        RunButton[] runButtons = FindObjectsByType<RunButton>(FindObjectsSortMode.None);
        foreach (var runButton in runButtons)
        {
            if (runButton != null)
            {
                Destroy(runButton.gameObject);
            }
        }

        if (GridManager.Instance != null)
        {
            GridManager.Instance.ClearAllBlocks();
        }

        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.ClearInventory();
            ItemManager.Instance.ClearAllItems();
        }

        if (CharacterSwitchManager.Instance != null)
        {
            CharacterSwitchManager.Instance.ClearAllNPCs();
        }

        currentState = GameState.Playing;
        moveCount = 0;
    }

    /// <summary>
    /// The grid's block registry is rebuilt from the scene first, then items are refreshed. The
    /// switch-manager and movable-object steps run only when a player exists.
    /// </summary>
    private void InitializeAllSystems()
    {
        if (GridManager.Instance != null)
        {
            GridManager.Instance.RefreshAllBlocks();
        }

        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RefreshAllItems();
        }

        if (CharacterSwitchManager.Instance != null && player != null)
        {
            CharacterSwitchManager.Instance.SetPlayer(player);
        }

        if (MoveableObjManager.Instance != null && player != null)
        {
            MoveableObjManager.Instance.RefreshAllBlocks();
        }

        Debug.Log("<color=green>모든 시스템 초기화 완료!</color>");
    }

    private void ParseAndBuildLevel(string mapText)
    {
        if (string.IsNullOrWhiteSpace(mapText))
        {
            Debug.LogError("맵 데이터가 비어있습니다!");
            return;
        }

        // Trimming the whole text first keeps trailing blank lines from adding rows and shifting
        // every y. Trimming each line strips any carriage return left by Windows line endings.
        string[] lines = mapText.TrimEnd().Split('\n');

        for (int y = 0; y < lines.Length; y++)
        {
            string line = lines[y].TrimEnd();

            for (int x = 0; x < line.Length; x++)
            {
                char tileChar = line[x];
                Vector2Int gridPos = new Vector2Int(x, lines.Length - 1 - y);

                switch (tileChar)
                {
                    // The continue moves on to the next x, leaving that cell with no tile at all.
                    case ' ':
                        continue;
                    case '#':
                        GridManager.Instance.PlaceWall(gridPos);
                        break;
                    case '@':
                        SpawnPlayer(gridPos);
                        GridManager.Instance.PlaceFloor(gridPos);
                        break;
                    case '$':
                        SpawnBox(gridPos);
                        GridManager.Instance.PlaceFloor(gridPos);
                        break;
                    // PlaceGoal also paints floor beneath the goal, so the goal cases need no
                    // separate PlaceFloor.
                    case '*':
                        GridManager.Instance.PlaceGoal(gridPos);
                        break;
                    // '+' is a player standing on a goal, and 'O' further down is a box standing
                    // on a goal.
                    case '+':
                        SpawnPlayer(gridPos);
                        GridManager.Instance.PlaceGoal(gridPos);
                        break;
                    case 'O':
                        SpawnBox(gridPos);
                        GridManager.Instance.PlaceGoal(gridPos);
                        break;
                    case '.':
                        GridManager.Instance.PlaceFloor(gridPos);
                        break;
                    default:
                        // The warning reports text coordinates, with y counted from the top line,
                        // not the flipped grid y.
                        Debug.LogWarning($"알 수 없는 타일 문자: '{tileChar}' at ({x}, {y})");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Puzzle data wins when both kinds are set. Music restarts whenever a clip is assigned, even
    /// if nothing was reloaded.
    /// </summary>
    public void ResetLevel()
    {
        if (currentPuzzleLevelData != null)
        {
            LoadPuzzleLevel(currentPuzzleLevelData);
            Debug.Log("<color=yellow>퍼즐 레벨 리셋!</color>");
        }
        else if (currentLevelData != null)
        {
            LoadLevel(currentLevelData);
            Debug.Log("<color=yellow>소코반 레벨 리셋!</color>");
        }
        else
        {
            Debug.LogWarning("리셋할 레벨이 없습니다!");
        }

        if (bgmClip != null)
        {
            AudioManager.Instance?.PlayBGM(bgmClip);
        }
    }

    void Start()
    {
        // FPS를 높이는 함수
        Application.targetFrameRate = 200;
        
        // Uses the same priority as ResetLevel. With no level data, systems still initialize over
        // whatever objects are already placed in the scene.
        if (currentPuzzleLevelData != null)
        {
            LoadPuzzleLevel(currentPuzzleLevelData);
        }
        else if (currentLevelData != null)
        {
            LoadLevel(currentLevelData);
        }
        else
        {
            InitializeAllSystems();
        }

        if (bgmClip != null)
        {
            AudioManager.Instance?.PlayBGM(bgmClip);
        }
    }

    void Update()
    {
        // Keyboard.current is null when no keyboard is present, so it is checked before reading
        // the key.
        if (Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame)
        {
            ResetLevel();
        }
    }

    /// <summary>
    /// Runs only while Playing, so after a victory the button just warns. On failure the error
    /// effect plays and the state is left unchanged.
    /// </summary>
    public void ExecuteCode()
    {
        if (currentState != GameState.Playing)
        {
            Debug.LogWarning("<color=orange>게임이 Playing 상태가 아닙니다!</color>");
            return;
        }

        Debug.Log($"<color=cyan>========== RUN 버튼 클릭! ==========</color>");

        // RUN 버튼 사운드 재생
        AudioManager.Instance?.PlaySFX("Run");

        if (CodeExecutionEngine.Instance != null)
        {
            bool success = CodeExecutionEngine.Instance.ExecuteAllCodeBlocks();

            if (success)
            {
                Debug.Log($"<color=green>코드 실행 완료!</color>");

                UIManager.Instance.CompileSuccessEffect();

                // 퍼즐 레벨인 경우 승리 조건 체크 (문 블록 기반)
                CheckVictoryConditionForPuzzle();
            }
            else
            {
                UIManager.Instance.CompileErrorEffect();

                Debug.Log($"<color=red>코드 실행 실패! 컴파일 에러를 확인하세요.</color>");
            }
        }
        else
        {
            Debug.Log($"<color=red>CodeExecutionEngine이 없습니다!</color>");
        }
    }

    /// <summary>
    /// FindObjectsByType skips inactive objects by default, so only active DoorBlocks count. With
    /// two doors left, it just logs 2 and the state stays Playing.
    /// </summary>
    private void CheckVictoryConditionForPuzzle()
    {
        DoorBlock[] doors = FindObjectsByType<DoorBlock>(FindObjectsSortMode.None);
        
        if (doors.Length == 0)
        {
            currentState = GameState.Victory;
            Debug.Log($"<color=green>========== 퍼즐 클리어! ==========</color> 이동 횟수: {moveCount}");
        }
        else
        {
            Debug.Log($"<color=yellow>남은 문: {doors.Length}개</color>");
        }
    }
}
