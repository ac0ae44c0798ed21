/*
 * Builds the contents of the Title and MainMap scenes in code and registers each builder with Host
 * under its scene name. Title gets an AudioManager and a Start button that calls
 * StartGameScript.LoadMainMap. MainMap validates whichever level it plays and sets up the grid and
 * tilemaps, painting them only for a puzzle level. It then creates the managers, the UI canvas and
 * the GameManager with its prefabs and level data, plus a trigger portal for a puzzle level that
 * has a portal position. Small helpers create the prefabs, sprites and UI children, which the
 * builders wire into serialized fields by name through Host.Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// What the Unity scenes "Title" and "MainMap" and their prefabs hold, built in code: the objects,
/// their components and the serialized fields the editor would have set. Art is blank placeholder
/// sprites whose names are the characters the board prints.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Clip names used by every AudioManager: the same array fills audioClipNames and, through the
    /// assets of those names, audioClips, so the two lists match index by index.
    /// </summary>
    static readonly string[] Sounds = { "Move", "ItemPickup", "Equip", "OpenDoor", "Belt", "Run" };

    /// <summary>Registers both scenes: MainMap plays the puzzle level, or the Sokoban level when it is null.</summary>
    public static void Register(PuzzleLevelData puzzle, LevelData sokoban, Vector2Int? portal = null)
    {
        Host.RegisterScene("Title", Title);
        // The lambda keeps Register's arguments, so every build of MainMap gets the same level
        // objects.
        Host.RegisterScene("MainMap", () => MainMap(puzzle, sokoban, portal));
    }

    static void Title()
    {
        Audio();
        var canvas = new GameObject("Canvas");
        var start = Child("Start", canvas).AddComponent<StartGameScript>();
        // The Start button's onClick calls LoadMainMap on the StartGameScript of the same object.
        start.gameObject.AddComponent<Button>().onClick.AddListener(start.LoadMainMap);
    }

    static void MainMap(PuzzleLevelData puzzle, LevelData sokoban, Vector2Int? portal)
    {
        // The puzzle level goes to Host.Validate when it is set; otherwise the Sokoban level does.
        Host.Validate(puzzle != null ? puzzle : sokoban);

        var grid = new GameObject("Grid").AddComponent<Grid>();
        Tilemap ground = Child("Ground", grid.gameObject).AddComponent<Tilemap>();
        Tilemap walls = Child("Walls", grid.gameObject).AddComponent<Tilemap>();
        Tilemap goals = Child("Goals", grid.gameObject).AddComponent<Tilemap>();
        var gridManager = new GameObject("GridManager").AddComponent<GridManager>();
        // GridManager and GridDiagnostics share one Grid and the same Walls tilemap; the tile
        // assets are named by the characters the board prints: floor '.', wall '#', goal '*'.
        gridManager.grid = grid;
        (gridManager.groundTilemap, gridManager.wallTilemap, gridManager.goalTilemap) = (ground, walls, goals);
        (gridManager.floorTile, gridManager.wallTile, gridManager.goalTile) = (Host.Asset<TileBase>("."), Host.Asset<TileBase>("#"), Host.Asset<TileBase>("*"));
        var diagnostics = grid.gameObject.AddComponent<GridDiagnostics>();
        (diagnostics.grid, diagnostics.wallTilemap) = (grid, walls);
        if (puzzle != null)
        {
            for (int x = 0; x < puzzle.GridWidth; x++)
                for (int y = 0; y < puzzle.GridHeight; y++)
                {
                    // The border is the outermost ring: in the shipped 20 by 12 map, cells with x
                    // 0 or 19 or y 0 or 11 get the wall tile on Walls, and all others get the
                    // floor tile on Ground. Levels.Puzzle skips '#', so the map's border walls
                    // exist only as these tiles.
                    bool border = x == 0 || y == 0 || x == puzzle.GridWidth - 1 || y == puzzle.GridHeight - 1;
                    (border ? walls : ground).SetTile(new Vector3Int(x, y, 0), border ? gridManager.wallTile : gridManager.floorTile);
                }
        }

        Audio();
        new GameObject("CharacterSwitchManager").AddComponent<CharacterSwitchManager>();
        new GameObject("MoveableObjManager").AddComponent<MoveableObjManager>();
        new GameObject("ItemManager").AddComponent<ItemManager>();
        new GameObject("CodeExecutionEngine").AddComponent<CodeExecutionEngine>();
        new GameObject("Main Camera").AddComponent<CameraFollow>();
        // The UI before the GameManager: its Start listens before the level's first character switch.
        var gameObject = new GameObject("GameManager");
        // The RUN button built here looks up GameManager on this object only when clicked, so it
        // still finds the component added after the UI.
        UI(gameObject);
        var gameManager = gameObject.AddComponent<GameManager>();
        // One player prefab, at sorting order 3 with a Character and a BoxCollider2D, serves both
        // as GameManager's characterPrefab and as the loader's playerPrefab.
        GameObject player = Piece("Player", "@", 3, typeof(Character), typeof(BoxCollider2D));
        Host.Set(gameManager, "bgmClip", Host.Asset<AudioClip>("BGM"));
        Host.Set(gameManager, "characterPrefab", player);
        Host.Set(gameManager, "boxPrefab", Piece("Box", "$", 2, typeof(Box)));
        Host.Set(gameManager, "currentLevelData", sokoban);
        Host.Set(gameManager, "currentPuzzleLevelData", puzzle);
        Host.Set(gameManager, "puzzleLevelLoader", Loader(player));

        // The portal is built only for a puzzle level given a portal position; for the shipped
        // level that is (16,5), which becomes the cell centre (16.5, 5.5, 0).
        if (puzzle != null && portal.HasValue)
        {
            GameObject gate = Dress(new GameObject("Portal"), "O", 1).gameObject;
            gate.transform.position = new Vector3(portal.Value.x + 0.5f, portal.Value.y + 0.5f, 0);
            var potal = gate.AddComponent<StagePotal>();
            potal.characterPos = puzzle.PlayerStartPosition;
            // For the shipped map, characterPos is the player start (2,2), ifPos the first NPC
            // (2,4) and forPos the second NPC (6,4), because Puzzle adds NPCs row by row from y 0,
            // left to right. With no NPCs, both fall back to the player start; with only one NPC,
            // forPos takes ifPos.
            potal.ifPos = puzzle.NPCs.Count > 0 ? puzzle.NPCs[0].position : puzzle.PlayerStartPosition;
            potal.forPos = puzzle.NPCs.Count > 1 ? puzzle.NPCs[1].position : potal.ifPos;
            potal.stageReset = new GameObject("StageReset").AddComponent<StageReset>();
            // A trigger collider of the default 1 by 1 size lets Engine's trigger pass send
            // OnTriggerEnter2D to the portal and to whatever overlaps it.
            gate.AddComponent<BoxCollider2D>().isTrigger = true;
        }
    }

    static void Audio()
    {
        // Both AudioSources sit on one object: the first becomes bgmSource and the second
        // sfxSource.
        var go = new GameObject("AudioManager");
        var manager = go.AddComponent<AudioManager>();
        Host.Set(manager, "bgmSource", go.AddComponent<AudioSource>());
        Host.Set(manager, "sfxSource", go.AddComponent<AudioSource>());
        Host.Set(manager, "audioClipNames", Sounds.ToList());
        Host.Set(manager, "audioClips", Sounds.Select(Host.Asset<AudioClip>).ToList());
    }

    static void UI(GameObject gameManager)
    {
        var canvas = new GameObject("Canvas");
        var ui = canvas.AddComponent<UIManager>();
        Host.Set(ui, "moveCountText", Label("MoveCount", "", canvas));
        Host.Set(ui, "ifCountText", Label("IfCount", "", canvas));
        Host.Set(ui, "forCountText", Label("ForCount", "", canvas));
        Host.Set(ui, "menuButton", Child("Menu", canvas).AddComponent<Button>());
        // RUN is not handed to UIManager; its listener finds the GameManager when clicked and
        // calls ExecuteCode.
        Child("RUN", canvas).AddComponent<Button>().onClick.AddListener(() => gameManager.GetComponent<GameManager>().ExecuteCode());
        Host.Set(ui, "_CharacterUISprite", Host.Asset<Sprite>("N"));
        Host.Set(ui, "_IfNPCSprite", Host.Asset<Sprite>("i"));
        Host.Set(ui, "_ForNPCSprite", Host.Asset<Sprite>("f"));
        var characters = new List<CharacterUI>();
        // Three character slots: slot 1 shows the player art '@' and slots 2 and 3 the NPC art
        // 'N'. Each has a '>' highlight image whose object CharacterUI shows or hides.
        for (int i = 1; i <= 3; i++)
        {
            GameObject slot = Child($"Character{i}", canvas);
            var info = slot.AddComponent<CharacterUI>();
            Host.Set(info, "characterImage", Picture($"Portrait{i}", i == 1 ? "@" : "N", slot));
            Host.Set(info, "selectHighlight", Picture($"Selected{i}", ">", slot).gameObject);
            characters.Add(info);
        }
        Host.Set(ui, "CharactersInfo", characters);

        var success = Child("CompileEffect", canvas).AddComponent<CompileEffect>();
        // Both effects take the same pair of fields, a flash image and a text, so the success
        // effect's compileErrorText holds the Compile Success! label.
        success.compileEffectImage = Picture("SuccessFlash", "*", success.gameObject);
        success.compileErrorText = Label("SuccessText", "Compile Success!", success.gameObject);
        Host.Set(ui, "compileEffect", success);
        var error = Child("CompileErrorEffect", canvas).AddComponent<CompileErrorEffect>();
        error.compileEffectImage = Picture("ErrorFlash", "x", error.gameObject);
        error.compileErrorText = Label("ErrorText", "Compile Error!", error.gameObject);
        Host.Set(ui, "compileErrorEffect", error);

        GameObject popup = Child("ItemPopup", canvas);
        // Passing RectTransform makes it this object's transform in place of a plain Transform,
        // which the cast to RectTransform below relies on.
        var window = new GameObject("Window", typeof(RectTransform));
        window.transform.parent = popup.transform;
        var itemPopup = popup.AddComponent<ItemPopup>();
        itemPopup.canvasGroup = popup.AddComponent<CanvasGroup>();
        itemPopup.popupWindow = (RectTransform)window.transform;
        Host.Set(itemPopup, "image", Picture("ItemImage", "?", window));
        Host.Set(itemPopup, "itemNameText", Label("ItemName", "", window));
        Host.Set(itemPopup, "_ifSprite", Host.Asset<Sprite>("?"));
        Host.Set(itemPopup, "_forSprite", Host.Asset<Sprite>("!"));
        Host.Set(ui, "itemPopup", itemPopup);
    }

    static PuzzleLevelLoader Loader(GameObject player)
    {
        // Each block kind gets a prefab drawn with the same character the level map uses for it:
        // blocks and items at sorting order 2, the Run button at 1, and the player and NPCs at 3.
        var loader = new GameObject("PuzzleLevelLoader").AddComponent<PuzzleLevelLoader>();
        Host.Set(loader, "playerPrefab", player);
        Host.Set(loader, "trueBlockPrefab", Piece("True", "T", 2, typeof(TrueBlock)));
        Host.Set(loader, "falseBlockPrefab", Piece("False", "F", 2, typeof(FalseBlock)));
        Host.Set(loader, "wallBlockPrefab", Piece("Wall", "W", 2, typeof(WallBlock)));
        Host.Set(loader, "equalsBlockPrefab", Piece("Equals", "=", 2, typeof(EqualsBlock)));
        Host.Set(loader, "doorBlockPrefab", Piece("Door", "D", 2, typeof(DoorBlock)));
        Host.Set(loader, "heavyBlockPrefab", Piece("Heavy", "H", 2, typeof(HeavyBlock)));
        Host.Set(loader, "runButtonPrefab", Piece("RunButton", "R", 1, typeof(RunButton)));
        Host.Set(loader, "ifItemPrefab", Piece("IfItem", "?", 2, typeof(Item)));
        Host.Set(loader, "forItemPrefab", Piece("ForItem", "!", 2, typeof(Item)));

        GameObject code = Piece("CodeBlock", "C", 2, typeof(CodeBlock));
        // Trigger cells relative to the code block: one below and three to the right. For the
        // shipped for block at (3,7), these are (3,6), (4,7), (5,7) and (6,7).
        code.GetComponent<CodeBlock>().triggerPos.AddRange(new[] { Vector2Int.down, Vector2Int.right, Vector2Int.right * 2, Vector2Int.right * 3 });
        Host.Set(loader, "codeBlockPrefab", code);

        GameObject npc = Piece("NPC", "N", 3, typeof(NPC), typeof(BoxCollider2D));
        Host.Set(npc.GetComponent<NPC>(), "noneSprite", Host.Asset<Sprite>("N"));
        Host.Set(npc.GetComponent<NPC>(), "ifSprite", Host.Asset<Sprite>("i"));
        Host.Set(npc.GetComponent<NPC>(), "forSprite", Host.Asset<Sprite>("f"));
        Host.Set(loader, "npcPrefab", npc);

        // The number block prefab has no art of its own. Three child renderers at x 0, -0.25 and
        // 0.25, in that order, start with no sprite at sorting order 4, and numberSprites holds
        // the art for digits 0 to 9 at each digit's index.
        GameObject number = Host.Prefab("NumberBlock", typeof(NumberBlock));
        var digits = Enumerable.Range(0, 10).Select(d => Host.Asset<Sprite>(d.ToString())).ToList();
        var renderers = new[] { 0f, -0.25f, 0.25f }.Select(x => Segment($"Digit{x}", null, 4, number, x)).ToList();
        Host.Set(number.GetComponent<NumberBlock>(), "numberSprites", digits);
        Host.Set(number.GetComponent<NumberBlock>(), "numberSpritesRenderers", renderers);
        Host.Set(loader, "numberBlockPrefab", number);

        GameObject belt = Piece("Conveyor", "B", 2, typeof(ConveyorBelt));
        var material = Host.Asset<Material>("Belt");
        material.mainTexture = Host.Asset<Texture>("Belt");
        // One belt segment per direction field, drawn '>', '<', '^' or 'v', all sharing the one
        // Belt material and each left inactive in the prefab.
        foreach (var (field, art) in new[] { ("horizontalBelt", ">"), ("horizontalBelt2", "<"), ("verticalBelt", "^"), ("verticalBelt2", "v") })
        {
            SpriteRenderer segment = Segment(field, art, 1, belt, 0);
            segment.material = material;
            segment.gameObject.SetActive(false);
            Host.Set(belt.GetComponent<ConveyorBelt>(), field, segment);
        }
        Host.Set(loader, "conveyorBeltPrefab", belt);
        return loader;
    }

    /// <summary>A prefab with its sprite and the given components.</summary>
    static GameObject Piece(string name, string art, int order, params Type[] components) =>
        Dress(Host.Prefab(name, components), art, order).gameObject;

    /// <summary>A sprite on the object; no art leaves the sprite to its script.</summary>
    static SpriteRenderer Dress(GameObject go, string art, int order)
    {
        var renderer = go.AddComponent<SpriteRenderer>();
        renderer.sprite = art == null ? null : Host.Asset<Sprite>(art);
        renderer.sortingOrder = order;
        return renderer;
    }

    static SpriteRenderer Segment(string name, string art, int order, GameObject parent, float x)
    {
        GameObject go = Child(name, parent);
        go.transform.localPosition = new Vector3(x, 0, 0);
        return Dress(go, art, order);
    }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        // Setting the parent keeps the new object's world position at the origin. When the parent
        // is a prefab, the setter also moves the child out of the scene into that prefab asset, so
        // the child is cloned with the prefab.
        go.transform.parent = parent.transform;
        return go;
    }

    static TextMeshProUGUI Label(string name, string text, GameObject parent)
    {
        var t = Child(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Image Picture(string name, string art, GameObject parent)
    {
        var image = Child(name, parent).AddComponent<Image>();
        image.sprite = Host.Asset<Sprite>(art);
        return image;
    }
}
