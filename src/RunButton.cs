using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 캐릭터가 밟으면 연결된 코드 블록들을 재생하는 버튼
/// </summary>
public class RunButton : MonoBehaviour
{
    [Header("Button Settings")]
    [SerializeField] private Vector2Int gridPosition;
    
    [Header("Code Block Connection")]
    [SerializeField] private List<CodeBlock> linkedCodeBlock;  // 연결된 코드 블록들
    
    [SerializeField] private float cooldownTime = 0.5f;  // 쿨다운 시간 (0.5초)
    /// <summary>
    /// Starting at 0 means presses are ignored until Time.time reaches cooldownTime, for example
    /// the first 0.5 s after scene start.
    /// </summary>
    private float lastPressTime = 0f;  // 마지막으로 실행된 시간
    
    public void AddCodeBlock(CodeBlock codeBlock)
    {
        // Guards against a null list before the first append.
        if (linkedCodeBlock == null)
        {
            linkedCodeBlock = new List<CodeBlock>();
        }
        linkedCodeBlock.Add(codeBlock);
    }
    

    public Vector2Int GridPosition
    {
        get => gridPosition;
        set
        {
            gridPosition = value;
            if (GridManager.Instance != null)
            {
                transform.position = GridManager.Instance.GridToWorld(gridPosition);
            }
        }
    }

    private void Start()
    {
        // 위치 동기화
        SyncPositionToGrid();
    }

    private void Update()
    {
        // Player나 NPC가 Run 버튼 위에 있는지 확인
        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            CheckForCharacterOnButton();
        }
    }

    /// <summary>
    /// 버튼 위에 캐릭터가 있는지 구체적으로 확인 - 가장 명확한 방식
    /// </summary>
    private void CheckForCharacterOnButton()
    {
        // 쿨다운 확인 (중복 실행 방지)
        if (Time.time - lastPressTime < cooldownTime)
        {            
            return;  // 아직 쿨다운 중
        }
            
        // Player 확인
        Character player = FindAnyObjectByType<Character>();
        if (player != null)
        {
            // [안전 장치] 플레이어가 현재 조종(InputEnabled) 상태일 때만 스위치 작동
            if (player.GridPosition == gridPosition && (player.GetInputEnabled()))
            {
                PressButton();
                return;  // 버튼 눌렸으므로 함수 종료
            }
        }

        // NPC 확인
        NPC[] allNPCs = FindObjectsByType<NPC>(FindObjectsSortMode.None);
        foreach (var npc in allNPCs)
        {
            // [안전 장치] NPC가 현재 조종(InputEnabled) 상태일 때만 스위치 작동
            if (npc.GridPosition == gridPosition && npc.GetInputEnabled())
            {
                PressButton();
                return;  // 버튼 눌렸으므로 함수 종료
            }
        }
        
        // 밟고 있는 캐릭터 없음: 버튼 미눌림
        return;  
    }

    /// <summary>
    /// 버튼이 눌렸을 때 - 연결된 모든 코드 블록 실행
    /// </summary>
    private void PressButton()
    {
        // The cooldown starts even when no code blocks are linked.
        lastPressTime = Time.time;  // 실행 시간 기록
        
        Debug.Log($"<color=yellow>========== Run 버튼 밟음! (위치: {gridPosition}) ==========</color>");

        // A null list is reported as an error. An empty list passes this check and executes
        // nothing.
        if (linkedCodeBlock == null)
        {
            Debug.LogError($"<color=red>Run 버튼에 연결된 코드 블록이 없습니다! 위치: {gridPosition}</color>");
            return;
        }
        
        // 모든 연결된 코드 블록 실행
        if (CodeExecutionEngine.Instance != null)
        {
            // Linked code blocks execute in the order they were added.
            foreach(CodeBlock cb in  linkedCodeBlock)
            {
                CodeExecutionEngine.Instance.ExecuteCodeBlock(cb);
            }
            
        }
        else
        {
            Debug.LogError("CodeExecutionEngine이 없습니다!");
        }
    }

    /// <summary>
    /// 그리드 위치를 실제 월드 좌표에 동기화합니다.
    /// </summary>
    public void SyncPositionToGrid()
    {
        if (GridManager.Instance != null)
        {
            // 현재 월드 좌표를 그리드 좌표로 변환하여 저장 (Scene에 배치된 경우)
            gridPosition = GridManager.Instance.WorldToGrid(transform.position);

            // 그리드 좌표를 월드 좌표로 변환하여 위치 설정
            transform.position = GridManager.Instance.GridToWorld(gridPosition);
            Debug.Log($"좌표 동기화 완료: {gridPosition}");
        }
    }

    private void OnDrawGizmos()
    {
        // 에디터 모드(Play 상태가 아닐 때)에서도 Scene 배치 위치 표시
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(transform.position, Vector3.one * 0.9f);
            return;
        }

        if (Application.isPlaying && GridManager.Instance != null)
        {
            // Run 버튼 위치 표시
            Gizmos.color = Color.yellow;
            Vector3 buttonWorldPos = GridManager.Instance.GridToWorld(gridPosition);
            Gizmos.DrawWireCube(buttonWorldPos, Vector3.one * 0.9f);
        }
    }
}
