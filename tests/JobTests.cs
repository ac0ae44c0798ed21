using System.Collections.Generic;
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>One short test for each job, started the way a player starts it.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void TitleStartButtonLoadsMainMap()
    {
        Scenes.Register(Levels.Puzzle("One", "####", "#@.#", "####"), null);
        Host.Load("Title");
        Host.Frame();
        // No GameManager exists until Start loads the main map.
        Assert.Null(Object.FindAnyObjectByType<GameManager>());

        Click("Start");

        Assert.NotNull(Object.FindAnyObjectByType<GameManager>());
        Assert.Equal(Cell(1, 1), Player.GridPosition);
    }

    [Fact]
    public void PuzzleLevelLoadPlacesAndLinksEverything()
    {
        PuzzleLevelData level = Levels.Puzzle("All",
            "#########",
            "#@?!N.R.#",
            "#1TF=WDH#",
            "#C......#",
            "#B......#",
            "#########");
        Host.Set(level, "runButtonLinkedCodeBlock", Cell(1, 2));
        Levels.Link(level, Cell(1, 2), door: Cell(6, 3), conveyor: Cell(1, 1));
        Play(level);

        // Nine blocks are the seven on row y=3 plus C and B. The two items are ? and !, and R is
        // not counted.
        Assert.True(Logged("[All] 블록: 9개, 아이템: 2개, NPC: 1개"));
        // Text rows count down from the top: in six rows, row 1 is y = 6 - 1 - 1 = 4.
        Assert.Equal(Cell(1, 4), Player.GridPosition);
        Assert.Equal(GridManager.Instance.GridToWorld(Cell(1, 4)), Player.transform.position);
        Assert.Equal(1, ((NumberBlock)BlockAt(1, 3)).Number);
        var kinds = new[] { typeof(NumberBlock), typeof(TrueBlock), typeof(FalseBlock), typeof(EqualsBlock), typeof(WallBlock), typeof(DoorBlock), typeof(HeavyBlock) };
        Assert.Equal(kinds, Enumerable.Range(1, 7).Select(x => BlockAt(x, 3).GetType()));
        var code = (CodeBlock)BlockAt(1, 2);
        var belt = (ConveyorBelt)BlockAt(1, 1);
        Assert.Equal(new[] { (DoorBlock)BlockAt(6, 3) }, code.linkedDoors);
        Assert.Equal(new[] { belt }, code.linkedConveyors);
        // '?' places an if item and '!' a for item.
        Assert.Equal(ItemType.IfStatement, ItemManager.Instance.GetItemAtPosition(Cell(2, 4)).Type);
        Assert.Equal(ItemType.ForStatement, ItemManager.Instance.GetItemAtPosition(Cell(3, 4)).Type);
        Assert.Equal("NPC1", NpcAt(4, 4).name);
        var run = Object.FindAnyObjectByType<RunButton>();
        Assert.Equal(Cell(6, 4), run.GridPosition);
        Assert.Equal(new[] { code }, Field<List<CodeBlock>>(run, "linkedCodeBlock"));
        Assert.Equal(Player, CharacterSwitchManager.Instance.GetCurrentCharacter());
        Assert.Equal(NpcAt(4, 4), MoveableObjManager.Instance.GetObjAtPosition(Cell(4, 4)));
    }

    [Fact]
    public void SokobanLevelParsesItsMap()
    {
        var level = Host.Asset<LevelData>("Level 1");
        Assert.Equal(7, level.GetWidth());
        Assert.Equal(5, level.GetHeight());
        Scenes.Register(null, level);
        Host.Load("MainMap");
        Host.Run(0.2f);

        Box box = GameManager.Instance.GetAllBoxes().Single();
        Assert.Equal(Cell(2, 2), Player.GridPosition);
        Assert.Equal(Cell(3, 2), box.GridPosition);
        Assert.True(GridManager.Instance.wallTilemap.HasTile(new Vector3Int(6, 4, 0)));
        Assert.True(GridManager.Instance.goalTilemap.HasTile(new Vector3Int(4, 2, 0)));
        Assert.False(box.IsOnGoal);
        GameManager.Instance.CheckVictoryCondition();
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentState);

        // Width comes from the longest line, leading spaces included: "  #@O#" is 6.
        Host.Set(level, "levelMapText", "  ###\n  #@O#\n  ###");
        Assert.Equal(6, level.GetWidth());
        GameManager.Instance.LoadLevel(level);
        Host.Frame();
        box = GameManager.Instance.GetAllBoxes().Single();
        // The middle of three rows is y=1. 'O' puts a box already on its goal, which turns it
        // light green.
        Assert.Equal(Cell(3, 1), Player.GridPosition);
        Assert.True(box.IsOnGoal);
        Assert.Equal(new Color(0.5f, 1f, 0.5f), box.GetComponent<SpriteRenderer>().color);
        GameManager.Instance.CheckVictoryCondition();
        Assert.Equal(GameManager.GameState.Victory, GameManager.Instance.CurrentState);
    }

    [Fact]
    public void MoveEndsOnTheCellBeforeItCounts()
    {
        Play(Levels.Puzzle("Walk", "#####", "#@..#", "#####"));
        Host.Press("d");
        Host.Frame();
        Host.Release("d");
        Host.Run(0.1f);
        Assert.True(Player.IsMoving);
        // The move is counted only when the slide ends, not on the key press.
        Assert.Equal(0, GameManager.Instance.MoveCount);

        Host.RunWhileBusy(1f);

        Assert.Equal(1, GameManager.Instance.MoveCount);
        Assert.Equal(GridManager.Instance.GridToWorld(Cell(2, 1)), Player.transform.position);
    }

    [Fact]
    public void PlayerPushesANumberBlock()
    {
        Play(Levels.Puzzle("Push", "######", "#@1..#", "######"));
        Keys("d");
        Assert.Equal(Cell(2, 1), Player.GridPosition);
        Assert.IsType<NumberBlock>(BlockAt(3, 1));
        Assert.Equal(GridManager.Instance.GridToWorld(Cell(3, 1)), BlockAt(3, 1).transform.position);
        Assert.Equal(1, GameManager.Instance.MoveCount);
    }

    [Fact]
    public void SpacePicksUpAnItemBeside()
    {
        Play(Levels.Puzzle("Pick", "####", "#@?#", "####"));
        Item item = ItemManager.Instance.GetItemAtPosition(Cell(2, 1));
        Keys("space");
        Assert.Equal(1, ItemManager.Instance.GetItemCount(ItemType.IfStatement));
        Assert.False(item.gameObject.activeSelf);
        Assert.Equal(1, Played("ItemPickup"));
        Assert.Contains("[IfCount] 1", Host.Draw());
    }

    [Fact]
    public void GivingAnItemMakesTheNpcAnIfNpcInControl()
    {
        Play(Levels.Puzzle("Give", "#####", "#?@N#", "#####"));
        // The first space picks up the item on the left. The second gives it to the NPC on the
        // right, which then takes control.
        Keys("space space");
        NPC npc = NpcAt(3, 1);
        Assert.Equal(NPC.NPCType.IfStatement, npc.Type);
        Assert.Equal(npc, CharacterSwitchManager.Instance.GetCurrentCharacter());
        Assert.False(ItemManager.Instance.HasItems());
        Assert.Equal("i", npc.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(1, Played("Equip"));
    }

    [Fact]
    public void NumberKeysSwitchControl()
    {
        Play(Levels.Puzzle("Switch", "######", "#?@N.#", "######"));
        // "1" takes control back to the player. "2" below selects the NPC, so "d" moves it and not
        // the player.
        Keys("space space 1");
        Assert.True(Player.GetInputEnabled());
        Assert.Equal(Player.transform, CameraFollow.Instance.GetTarget());

        Keys("2 d");
        NPC npc = NpcAt(4, 1);
        Assert.Equal(npc.transform, CameraFollow.Instance.GetTarget());
        Assert.Equal(Cell(2, 1), Player.GridPosition);
        string screen = Host.Draw();
        Assert.Contains("[Portrait2] <i>", screen);
        Assert.Contains("[Selected2] <>>", screen);
        Assert.DoesNotContain("[Selected1]", screen);

        // Clearing the NPCs hands input back to the player.
        CharacterSwitchManager.Instance.ClearAllNPCs();
        Assert.False(npc.GetInputEnabled());
        Assert.True(Player.GetInputEnabled());
    }

    [Fact]
    public void RunButtonRunsItsCodeBlock()
    {
        PuzzleLevelData level = Levels.Puzzle("Run",
            "########",
            "#BH....#",
            "#.C2...#",
            "#.N....#",
            "#!@R...#",
            "########");
        Host.Set(level, "runButtonLinkedCodeBlock", Cell(2, 3));
        Levels.Link(level, Cell(2, 3), conveyor: Cell(1, 4));
        Play(level);

        // Pick up the for item, give it to the NPC above, go back to the player, step onto R and
        // press it. The slot "2" runs the belt twice, carrying H from (2,4) to (4,4).
        Keys("space space 1 d space");

        Assert.Equal(Cell(4, 4), Carried);
        Assert.Equal(2, Played("Belt"));

        // A press on the moved button adds two more belt steps.
        Object.FindAnyObjectByType<RunButton>().GridPosition = Cell(4, 1);
        Keys("d space");
        Assert.Equal(4, Played("Belt"));
    }

    [Fact]
    public void CodeRunsLockedThenRunButtonWins()
    {
        Machine("2..", ItemType.ForStatement);
        // The player walks from (1,1) onto the button at (3,1). The press starts the code, whose
        // run flag stays up while it works.
        Keys("1 d d");
        Host.Press("space");
        Host.Frame();
        Host.Release("space");
        Assert.True(CodeExecutionEngine.Instance.runLogic);
        Assert.True(DoorOpen);

        // Input is ignored while the code runs, so the player stays on the button.
        Keys("a");

        Assert.Equal(Cell(3, 1), Player.GridPosition);
        Assert.False(CodeExecutionEngine.Instance.runLogic);
        Assert.Equal(Cell(4, 4), Carried);

        // With the only door opened, RUN wins. A second click is refused since the game is no
        // longer Playing.
        Click("RUN");
        Assert.Equal(GameManager.GameState.Victory, GameManager.Instance.CurrentState);
        Assert.Contains("[SuccessText] Compile Success!", Host.Draw());
        Click("RUN");
        Assert.True(Logged("게임이 Playing 상태가 아닙니다!"));
    }

    [Fact]
    public void ConveyorCarriesBlocksAndCharacters()
    {
        // The belt at (1,1) points up for two cells. One run lifts the player from (1,2) to (1,3)
        // and H from (1,3) to (1,4).
        PuzzleLevelData level = Levels.Puzzle("Up", "######", "#....#", "#H...#", "#@.CT#", "#B.N.#", "######");
        Levels.Block(level, Cell(1, 1)).conveyorDirection = Vector2Int.up;
        Levels.Block(level, Cell(1, 1)).conveyorLength = 2;
        Levels.Link(level, Cell(3, 2), conveyor: Cell(1, 1));
        Play(level);
        NpcAt(3, 1).ApplyItem(ItemType.IfStatement);

        Click("RUN");

        Assert.Equal(Cell(1, 3), Player.GridPosition);
        Assert.Equal(Cell(1, 4), Carried);
        // An upward belt scrolls its texture with a negative y offset.
        Assert.True(Field<Material>(BlockAt(1, 1), "beltMaterial").GetVector("_ScrollOffset").y < 0);

        level = Levels.Puzzle("Left", "#####", "#@.B#", "#####");
        Levels.Block(level, Cell(3, 1)).conveyorDirection = Vector2Int.left;
        Levels.Block(level, Cell(3, 1)).conveyorLength = 2;
        Play(level);
        // The cell left of B, the belt's second cell, is drawn as '<'.
        Assert.Contains("@ < B ", Host.Draw());
    }

    [Fact]
    public void PortalSendsEveryoneBack()
    {
        // Walking the NPC onto the portal at (5,1) sends it back to (3,1) with its type kept.
        // Control returns to the player and the portal is removed.
        Play(Levels.Puzzle("Portal", "#######", "#?@N..#", "#######"), portal: Cell(5, 1));
        Keys("space space d d");
        Assert.Equal(NPC.NPCType.IfStatement, NpcAt(3, 1).Type);
        Assert.Equal(Cell(2, 1), Player.GridPosition);
        Assert.Equal(Player, CharacterSwitchManager.Instance.GetCurrentCharacter());
        Assert.False(Object.FindObjectsByType<StagePotal>(FindObjectsSortMode.None).Any());
    }

    [Fact]
    public void RResetsTheLevelAndMusic()
    {
        Play(Levels.Puzzle("Reset", "######", "#@1..#", "######"));
        // The grid diagnostics run once per load, so R must add exactly one report.
        int reports = Log.Count(line => line.Contains("===== Grid 설정 진단 ====="));
        Keys("d");
        Keys("r");
        Host.Frame();
        Assert.Equal(Cell(1, 1), Player.GridPosition);
        Assert.IsType<NumberBlock>(BlockAt(2, 1));
        Assert.Equal(0, GameManager.Instance.MoveCount);
        // Music starts on the first load and again after R.
        Assert.Equal(2, Played("BGM (loop)"));
        Assert.Equal(reports + 1, Log.Count(line => line.Contains("===== Grid 설정 진단 =====")));
    }

    [Fact]
    public void SetDefaultReturnsPiecesToTheirStart()
    {
        Play(Levels.Puzzle("Default", "#######", "#?@1.D#", "#######"));
        Item item = ItemManager.Instance.GetItemAtPosition(Cell(1, 1));
        Block block = BlockAt(3, 1), door = BlockAt(5, 1);
        ((DoorBlock)door).Open();
        // The door was opened just above, so SetDefault must reactivate it. The d pushes the
        // number block from (3,1) to (4,1).
        Keys("space d");
        Assert.Equal(Cell(4, 1), block.GridPosition);

        block.SetDefault();
        Player.SetDefault();
        item.SetDefault();
        door.SetDefault();

        Assert.Equal(block, BlockAt(3, 1));
        Assert.Equal(Cell(3, 1), block.GridPosition);
        Assert.Equal(Cell(2, 1), Player.GridPosition);
        // SetDefault also puts the player back in MoveableObjManager at its start cell.
        Assert.Equal(Player, MoveableObjManager.Instance.GetObjAtPosition(Cell(2, 1)));
        Assert.True(item.gameObject.activeSelf);
        Assert.True(door.gameObject.activeSelf);
    }

    [Fact]
    public void HudShowsCountsCharactersAndEffects()
    {
        Play(Levels.Puzzle("Hud", "######", "#?@N.#", "######"));
        Keys("space");
        Assert.Contains("[ItemName] If Statement Item", Host.Draw());
        // The item popup is gone within 3 seconds.
        Host.Run(3f);
        Assert.Null(Object.FindAnyObjectByType<ItemPopup>());

        // Give the item away, return to the player and step left: one move, and no if items left.
        Keys("space 1 a");
        string screen = Host.Draw();
        Assert.Contains("[MoveCount] Move Count: 1", screen);
        Assert.Contains("[IfCount] 0", screen);
        Assert.Contains("[Portrait2] <i>", screen);
        Assert.Contains("[Selected1] <>>", screen);

        Click("Menu");
        Host.Run(0.5f);
        Assert.Contains("[SuccessText] Compile Success!", Host.Draw());
    }

    [Fact]
    public void OneAudioManagerPlaysByName()
    {
        Scenes.Register(Levels.Puzzle("Audio", "###", "#@#", "###"), null);
        Host.Load("Title");
        AudioManager first = AudioManager.Instance;
        Click("Start");
        // The title's AudioManager survives the load, and no second one remains.
        Assert.Same(first, AudioManager.Instance);
        Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
        Assert.Equal(1, Played("BGM (loop)"));

        AudioManager.Instance.PlaySFX("Move");
        AudioManager.Instance.PlaySFX("Nothing");

        Assert.Equal(1, Played("Move"));
        // An unknown clip name plays and prints nothing.
        Assert.DoesNotContain("Nothing", Output);
    }

    [Fact]
    public void CameraFollowsItsTarget()
    {
        Play(Levels.Puzzle("Camera", "#####", "#.@.#", "#####"));
        CameraFollow camera = CameraFollow.Instance;
        Assert.Equal(Player.transform, camera.GetTarget());
        Host.Run(2f);
        // A cell's centre is half a unit in, so cell (2,1) is (2.5, 1.5); z stays at -10.
        Assert.True(Vector3Close(new Vector3(2.5f, 1.5f, -10), camera.transform.position));

        camera.SetBounds(0, 1, 0, 1);
        camera.SnapToTarget();
        // Bounds 0..1 on both axes clamp (2.5, 1.5) to (1, 1).
        Assert.Equal(new Vector3(1, 1, -10), camera.transform.position);
        camera.DisableBounds();
        camera.SnapToTarget();
        Assert.Equal(new Vector3(2.5f, 1.5f, -10), camera.transform.position);
    }

    static bool Vector3Close(Vector3 a, Vector3 b) => Mathf.Abs(a.x - b.x) < 0.01f && Mathf.Abs(a.y - b.y) < 0.01f && a.z == b.z;

    [Fact]
    public void GridDiagnosticsAdvisesOnAMovedTilemap()
    {
        Play(Levels.Puzzle("Grid", "####", "#@.#", "####"));
        Assert.True(Logged("Grid 설정이 정상입니다!"));
        GridManager.Instance.wallTilemap.transform.localPosition = new Vector3(0.5f, 0, 0);

        Keys("r");

        // Grid at 0 minus the tilemap moved to 0.5 gives -0.50. R reloads and runs the diagnostics
        // again.
        Assert.True(Logged("Offset (Grid - Tilemap): (-0.50, 0.00, 0.00)"));
        Assert.True(Logged("Grid와 Tilemap의 Cell Center가 일치하지 않습니다!"));
        Assert.True(Logged("Tilemap Local Position을 (0, 0, 0)으로 변경하세요."));
    }

    [Fact]
    public void NumberBlockDrawsItsDigits()
    {
        Play(Levels.Puzzle("Digits", "#####", "#@7.#", "#####"));
        var block = (NumberBlock)BlockAt(2, 1);
        Assert.Contains("@ 7 .", Host.Draw());
        block.Number = 12;
        Host.Frame();
        // Two digits fill both characters of the cell, so no space follows 12.
        Assert.Contains("@ 12.", Host.Draw());
        block.Number = 150;
        // Number is clamped to 1..99.
        Assert.Equal(99, block.Number);
        block.Number = 0;
        Assert.Equal(1, block.Number);
    }
}
