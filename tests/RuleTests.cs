using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// One header line is logged per failed run.
    /// </summary>
    int CompileErrors => Log.Count(line => line.Contains("=== 코드 실행 중 에러 발생 ==="));

    /// <summary>
    /// Each call loads a fresh machine and expects one new error, no belt step, the door still shut
    /// and H still at (2,4).
    /// </summary>
    void RunsNothing(string slots, ItemType? item, char npcCell = 'N')
    {
        Machine(slots, item, npcCell);
        int belts = Played("Belt"), errors = CompileErrors;
        Click("RUN");
        Assert.Equal(belts, Played("Belt"));
        Assert.Equal(errors + 1, CompileErrors);
        Assert.False(DoorOpen);
        Assert.Equal(Cell(2, 4), Carried);
    }

    [Fact]
    public void ForStatementRepeatsTheDigitsCountOrFails()
    {
        Machine("12.", ItemType.ForStatement);
        Click("RUN");
        // "12" reads as twelve, but H moves only three cells, to (5,4).
        Assert.Equal(12, Played("Belt"));
        Assert.Equal(Cell(5, 4), Carried);

        // Fails on an empty first slot, a non-digit second slot, no item, or no NPC in the slot.
        RunsNothing(".1.", ItemType.ForStatement);
        RunsNothing("1F.", ItemType.ForStatement);
        RunsNothing("1..", null);
        RunsNothing("1..", null, npcCell: '.');
    }

    [Fact]
    public void IfStatementRunsOnceOnlyWhenTrue()
    {
        // A false condition is logged as an error, just like a bad program.
        RunsNothing("F..", ItemType.IfStatement);
        RunsNothing("1=2", ItemType.IfStatement);

        Machine("1=1", ItemType.IfStatement);
        Click("RUN");
        Assert.Equal(1, Played("Belt"));
        // A true if runs the belt exactly once.
        Assert.Equal(Cell(3, 4), Carried);
        Assert.True(DoorOpen);
    }

    [Fact]
    public void PushIsRefusedByWhatIsBehind()
    {
        foreach (var (row, message) in new[] { ("#@11.#", "블록을 연쇄로 밀 수 없습니다!"), ("#@1N.#", "npc 때문에 밀 수 없습니다!"), ("#@1W.#", "블록 뒤가 막혀있습니다!"), ("#@1#", "블록 뒤가 막혀있습니다!") })
        {
            // Cleared so a message left from an earlier row cannot pass this one.
            Log.Clear();
            string border = new string('#', row.Length);
            Play(Levels.Puzzle("Refuse", border, row, border));
            Keys("d");
            Assert.Equal(Cell(1, 1), Player.GridPosition);
            Assert.IsType<NumberBlock>(BlockAt(2, 1));
            Assert.True(Logged(message), row);
        }

        PuzzleLevelData fixedNumber = Levels.Puzzle("FixedNumber", "#####", "#@1.#", "#####");
        Levels.Block(fixedNumber, Cell(2, 1)).isMovable = false;
        // An '=' block and a number block with isMovable off do not move at all.
        foreach (PuzzleLevelData level in new[] { Levels.Puzzle("Fixed", "#####", "#@=.#", "#####"), fixedNumber })
        {
            Play(level);
            Keys("d");
            Assert.Equal(Cell(1, 1), Player.GridPosition);
            Assert.NotNull(BlockAt(2, 1));
        }

        Play(Levels.Puzzle("NpcPush", "#######", "#?@NT.#", "#######"));
        Keys("space space d");
        // With control on the NPC, "d" moves it to (4,1) and pushes T from (4,1) to (5,1).
        Assert.Equal(Cell(4, 1), NpcAt(4, 1).GridPosition);
        Assert.IsType<TrueBlock>(BlockAt(5, 1));

        // The NPC at (3,1) cannot push T onto the player at (1,1).
        Play(Levels.Puzzle("NpcPushOntoPlayer", "#####", "#@TN#", "#####"));
        NpcAt(3, 1).ApplyItem(ItemType.IfStatement);
        Keys("a");
        Assert.IsType<TrueBlock>(BlockAt(2, 1));
        Assert.True(Logged("플레이어 때문에 밀 수 없습니다!"));
    }

    [Fact]
    public void WalkingStopsAtWallsClosedDoorsAndCharacters()
    {
        Play(Levels.Puzzle("Walls", "######", "#@D.N#", "######"));
        Keys("d");
        Assert.Equal(Cell(1, 1), Player.GridPosition);
        ((DoorBlock)BlockAt(2, 1)).Open();
        // Once the door at (2,1) is open, d d reach (3,1). The NPC at (4,1) and the wall below
        // then stop the player, and refused steps leave MoveCount at 2.
        Keys("d d");
        Assert.Equal(Cell(3, 1), Player.GridPosition);
        Keys("d");
        Assert.Equal(Cell(3, 1), Player.GridPosition);
        Assert.True(Logged("NPC가 있어서 이동할 수 없습니다!"));
        Keys("s");
        Assert.Equal(Cell(3, 1), Player.GridPosition);
        Assert.Equal(2, GameManager.Instance.MoveCount);
    }

    [Fact]
    public void RunButtonNeedsTheControlledCharacterAndCooldown()
    {
        Machine("1..", ItemType.ForStatement);
        int Presses() => Log.Count(line => line.Contains("Run 버튼 밟음!"));
        // A press counts only for the character in control; here the NPC is selected while the
        // player stands on R.
        Keys("1 d d 2 space");
        Assert.Equal(0, Presses());

        // The second space falls in the cooldown; half a second later a press counts again.
        Keys("1 space space");
        Assert.Equal(1, Presses());
        Host.Run(0.5f);
        Keys("space");
        Assert.Equal(2, Presses());

        // The NPC, now in control, walks from (2,2) down to (2,1) and onto R at (3,1), and its
        // press counts.
        Keys("a a 2 s d");
        Keys("space");
        Assert.Equal(3, Presses());
    }

    [Fact]
    public void RepeatingBeltWrapsToItsFirstCell()
    {
        PuzzleLevelData level = Levels.Puzzle("Wrap", "#######", "#B..H.#", "#.CT..#", "#.N...#", "#######");
        Levels.Link(level, Cell(2, 2), conveyor: Cell(1, 3));
        Play(level);
        NpcAt(2, 1).ApplyItem(ItemType.IfStatement);
        // Set on the live block after Play; the field name is used as it stands.
        Host.Set(BlockAt(1, 3), "isReapeat", true);
        Click("RUN");
        // H at (4,3) wraps back to (2,3), the cell after B.
        Assert.Equal(Cell(2, 3), Carried);
        Assert.IsType<HeavyBlock>(BlockAt(2, 3));

        level = Levels.Puzzle("WrapOnlyCarried", "#######", "#B...T#", "#.CT..#", "#.N...#", "#######");
        Levels.Link(level, Cell(2, 2), conveyor: Cell(1, 3));
        Play(level);
        NpcAt(2, 1).ApplyItem(ItemType.IfStatement);
        Host.Set(BlockAt(1, 3), "isReapeat", true);
        Click("RUN");
        // A true block at (5,3) stays put, so nothing lands on (2,3).
        Assert.IsType<TrueBlock>(BlockAt(5, 3));
        Assert.Null(BlockAt(2, 3));
    }

    [Fact]
    public void GivingNeedsAnItemAndAPlainNpc()
    {
        Play(Levels.Puzzle("NoItem", "####", "#@N#", "####"));
        Keys("space");
        Assert.True(Logged("아이템을 먼저 획득하세요!"));
        Assert.Equal(NPC.NPCType.None, NpcAt(2, 1).Type);

        Play(Levels.Puzzle("Twice", "#####", "#.?.#", "#!@N#", "#####"));
        // The second give is refused because the NPC already has a type, so the for item stays in
        // hand.
        Keys("space space space 1 space");
        Assert.Equal(NPC.NPCType.IfStatement, NpcAt(3, 1).Type);
        Assert.Equal(1, ItemManager.Instance.GetItemCount(ItemType.ForStatement));
    }

    [Fact]
    public void LevelAssetsWarnAsTheEditorDoes()
    {
        var level = Host.Asset<LevelData>("Bad");
        foreach (var (map, warning) in new[]
        {
            ("", "레벨 맵 데이터가 비어있습니다!"), ("#.$.#", "플레이어 시작 위치(@)가 없습니다!"), ("#@@O#", "플레이어가 2개 있습니다!"),
            ("#@*#", "박스($)가 없습니다!"), ("#@$#", "목표 지점(*)이 없습니다!"), ("#@$$*#", "박스 개수(2)와 목표 지점 개수(1)가 다릅니다!"),
        })
        {
            Host.Set(level, "levelMapText", map);
            Host.Validate(level);
            Assert.True(Logged(warning), warning);
        }
        // With CR-LF lines, width 6 is "#@$*.#" without its '\r', and height is 3.
        Host.Set(level, "levelMapText", "###\r\n#@$*.#\r\n###");
        Assert.Equal(6, level.GetWidth());
        Assert.Equal(3, level.GetHeight());

        PuzzleLevelData puzzle = Levels.Puzzle("", "#1#", "#@#");
        Host.Set(puzzle, "playerStartPosition", Cell(-1, 0));
        puzzle.Blocks[0].position = Cell(3, 1);
        Host.Validate(puzzle);
        Assert.True(Logged("레벨 이름이 비어있습니다!"));
        Assert.True(Logged("플레이어 시작 위치가 그리드 범위를 벗어났습니다! (-1, 0)"));
        Assert.True(Logged("블록 위치가 그리드 범위를 벗어났습니다! Number at (3, 1)"));
        Host.Set(puzzle, "gridWidth", 0);
        Host.Validate(puzzle);
        // Height 2 comes from the two map rows.
        Assert.True(Logged("그리드 크기가 올바르지 않습니다! (0 x 2)"));
    }

    [Fact]
    public void RunWinsOnlyWithNoDoorLeftAndShowsErrors()
    {
        PuzzleLevelData level = Levels.Puzzle("Doors", "#######", "#.CT..#", "#.N.DD#", "#######");
        // Only (4,1) is linked, so (5,1) stays shut and the game stays Playing.
        Levels.Link(level, Cell(2, 2), door: Cell(4, 1));
        Play(level);
        NpcAt(2, 1).ApplyItem(ItemType.IfStatement);
        Click("RUN");
        Assert.True(Logged("남은 문: 1개"));
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentState);

        Machine("1..", null);
        Host.Click("RUN");
        Host.Run(1f);
        // The error text is visible one second after the failed run and faded out by four.
        Assert.True(Find<TextMeshProUGUI>("ErrorText").alpha > 0);
        Host.Run(3f);
        Assert.Equal(0, Find<TextMeshProUGUI>("ErrorText").alpha);
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentState);
    }
}
