using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [Header("Follow Settings")]
    [SerializeField] private Transform target;          // 따라갈 대상
    /// <summary>
    /// This is a per-frame Lerp fraction, so the result depends on frame rate. At 0.125, each frame
    /// closes 12.5% of the remaining gap, and after 10 frames about 26% is left (0.875^10).
    /// </summary>
    [SerializeField] private float smoothSpeed = 0.125f; // 부드러움 (0~1, 1이면 즉시 이동)
    [SerializeField] private Vector3 offset = new Vector3(0, 0, -10); // 카메라 오프셋

    [Header("Camera Bounds (Optional)")]
    [SerializeField] private bool useBounds = false;
    [SerializeField] private float minX = -10f;
    [SerializeField] private float maxX = 10f;
    [SerializeField] private float minY = -10f;
    [SerializeField] private float maxY = 10f;

    public static CameraFollow Instance { get; private set; }

    /// <summary>
    /// Unlike AudioManager, this instance is not kept across scene loads.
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

    /// <summary>
    /// Runs in LateUpdate so the target has already moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (target == null) return;

        // 목표 위치 계산
        Vector3 desiredPosition = target.position + offset;

        // 경계 제한 적용
        if (useBounds)
        {
            // Bounds clamp the camera position after the offset is added, not the target position.
            desiredPosition.x = Mathf.Clamp(desiredPosition.x, minX, maxX);
            desiredPosition.y = Mathf.Clamp(desiredPosition.y, minY, maxY);
        }

        // 부드럽게 이동
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);

        // Z 위치는 유지
        smoothedPosition.z = offset.z;

        // 카메라 위치 업데이트
        transform.position = smoothedPosition;
    }

    /// <summary>
    /// 추적 대상을 설정합니다.
    /// </summary>
    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        if (target != null)
        {
            Debug.Log($"<color=cyan>카메라 타겟 변경:</color> {target.name}");
        }
    }

    /// <summary>
    /// 현재 추적 대상을 가져옵니다.
    /// </summary>
    public Transform GetTarget()
    {
        return target;
    }

    /// <summary>
    /// 카메라를 즉시 타겟 위치로 이동합니다 (부드러움 무시).
    /// </summary>
    public void SnapToTarget()
    {
        if (target == null) return;

        Vector3 desiredPosition = target.position + offset;

        if (useBounds)
        {
            // Same clamping as LateUpdate. Keep both in step.
            desiredPosition.x = Mathf.Clamp(desiredPosition.x, minX, maxX);
            desiredPosition.y = Mathf.Clamp(desiredPosition.y, minY, maxY);
        }

        // Z always comes from the offset, never from the target.
        desiredPosition.z = offset.z;
        transform.position = desiredPosition;
    }

    /// <summary>
    /// 카메라 경계를 설정합니다.
    /// </summary>
    public void SetBounds(float minXBound, float maxXBound, float minYBound, float maxYBound)
    {
        // Calling this turns clamping on. Each min should not exceed its max.
        useBounds = true;
        minX = minXBound;
        maxX = maxXBound;
        minY = minYBound;
        maxY = maxYBound;
    }

    /// <summary>
    /// 카메라 경계를 제거합니다.
    /// </summary>
    public void DisableBounds()
    {
        useBounds = false;
    }
}
