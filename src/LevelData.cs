/*
 * Holds one level's name, number and a text map as an editor asset. Width and height are derived
 * from the map text on each call, and OnValidate counts the map symbols whenever the asset changes
 * in the editor, logging warnings for problems without blocking the edit.
 */
using UnityEngine;

/// <summary>
/// 레벨 데이터를 저장하는 ScriptableObject
/// </summary>
[CreateAssetMenu(fileName = "Level", menuName = "Sokoban/Level Data")]
public class LevelData : ScriptableObject
{
    [Header("Level Info")]
    [SerializeField]
    private string levelName = "Level 1";
    [SerializeField]
    private int levelNumber = 1;

    [Header("Level Map")]
    [Tooltip("맵 표기법:\n# = 벽\n. = 바닥\n@ = 플레이어\n$ = 박스\n* = 목표\n+ = 목표 위의 플레이어\nO = 목표 위의 박스")]
    [TextArea(10, 30)]
    [SerializeField]
    private string levelMapText = "#######\r\n#.....#\r\n#.@$*.#\r\n#.....#\r\n#######";

    // 프로퍼티
    public string LevelName => levelName;
    public int LevelNumber => levelNumber;
    public string LevelMapText => levelMapText;

    /// <summary>
    /// 실제 맵 크기 계산
    /// </summary>
    public int GetWidth()
    {
        // Only trailing whitespace is trimmed before splitting on '\n', so each row may still end
        // with '\r' from "\r\n" endings, which the per-row TrimEnd below removes.
        string[] lines = levelMapText.TrimEnd().Split('\n');
        if (lines.Length == 0)
            return 0;

        int maxWidth = 0;
        foreach (string line in lines)
        {
            // Width is the longest row, so ragged maps count by their widest line; the default
            // map's rows such as "#######\r" count as 7.
            maxWidth = Mathf.Max(maxWidth, line.TrimEnd().Length);
        }
        return maxWidth;
    }

    public int GetHeight()
    {
        // Trim on both ends keeps leading and trailing blank lines out of the count, but blank
        // lines inside the map still count as rows; the default map gives 5.
        string[] lines = levelMapText.Trim().Split('\n');
        return lines.Length;
    }

    /// <summary>
    /// 맵 유효성 검증
    /// </summary>
    private void OnValidate()
    {
        // An empty or whitespace-only map stops here, so no symbol counts are checked.
        if (string.IsNullOrWhiteSpace(levelMapText))
        {
            Debug.LogWarning($"[{levelName}] 레벨 맵 데이터가 비어있습니다!");
            return;
        }

        // 박스 = 목표 지점 개수 체크
        int playerCount = 0;
        int boxCount = 0;
        int goalCount = 0;

        // Every character of the whole text is scanned: '+' counts as both player and goal, and
        // 'O' as both box and goal; the default map gives one player, one box and one goal, so
        // nothing is logged.
        foreach (char c in levelMapText)
        {
            switch (c)
            {
                case '@':
                    playerCount++;
                    break;
                case '+':
                    playerCount++;
                    goalCount++;
                    break;
                case '$':
                    boxCount++;
                    break;
                case 'O':
                    boxCount++;
                    goalCount++;
                    break;
                case '*':
                    goalCount++;
                    break;
            }
        }

        if (playerCount == 0)
            Debug.LogWarning($"[{levelName}] 플레이어 시작 위치(@)가 없습니다!");
        else if (playerCount > 1)
            Debug.LogWarning($"[{levelName}] 플레이어가 {playerCount}개 있습니다! 1개만 있어야 합니다.");

        if (boxCount == 0)
            Debug.LogWarning($"[{levelName}] 박스($)가 없습니다!");

        if (goalCount == 0)
            Debug.LogWarning($"[{levelName}] 목표 지점(*)이 없습니다!");

        // This check runs independently of the zero checks above, so a map with no boxes and two
        // goals logs both warnings.
        if (boxCount != goalCount)
            Debug.LogWarning($"[{levelName}] 박스 개수({boxCount})와 목표 지점 개수({goalCount})가 다릅니다!");
    }
}
