using System;
using Stubs;

/// <summary>
/// The start: does the Unity player's part. Builds the scenes, starts in Title, then reads lines from
/// standard input: each word a key (w a s d up down left right space r 0-9), `click NAME` or `wait`.
/// After each line it prints the board and the visible UI.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        bool sokoban = args.Length > 0 && args[0] == "sokoban";
        Scenes.Register(sokoban ? null : Levels.Shipped(), sokoban ? Host.Asset<LevelData>("Level 1") : null, Levels.ShippedPortal);
        Host.Load("Title");
        Host.Frame();
        Show();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                if (words[i] == "click" && i + 1 < words.Length)
                {
                    if (!Host.Click(words[++i])) Console.WriteLine($"No button named {words[i]}.");
                    Host.Frame();
                    Host.RunWhileBusy(5f, 0.15f);
                }
                else if (words[i] == "wait") Host.Run(1f);
                else if (!Host.Tap(words[i].ToLowerInvariant())) Console.WriteLine($"Unknown key: {words[i]}");
            }
            Show();
        }
    }

    static void Show() => Console.Write("\n" + Host.Draw() + "\n");
}
