using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine;
using BlockType = PuzzleLevelData.BlockPlacementData.BlockType;

/// <summary>
/// The level assets that Unity's editor would hold: puzzle levels written as maps, in the characters
/// that the board prints (see README), and the Sokoban level with its own default map.
/// </summary>
public static class Levels
{
    static readonly Dictionary<char, BlockType> Kinds = new Dictionary<char, BlockType>
    {
        ['T'] = BlockType.True, ['F'] = BlockType.False, ['='] = BlockType.Equals, ['C'] = BlockType.Code,
        ['D'] = BlockType.Door, ['B'] = BlockType.Conveyor, ['H'] = BlockType.Heavy, ['W'] = BlockType.Wall,
    };

    /// <summary>A puzzle level from its map; the top row is the highest y. The scene paints the border walls.</summary>
    public static PuzzleLevelData Puzzle(string name, params string[] rows)
    {
        var level = Host.Asset<PuzzleLevelData>(name);
        Host.Set(level, "levelName", name);
        Host.Set(level, "gridWidth", rows.Max(r => r.Length));
        Host.Set(level, "gridHeight", rows.Length);
        Host.Set(level, "hasRunButton", false);
        for (int y = 0; y < rows.Length; y++)
        {
            string row = rows[rows.Length - 1 - y];
            for (int x = 0; x < row.Length; x++)
            {
                char c = row[x];
                var pos = new Vector2Int(x, y);
                if (c == '@') Host.Set(level, "playerStartPosition", pos);
                else if (c == 'N') level.NPCs.Add(new PuzzleLevelData.NPCPlacementData { position = pos, npcName = $"NPC{level.NPCs.Count + 1}" });
                else if (c == '?' || c == '!') level.Items.Add(new PuzzleLevelData.ItemPlacementData { itemType = c == '?' ? ItemType.IfStatement : ItemType.ForStatement, position = pos });
                else if (c == 'R') { Host.Set(level, "runButtonPosition", pos); Host.Set(level, "hasRunButton", true); }
                else if (char.IsDigit(c)) level.Blocks.Add(new PuzzleLevelData.BlockPlacementData { blockType = BlockType.Number, position = pos, numberValue = c - '0' });
                else if (Kinds.TryGetValue(c, out BlockType kind)) level.Blocks.Add(new PuzzleLevelData.BlockPlacementData { blockType = kind, position = pos });
            }
        }
        return level;
    }

    /// <summary>Links the code block at <paramref name="code"/> to a door and / or a conveyor.</summary>
    public static void Link(PuzzleLevelData level, Vector2Int code, Vector2Int? door = null, Vector2Int? conveyor = null)
    {
        level.CodeBlockConnections.Add(new PuzzleLevelData.CodeBlockConnection
        {
            codeBlockPosition = code,
            hasDoor = door.HasValue, doorPosition = door ?? default,
            hasConveyor = conveyor.HasValue, conveyorPosition = conveyor ?? default,
        });
    }

    public static PuzzleLevelData.BlockPlacementData Block(PuzzleLevelData level, Vector2Int pos) =>
        level.Blocks.First(b => b.position == pos);

    /// <summary>
    /// The shipped level. Left: the player, the if (?) and for (!) items, two NPCs, the Run button.
    /// The for code block (3,7) takes its NPC below it and digits in the three cells to its right;
    /// 1 and 2 wait above them. It runs the belt at (7,1) carrying a 5; the Run button runs it.
    /// The if code block (8,7) holds "_ == 3" with a 3 above its first slot; it opens the door (14,5)
    /// and runs the upward belt under the heavy block. Past the door: the portal (16,5).
    /// </summary>
    public static PuzzleLevelData Shipped()
    {
        PuzzleLevelData level = Puzzle("Puzzle Level 1",
            "####################",
            "#.............W....#",
            "#..........T..W....#",
            "#...12...3....W....#",
            "#..C....C.=3..W....#",
            "#.............W....#",
            "#.............D....#",
            "#.N...N...R.F.W....#",
            "#.............W....#",
            "#.@.?.!......HW....#",
            "#......B5....BW....#",
            "####################");
        Host.Set(level, "runButtonLinkedCodeBlock", new Vector2Int(3, 7));
        Link(level, new Vector2Int(3, 7), conveyor: new Vector2Int(7, 1));
        Link(level, new Vector2Int(8, 7), door: new Vector2Int(14, 5), conveyor: new Vector2Int(13, 1));
        Block(level, new Vector2Int(13, 1)).conveyorDirection = Vector2Int.up;
        Block(level, new Vector2Int(13, 1)).conveyorLength = 2;
        return level;
    }

    public static readonly Vector2Int ShippedPortal = new Vector2Int(16, 5);
}
