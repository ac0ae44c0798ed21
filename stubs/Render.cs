// Stand-in for Unity's renderer and audio (UnityEngine: SpriteRenderer, Sprite, Material, Texture,
// Animator, AudioSource, AudioClip). The host asks Stubs.Host.Draw for the frame as text: each cell of
// the scene's tilemaps and sprites drawn with the first character of its tile's / sprite's name, then
// the visible UI. An AudioSource prints the clip it plays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Sprite : Object { internal Sprite() { } }
    public class AudioClip : Object { internal AudioClip() { } }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode = TextureWrapMode.Clamp;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            foreach (var pair in source.vectors) vectors[pair.Key] = pair.Value;
        }

        public Texture mainTexture { get; set; }
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 v) ? v : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        /// <summary>
        /// This returns the same object as material. Unity's material getter instead makes a
        /// per-renderer copy, so here an edit through material reaches every renderer that shares
        /// it.
        /// </summary>
        public Material sharedMaterial => material;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        // No animation controller is loaded here: a trigger has no state to move.
        public void SetTrigger(string name) { }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        bool playing;

        /// <summary>
        /// Play only sets a flag and prints the clip's name, where Unity's AudioSource would make
        /// sound at the set volume.
        /// </summary>
        public void Play()
        {
            if (clip == null) return;
            playing = true;
            Console.WriteLine($"♪ {clip.name}{(loop ? " (loop)" : "")}");
        }

        public void Stop()
        {
            if (playing && clip != null) Console.WriteLine($"♪ {clip.name} stopped");
            playing = false;
        }

        /// <summary>
        /// volumeScale is ignored here, while Unity scales the one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => Console.WriteLine($"♪ {clip.name}");
    }
}

namespace Stubs
{
    public static partial class Host
    {
        // The frame as text: the board (two columns a cell; a sprite off the cell's centre takes the
        // left or right column), then each visible text and image of the UI.
        public static string Draw()
        {
            var text = new StringBuilder();
            Grid grid = UnityEngine.Object.FindAnyObjectByType<Grid>();
            if (grid != null)
            {
                var cells = new Dictionary<(int x, int y), char[]>();
                void Put(int x, int y, int column, string name)
                {
                    if (string.IsNullOrEmpty(name)) return;
                    if (!cells.TryGetValue((x, y), out char[] cell)) cells[(x, y)] = cell = new[] { ' ', ' ' };
                    cell[column] = name[0];
                }
                foreach (Tilemap map in UnityEngine.Object.FindObjectsByType<Tilemap>(FindObjectsSortMode.None))
                    foreach (var tile in map.tiles) Put(tile.Key.Item1, tile.Key.Item2, 0, tile.Value.name);
                var sprites = UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None)
                    .Where(r => r.enabled && r.sprite != null).OrderBy(r => r.sortingOrder);
                foreach (SpriteRenderer r in sprites)
                {
                    Vector3 p = r.transform.position;
                    Vector3Int cell = grid.WorldToCell(p);
                    float dx = (p.x - grid.GetCellCenterWorld(cell).x) / grid.cellSize.x;
                    Put(cell.x, cell.y, dx > 0.1f ? 1 : 0, r.sprite.name);
                }
                if (cells.Count > 0)
                {
                    int minX = cells.Keys.Min(c => c.x), maxX = cells.Keys.Max(c => c.x);
                    int minY = cells.Keys.Min(c => c.y), maxY = cells.Keys.Max(c => c.y);
                    for (int y = maxY; y >= minY; y--)
                    {
                        for (int x = minX; x <= maxX; x++)
                            text.Append(cells.TryGetValue((x, y), out char[] c) ? new string(c) : "  ");
                        text.AppendLine();
                    }
                }
            }
            foreach (TextMeshProUGUI t in UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None))
                if (t.alpha * GroupAlpha(t.transform) > 0 && t.text != "") text.AppendLine($"[{t.name}] {t.text}");
            foreach (Image i in UnityEngine.Object.FindObjectsByType<Image>(FindObjectsSortMode.None))
                if (i.sprite != null && i.color.a * GroupAlpha(i.transform) > 0) text.AppendLine($"[{i.name}] <{i.sprite.name}>");
            foreach (Button b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
                text.AppendLine($"(click {b.name})");
            return text.ToString();
        }

        static float GroupAlpha(Transform t)
        {
            float alpha = 1f;
            for (; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g) alpha *= g.alpha;
            return alpha;
        }
    }
}
