/*
 * Resets a stage when the currently controlled character comes to rest inside this trigger.
 * OnTriggerEnter2D and OnTriggerExit2D track one occupant, which must be the player or a listed
 * NPC. Update polls it each frame. ExecuteTeleport moves the player to characterPos and each NPC
 * to ifPos or forPos by its type, updating MoveableObjManager. It then hands control back to the
 * player, clears stageReset.isRun and deactivates this object.
 */
using UnityEngine;
using DG.Tweening;

public class StagePotal : MonoBehaviour
{
    [Header("Reset Positions (Grid)")]
    public Vector2Int ifPos;
    public Vector2Int forPos;
    public Vector2Int characterPos;

    // 포탈에 들어온 객체 저장
    private MovableObject _targetInPortal;
    /// <summary>
    /// Must be assigned, because ExecuteTeleport writes to it without a null check.
    /// </summary>
    public StageReset stageReset;

    /// <summary>
    /// Polled each frame because the occupant may stop moving, or become the controlled character,
    /// well after entering.
    /// </summary>
    private void Update()
    {
        // 포탈 안에 아무것도 없으면 패스
        if (_targetInPortal == null) return;

        // [핵심 로직] 포탈 안에 있는 애가 "현재 조종(Active) 중인 애"인지 매 프레임 확인
        // 그리고 그 애가 "멈춰 서 있는지(IsMoving == false)" 확인
        if (CharacterSwitchManager.Instance.GetCurrentCharacter() == _targetInPortal)
        {
            // 조작 중인데 멈추는 순간 이동
            if (!_targetInPortal.IsMoving)
            {
                // ExecuteTeleport deactivates this GameObject, so Update stops running after one
                // teleport.
                ExecuteTeleport();
            }
        }
    }

    private void ExecuteTeleport()
    {
        Character player = CharacterSwitchManager.Instance.player;
        // [원상복구 로직 관리]
        if (player != null)
        {
            if (MoveableObjManager.Instance != null)
            {
                // The manager is told the old and new cells before the transform moves.
                MoveableObjManager.Instance.UpdateObjPosition(player, player.GridPosition, characterPos);
            }
            player.transform.position = GridManager.Instance.GridToWorld(characterPos);
        }
        foreach (var npc in CharacterSwitchManager.Instance.controllableNPCs)
        {
            if (npc == null) continue;
            
                // Every NPC type other than IfStatement goes to forPos.
                Vector2Int target = (npc.Type == NPC.NPCType.IfStatement) ? ifPos : forPos;
                if (MoveableObjManager.Instance != null) 
                {
                    MoveableObjManager.Instance.UpdateObjPosition(npc, npc.GridPosition, target);
                }
                npc.transform.position = GridManager.Instance.GridToWorld(target);
            
        }
        
        // Passes the player to SetPlayer after all characters have been placed.
        CharacterSwitchManager.Instance.SetPlayer(CharacterSwitchManager.Instance.player);

        Debug.Log($"<color=orange>{_targetInPortal.name}에 의해 포탈 작동 완료</color>");
        stageReset.isRun = false;
        
        gameObject.SetActive(false);
        
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        MovableObject obj = other.GetComponent<MovableObject>();
        if (obj != null)
        {
            // 플레이어 혹은 리스트에 등록된 NPC만 진입 인식
            if (obj == CharacterSwitchManager.Instance.player || CharacterSwitchManager.Instance.controllableNPCs.Contains(obj as NPC))
            {
                // A later qualifying entrant replaces the earlier one, so only the most recent is
                // tracked.
                _targetInPortal = obj;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        MovableObject obj = other.GetComponent<MovableObject>();
        // Only the tracked occupant clears the slot. Other objects leaving have no effect.
        if (obj != null && _targetInPortal == obj)
        {
            _targetInPortal = null;
        }
    }

    // 디버깅용 Gizmos
    protected virtual void OnDrawGizmos()
    {
        DrawBox(ifPos, Color.cyan);
        DrawBox(forPos, Color.magenta);
        DrawBox(characterPos, Color.yellow);

        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            Gizmos.color = Color.green;
            Bounds b = col.bounds;
            Gizmos.DrawWireCube(b.center, b.size);
        }
    }

    private void DrawBox(Vector2Int pos, Color color)
    {
        Gizmos.color = color;
        // Cell centers are computed as pos + 0.5 here, not via GridManager. For example, (2, 3)
        // draws at (2.5, 3.5, 0).
        Gizmos.DrawWireCube(new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0), Vector3.one * 0.7f);
    }
}
