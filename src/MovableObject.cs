using System.Collections;
using DG.Tweening;
using UnityEngine;

public abstract class MovableObject : MonoBehaviour
{
    // 현재 그리드 좌표 계산
    public Vector2Int GridPosition
    {
        get
        {
            if (GridManager.Instance != null)
                return GridManager.Instance.WorldToGrid(transform.position);

            // Without a GridManager the world position is truncated toward zero, so (2.9, -0.5)
            // becomes (2, 0).
            return new Vector2Int((int)transform.position.x, (int)transform.position.y);
        }
    }

    public bool IsMoving => isMoving;
    protected bool isMoving = false;

    [Header("Movement Settings")]
    [SerializeField] protected Ease moveEase = Ease.InOutQuad;
    Vector2Int OriginalPos;

    private void Start()
    {
        SyncPositionToGrid();
    }

    public void SetPosition(Vector2Int targetGridPos)
    {
        // 오브젝트 매니저에 위치 업데이트 알림
        if (MoveableObjManager.Instance != null)
        {
            // This must run before the transform moves, because GridPosition still reads the old
            // cell here.
            MoveableObjManager.Instance.UpdateObjPosition(this, GridPosition, targetGridPos);
        }
        // 월드 좌표로 변환
        Vector3 targetWorldPos = GridManager.Instance.GridToWorld(targetGridPos);
        transform.position = targetWorldPos;
    }

    // 그리드 이동
    public IEnumerator MoveToPosition(Vector2Int targetGridPos, System.Action callback = null)
    {
        isMoving = true;

        // 오브젝트 매니저에 위치 업데이트 알림
        if (MoveableObjManager.Instance != null)
        {
            // The registry points at the target cell for the whole tween, so the destination
            // counts as occupied while moving.
            MoveableObjManager.Instance.UpdateObjPosition(this, GridPosition, targetGridPos);
        }

        // 월드 좌표로 변환
        Vector3 targetWorldPos = GridManager.Instance.GridToWorld(targetGridPos);

        // 이동
        yield return transform.DOMove(targetWorldPos, GameVar.blockMoveTime)
            .SetEase(moveEase)
            .WaitForCompletion();

        // This is cleared before OnMoveComplete and the callback, so they may start another move.
        isMoving = false;

        // 이동 완료 후 처리 (아이템 체크 등을 자식 클래스에서 오버라이드)
        OnMoveComplete();

        // 콜백 실행
        callback?.Invoke();
    }

    // 이동 완료 후 호출 (자식 클래스에서 오버라이드 가능)
    protected virtual void OnMoveComplete()
    {
    }

    // 현재 위치를 그리드에 맞춤 (디버그/초기화용)
    public void SyncPositionToGrid()
    {
        if (GridManager.Instance != null)
        {
            // 월드 좌표도 그리드 중심에 맞춤
            transform.position = GridManager.Instance.GridToWorld(GridPosition);
            // SetDefault restores this position. It is recorded only when a GridManager exists.
            OriginalPos = GridPosition;

            Debug.Log($"좌표 동기화 완료: {GridPosition}");
        }
    }

    // 에디터 시각화
    protected virtual void OnDrawGizmos()
    {
        if (Application.isPlaying && GridManager.Instance != null)
        {
            // 현재 그리드 위치 표시
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(GridManager.Instance.GridToWorld(GridPosition), Vector3.one * 0.9f);
        }
    }

    public void SetDefault()
    {
        if (MoveableObjManager.Instance != null)
        {
            // GridPosition is read before the transform moves, as in SetPosition.
            MoveableObjManager.Instance.UpdateObjPosition(this, GridPosition, OriginalPos);
        }
        // 월드 좌표로 변환
        transform.position = GridManager.Instance.GridToWorld(OriginalPos);

        gameObject.SetActive(true);
    }
}
