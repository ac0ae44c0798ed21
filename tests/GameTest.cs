using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Stubs;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the scripts as play/ joins them: its scenes with the test's own small levels, keys and
/// clicks through the host. Fails a test whose job logs an error or exception it should not.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put the process-wide console back. This redirect is also why tests in
    /// this assembly run one at a time.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    readonly List<string> errors = new List<string>();
    protected readonly List<string> Log = new List<string>();

    protected GameTest()
    {
        Console.SetOut(output);
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string message, string stackTrace, LogType type)
    {
        Log.Add(message);
        // Only errors and exceptions fail the test at Dispose; warnings and plain lines just go to
        // Log.
        if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
    }

    public void Dispose()
    {
        // Unhook and restore before the assertion, so a failing test leaves no handler or redirect
        // behind for the next one.
        Application.logMessageReceived -= OnLog;
        Console.SetOut(console);
        Assert.Empty(errors);
    }

    /// <summary>What was printed: sounds, log lines.</summary>
    protected string Output => output.ToString();
    protected bool Logged(string text) => Log.Any(line => line.Contains(text));
    /// <summary>
    /// Counts whole lines, so "BGM" would not match "♪ BGM (loop)"; TrimEnd drops a trailing '\r'.
    /// </summary>
    protected int Played(string clip) => Output.Split('\n').Count(line => line.TrimEnd() == $"♪ {clip}");

    protected static void Play(PuzzleLevelData level, Vector2Int? portal = null)
    {
        Scenes.Register(level, null, portal);
        Host.Load("MainMap");
        Host.Run(0.2f);
    }

    protected static void Keys(string keys)
    {
        foreach (string key in keys.Split(' ')) Assert.True(Host.Tap(key));
    }

    protected static void Click(string button)
    {
        Assert.True(Host.Click(button));
        Host.RunWhileBusy(5f, 0.1f);
    }

    protected static Vector2Int Cell(int x, int y) => new Vector2Int(x, y);
    protected static Character Player => GameManager.Instance.Player;
    protected static Block BlockAt(int x, int y) => GridManager.Instance.GetBlockAtPosition(Cell(x, y));
    /// <summary>
    /// Single throws when no NPC, or more than one, stands on the cell.
    /// </summary>
    protected static NPC NpcAt(int x, int y) => UnityEngine.Object.FindObjectsByType<NPC>(FindObjectsSortMode.None).Single(n => n.GridPosition == Cell(x, y));
    protected static T Find<T>(string name) where T : Component => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Single(c => c.name == name);

    protected static T Field<T>(object target, string name)
    {
        // A derived type does not return its base class's private fields, so each type up the
        // chain is asked.
        for (Type t = target.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo f)
                return (T)f.GetValue(target);
        throw new MissingFieldException(name);
    }

    /// <summary>
    /// A code block C at (2,3): its NPC slot (2,2) below it, its value slots (3..5,3) holding
    /// <paramref name="slots"/>. It opens the door (4,2) and runs the belt (1,4) under the heavy
    /// block H; the Run button (3,1) runs it. The NPC in the slot is given <paramref name="item"/>.
    /// </summary>
    protected static void Machine(string slots, ItemType? item, char npcCell = 'N')
    {
        PuzzleLevelData level = Levels.Puzzle("Machine",
            "########",
            "#BH....#",
            $"#.C{slots}.#",
            $"#.{npcCell}.D..#",
            "#@.R...#",
            "########");
        Host.Set(level, "runButtonLinkedCodeBlock", Cell(2, 3));
        Levels.Link(level, Cell(2, 3), door: Cell(4, 2), conveyor: Cell(1, 4));
        Play(level);
        // Given after Play, since the NPC exists only once the level is loaded.
        if (item.HasValue) NpcAt(2, 2).ApplyItem(item.Value);
    }

    /// <summary>
    /// An opened door is expected to be inactive, and FindObjectsByType skips inactive objects by
    /// default.
    /// </summary>
    protected static bool DoorOpen => !UnityEngine.Object.FindObjectsByType<DoorBlock>(FindObjectsSortMode.None).Any();
    protected static Vector2Int Carried => UnityEngine.Object.FindAnyObjectByType<HeavyBlock>().GridPosition;
}
