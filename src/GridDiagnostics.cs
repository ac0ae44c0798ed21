/*
 * Logs the Grid and wall Tilemap settings and compares the cell-centre world position each reports
 * for one test cell. It runs at Start and again on each R press. When the centres differ by more
 * than 0.01 on x or y, it prints the settings that differ from the expected defaults. In the Scene
 * view, OnDrawGizmos draws both centres as wire cubes so a mismatch is visible without reading the
 * log.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Grid, Tilemap, Player의 좌표계 일치 여부를 진단하는 스크립트
/// </summary>
public class GridDiagnostics : MonoBehaviour
{
    [Header("Grid Components")]
    public Grid grid;
    public Tilemap wallTilemap;
    
    [Header("Test Position")]
    public Vector2Int testGridPosition = new Vector2Int(5, 5);
    
    void Start()
    {
        DiagnoseGridSettings();
    }
    
    /// <summary>
    /// Reads R through the legacy Input class, while GameManager reads R through the Input System.
    /// When both scripts are in a scene, one press both re-diagnoses and resets the level.
    /// </summary>
    void Update()
    {
        // R 키로 재진단
        if (Input.GetKeyDown(KeyCode.R))
        {
            DiagnoseGridSettings();
        }
    }
    
    void DiagnoseGridSettings()
    {
        // Either missing reference stops the whole diagnosis, since every later step needs both.
        if (grid == null || wallTilemap == null)
        {
            Debug.LogError("Grid 또는 Tilemap이 설정되지 않았습니다!");
            return;
        }
        
        Debug.Log("<color=yellow>===== Grid 설정 진단 =====</color>");
        
        // Grid 설정 확인
        Debug.Log($"<color=cyan>[Grid Settings]</color>");
        Debug.Log($"  - Cell Size: {grid.cellSize}");
        Debug.Log($"  - Cell Gap: {grid.cellGap}");
        Debug.Log($"  - Cell Layout: {grid.cellLayout}");
        Debug.Log($"  - Cell Swizzle: {grid.cellSwizzle}");
        Debug.Log($"  - Grid Transform Position: {grid.transform.position}");
        
        // Tilemap 설정 확인
        Debug.Log($"<color=cyan>[Tilemap Settings]</color>");
        Debug.Log($"  - Tilemap Anchor: {wallTilemap.tileAnchor}");
        Debug.Log($"  - Tilemap Orientation: {wallTilemap.orientation}");
        Debug.Log($"  - Tilemap Transform Position: {wallTilemap.transform.position}");
        Debug.Log($"  - Tilemap Transform Local Position: {wallTilemap.transform.localPosition}");
        
        // 좌표 변환 테스트
        Debug.Log($"<color=cyan>[Coordinate Conversion Test]</color>");
        
        Vector3Int gridPos = new Vector3Int(testGridPosition.x, testGridPosition.y, 0);
        
        // Grid의 셀 중심 월드 좌표
        Vector3 gridCenterWorld = grid.GetCellCenterWorld(gridPos);
        Debug.Log($"  - Grid Position: {testGridPosition}");
        Debug.Log($"  - Cell Center World: {gridCenterWorld}");
        
        // Tilemap의 셀 중심 월드 좌표
        Vector3 tilemapCenterWorld = wallTilemap.GetCellCenterWorld(gridPos);
        Debug.Log($"  - Tilemap Cell Center World: {tilemapCenterWorld}");
        
        // 차이 계산
        Vector3 offset = gridCenterWorld - tilemapCenterWorld;
        Debug.Log($"  - <color=red>Offset (Grid - Tilemap): {offset}</color>");
        // A zero cell size component gives an infinite or NaN tile offset here rather than an
        // exception.
        Debug.Log($"  - <color=red>Offset in tiles: ({offset.x / grid.cellSize.x}, {offset.y / grid.cellSize.y})</color>");
        
        // 역변환 테스트
        Vector3Int backToGrid = grid.WorldToCell(gridCenterWorld);
        Debug.Log($"  - World to Cell (back): {backToGrid}");
        
        // 타일 존재 확인
        bool hasWallTile = wallTilemap.HasTile(gridPos);
        Debug.Log($"  - Has Tile at {gridPos}: {hasWallTile}");
        
        Debug.Log("<color=yellow>===== 진단 완료 =====</color>");
        
        // 해결 방법 제안
        Debug.Log($"<color=green>[해결책 제안]</color>");
        // The 0.01 tolerance absorbs float rounding, and z is not compared. If the mismatch comes
        // from a setting other than the four checked below, only the header line prints.
        if (Mathf.Abs(offset.x) > 0.01f || Mathf.Abs(offset.y) > 0.01f)
        {
            Debug.Log($"<color=orange>Grid와 Tilemap의 Cell Center가 일치하지 않습니다!</color>");
            
            if (grid.cellSize != new Vector3(1, 1, 0))
            {
                Debug.Log($"  → Grid Cell Size를 (1, 1, 0)으로 변경하세요. 현재: {grid.cellSize}");
            }
            
            if (wallTilemap.tileAnchor != Vector3.zero)
            {
                Debug.Log($"  → Tilemap Tile Anchor를 (0, 0, 0)으로 변경하세요. 현재: {wallTilemap.tileAnchor}");
            }
            
            if (grid.transform.position != Vector3.zero)
            {
                Debug.Log($"  → Grid Transform Position을 (0, 0, 0)으로 변경하세요. 현재: {grid.transform.position}");
            }
            
            if (wallTilemap.transform.localPosition != Vector3.zero)
            {
                Debug.Log($"  → Tilemap Local Position을 (0, 0, 0)으로 변경하세요. 현재: {wallTilemap.transform.localPosition}");
            }
        }
        else
        {
            Debug.Log($"<color=green>Grid 설정이 정상입니다!</color>");
        }
    }
    
    // 디버그 시각화
    void OnDrawGizmos()
    {
        if (grid == null || wallTilemap == null) return;
        
        Vector3Int gridPos = new Vector3Int(testGridPosition.x, testGridPosition.y, 0);
        Vector3 gridCenter = grid.GetCellCenterWorld(gridPos);
        
        // Grid의 셀 중심 (초록색)
        Gizmos.color = Color.green;
        // The green cube is larger than the red one, so both stay visible when the two centres
        // coincide. OnDrawGizmos also runs in edit mode.
        Gizmos.DrawWireCube(gridCenter, Vector3.one * 0.8f);
        
        // Tilemap의 셀 중심 (빨간색)
        Vector3 tilemapCenter = wallTilemap.GetCellCenterWorld(gridPos);
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(tilemapCenter, Vector3.one * 0.6f);
    }
}
