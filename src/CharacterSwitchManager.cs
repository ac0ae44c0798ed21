using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 조작 캐릭터 전환 관리자
/// 숫자키(1, 2, 3...)로 조작할 캐릭터 전환
/// </summary>
public class CharacterSwitchManager : MonoBehaviour
{
    public static CharacterSwitchManager Instance { get; private set; }

    [Header("Controllable Characters")]
    public Character player;                         // 플레이어 캐릭터
    public List<NPC> controllableNPCs = new List<NPC>(); // 조작 가능한 NPC 리스트

    // 현재 조작 중인 캐릭터
    private MovableObject currentCharacter;          // 현재 조작 중인 캐릭터
    /// <summary>
    /// 0 is the player, and value i + 1 means controllableNPCs[i].
    /// </summary>
    private int currentIndex = 0;                    // 현재 인덱스 (0=Player, 1~N=NPC 순서)

    // UI 업데이트용 이벤트/델리게이트
    public System.Action<int> OnCharacterSwitched;    // idx 전달
    public System.Action OnCharacterListChanged;      // NPC 추가 or 플레이어 등록 바뀔 때

    /// <summary>
    /// 컨트롤 가능한 NPC 리스트 반환
    /// </summary>
    public List<NPC> ControllableNPCs
    {
        get { return controllableNPCs; }
    }

    /// <summary>
    /// 싱글톤 초기화
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second manager destroys its whole GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 초기 설정: 플레이어 조작 모드
    /// </summary>
    void Start()
    {
        if (player != null)
        {
            // Selecting the player at start also disables input on every listed NPC.
            SwitchToCharacter(player);
        }
    }

    /// <summary>
    /// 매 프레임 키 입력 감지 및 캐릭터 전환
    /// </summary>
    void Update()
    {
        // 숫자키 1: 플레이어
        if (Keyboard.current != null && Keyboard.current.digit1Key.wasPressedThisFrame)
        {
            if (player != null)
            {
                SwitchToCharacter(player);
                currentIndex = 0;
            }
        }

        // 숫자키 2~10: NPC 1~9번
        for (int i = 0; i < 9; i++)
        {
            // Keys 2 to 9 select controllableNPCs[0] to [7], and the 0 key (number 10) selects
            // [8]. NPCs past the ninth can only be chosen through SwitchToNPC. If several keys go
            // down in one frame, the highest index wins because it switches last.
            if (GetNumberKeyPressed(i + 2) && i < controllableNPCs.Count)
            {
                currentIndex = i + 1;
                SwitchToCharacter(controllableNPCs[i]);
            }
        }
    }

    /// <summary>
    /// 숫자키 상태 확인 헬퍼 메서드
    /// </summary>
    public bool GetNumberKeyPressed(int number)
    {
        if (Keyboard.current == null) return false;

        switch (number)
        {
            case 2: return Keyboard.current.digit2Key.wasPressedThisFrame;
            case 3: return Keyboard.current.digit3Key.wasPressedThisFrame;
            case 4: return Keyboard.current.digit4Key.wasPressedThisFrame;
            case 5: return Keyboard.current.digit5Key.wasPressedThisFrame;
            case 6: return Keyboard.current.digit6Key.wasPressedThisFrame;
            case 7: return Keyboard.current.digit7Key.wasPressedThisFrame;
            case 8: return Keyboard.current.digit8Key.wasPressedThisFrame;
            case 9: return Keyboard.current.digit9Key.wasPressedThisFrame;
            case 10: return Keyboard.current.digit0Key.wasPressedThisFrame;
            default: return false;
        }
    }

    /// <summary>
    /// 특정 캐릭터로 전환
    /// </summary>
    private void SwitchToCharacter(MovableObject character)
    {
        if (character == null)
        {
            return;
        }

        // 현재 캐릭터 갱신
        currentCharacter = character;

        // 카메라 타겟 전환
        if (CameraFollow.Instance != null)
        {
            CameraFollow.Instance.SetTarget(character.transform);
        }

        // 플레이어 입력 제어
        if (player != null)
        {
            player.SetInputEnabled(character == player);
        }

        // UI 업데이트: 캐릭터 인덱스 불러오기 (플레이어: 0, NPC: 1~)
        if (character == player)
        {
            OnCharacterSwitched?.Invoke(0);
        }
        else
        {
            // IndexOf gives -1 for a character not in the list, which reports 0, the same as the
            // player.
            int npcIndex = controllableNPCs.IndexOf(character as NPC);
            OnCharacterSwitched?.Invoke(npcIndex + 1);
        }

        // NPC 입력 제어 (플레이어 제외)
        foreach (var npc in controllableNPCs)
        {
            // Every listed NPC except the chosen one is disabled, so at most one character takes
            // input at a time.
            npc.SetInputEnabled(character == npc);
        }

        // 디버그 로그
        string charName = character == player ? "플레이어" : $"NPC {currentIndex}";
        Debug.Log($"<color=yellow>조작 캐릭터 전환:</color> {charName}");
    }

    /// <summary>
    /// NPC를 조작 가능한 목록에 추가
    /// </summary>
    public void RegisterNPC(NPC npc)
    {
        // Duplicates are ignored so each NPC keeps one index and one key.
        if (npc == null || controllableNPCs.Contains(npc))
        {
            return;
        }

        controllableNPCs.Add(npc);
        // After Add, Count + 1 is the key number. The first NPC gets 2, and the ninth gets 10,
        // which is the 0 key.
        Debug.Log($"<color=green>NPC 등록!</color> 번호: {controllableNPCs.Count + 1}번 키로 전환 가능");
    }

    /// <summary>
    /// 특정 NPC로 전환
    /// </summary>
    public void SwitchToNPC(NPC npc)
    {
        if (npc == null || !controllableNPCs.Contains(npc))
        {
            return;
        }

        int npcIndex = controllableNPCs.IndexOf(npc);
        // currentIndex is set before switching so the log inside SwitchToCharacter shows the new
        // number.
        currentIndex = npcIndex + 1;
        SwitchToCharacter(npc);
    }

    /// <summary>
    /// 플레이어 설정
    /// </summary>
    public void SetPlayer(Character playerCharacter)
    {
        player = playerCharacter;

        if (player != null)
        {
            SwitchToCharacter(player);
            currentIndex = 0;
        }
    }

    /// <summary>
    /// 현재 조작 중인 캐릭터 가져오기
    /// </summary>
    public MovableObject GetCurrentCharacter()
    {
        return currentCharacter;
    }

    /// <summary>
    /// 조작 중인 NPC 목록 클리어
    /// </summary>
    public void ClearAllNPCs()
    {
        foreach (var npc in controllableNPCs)
        {
            // Inputs are switched off before Clear, because SwitchToCharacter below only touches
            // NPCs still in the list.
            npc.SetInputEnabled(false);
        }
        controllableNPCs.Clear();

        // 플레이어로 복귀
        if (player != null)
        {
            SwitchToCharacter(player);
            currentIndex = 0;
        }
    }

    /// <summary>
    /// 현재 조작 중인 NPC 개수
    /// </summary>
    public int GetControllableNPCCount()
    {
        return controllableNPCs.Count;
    }
}
