/*
 * Runs an in-game level editor for brick layouts stored as plain files under the app's persistent
 * data folder. Startup seeds that folder from streaming assets and builds the shared cursor brick
 * and selection rectangle. The menu code then lists packs and levels through the order files, and
 * DrawLevelEditor is called once per frame while editing. Each frame it turns mouse and key input
 * into changes to the shared Brick.pool, and saves the whole pool back to the current level's
 * bricks.txt whenever something changed. All state lives in static fields shared by these methods
 * and by GameUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Static-only helper attached to the editor scene; every method reads and writes the static fields
/// below, so calls from different menus see the same working pack, level and tool state.
/// </summary>
public class Editor : MonoBehaviour
{
    /// <summary>
    /// Root for all editor files; every path below is built as filePath + "/" + editorDirectoryName
    /// + "/" + pack + ...
    /// </summary>
    public static string filePath = Application.persistentDataPath;
    public static string editorDirectoryName = "editorfiles";
    /// <summary>
    /// Set by Startup; nothing here reads it before Startup has run.
    /// </summary>
    private static DirectoryInfo editorDirectoryRoot;

    /// <summary>
    /// Directory used by GetTextEntry to test whether a typed name already exists.
    /// </summary>
    private static DirectoryInfo currentDirectory;

    /// <summary>
    /// Both indices use -1 to mean nothing is loaded yet; DrawLevelEditor treats selectedLevelIndex
    /// == -1 as the cue to load level 0.
    /// </summary>
    public static int selectedPackIndex = -1;
    public static int selectedLevelIndex = -1;

    /// <summary>
    /// Index into Brick.templates for the brush; DrawLevelEditor indexes templates with it, so it
    /// must stay in range.
    /// </summary>
    public static int selectedBrickIndex;

    /// <summary>
    /// Grid steps per brick size; 4 means positions snap to a quarter of the brick's scale, and 0
    /// or less turns snapping off.
    /// </summary>
    public static float snapToGrid = 4f;
    /// <summary>
    /// Scale values are kept as strings because they are edited as text; DrawLevelEditor parses
    /// them each frame and falls back to 0.5 on a parse failure.
    /// </summary>
    public static String activeBrickScaleX = 0.5f.ToString();
    public static String activeBrickScaleY = 0.5f.ToString();
    /// <summary>
    /// Colors are passed straight to Brick.SetColors as strings.
    /// </summary>
    public static String activeBrickInnerColor = "#F00";
    public static String activeBrickMiddleColor = "#F90";
    public static String activeBrickBorderColor = "#00F";
    public static String workingPackName = "";
    public static String workingLevelName = "";
    public static String activeTextEntry = "";
    public static String changedBrickProperty = ""; // set by the editor menu, applied to selected bricks by the Select tool

    /// <summary>
    /// One of "Add", "Erase", "Change", "Select", "Duplicate" or "Get"; DrawLevelEditor compares
    /// against these exact strings.
    /// </summary>
    public static String currentTool = "Add";
    /// <summary>
    /// Either "brush" (place a brick every frame the button is held) or "rectangle" (fill the
    /// dragged area on release).
    /// </summary>
    public static string toolStyle = "brush";

    /// <summary>
    /// World point where a rectangle drag began, captured on the frame the button goes down.
    /// </summary>
    public static Vector3 toolStartingPoint = Vector3.zero;

    /// <summary>
    /// Gate for the Duplicate tool: duplication runs only while this is at or below zero, and each
    /// run sets it to 0.25.
    /// </summary>
    public static float updateTick = -1;
    /// <summary>
    /// True from button-down until the first brick under the cursor is hit; that first hit decides
    /// whether the drag selects or deselects.
    /// </summary>
    public static bool firstEditorClick = false;
    /// <summary>
    /// Selection value applied to every brick the Select tool passes over during one drag.
    /// </summary>
    public static bool currentSelectionState = true;

    /// <summary>
    /// Scroll offsets kept between frames for the two scroll views CreateScrollableSelectionGrid
    /// can draw.
    /// </summary>
    public static Vector2 firstVectorScroll;
    public static Vector2 secondVectorScroll;

    public static Brick cursorBrick = null; // brick of currently selected type, reflecting input scale / colors

    /// <summary>
    /// Cached level order of the working pack; refreshed by ListPackLevels and LoadLevelPack and
    /// rewritten by CreateNewLevel and ShiftLevel.
    /// </summary>
    private static string[] levelNames;

    private static GameObject selectingRectangle; // for determining rectangle level select
    /// <summary>
    /// Whether the mouse is inside the editable area (within 5.1 world units of the origin on both
    /// axes) on the current frame.
    /// </summary>
    private static bool mouseIsOver;

    /// <summary>
    /// Prepares editor state each time the editor is opened: seeds the file tree if needed, points
    /// the directory fields at it, resets the pack selection and scroll views, and creates the
    /// shared helper objects only once.
    /// </summary>
    public static void Startup()
    {
        // The check below looks for the editor folder directly under the persistent data path.
        DirectoryInfo directoryBuilder = new DirectoryInfo(filePath);

        // Copies the bundled files when the folder is missing, when the accepted-terms setting
        // does not match the current version, or when no copy version has been recorded yet ("NOW"
        // is only the fallback value returned when the key is absent).
        if (directoryBuilder.GetDirectories(editorDirectoryName).Length == 0 ||
            Settings.GetParameterString("hasAcceptedTerms") != Main.versionNumber ||
            SecurePrefs.GetString("lastLevelCopyVersion", "NOW") == "NOW")
        {
            // this'll trigger after this version of the game was re-installed on this device,
            //  so we'll have an updated set of level files

            SecurePrefs.SetString("lastLevelCopyVersion", Main.versionNumber);

            // The bundled level files are read through BetterStreamingAssets, which needs this
            // initialization before GetFiles or ReadAllBytes are called.
            BetterStreamingAssets.Initialize();
            Debug.Log("copy contents of \"" + BetterStreamingAssets.Root + "/" + editorDirectoryName + "\" to \"" + filePath + "/" + editorDirectoryName + "\"");
            CopyStreamingAssets(filePath + "/");
        }

        // Safe to index [0] here because the branch above creates the folder whenever it was
        // missing.
        editorDirectoryRoot = directoryBuilder.GetDirectories(editorDirectoryName)[0];
        
        currentDirectory = editorDirectoryRoot;
        
        selectedPackIndex = -1;

        firstVectorScroll = Vector2.zero;
        secondVectorScroll = Vector2.zero;

        // Created once and reused across editor sessions; it stays hidden until a rectangle drag
        // is in progress.
        if (selectingRectangle == null)
        {
            selectingRectangle = new GameObject();
            // The rectangle takes its image from the sprite named "whiteMask"; the color gives it
            // a white tint at 64 of 255 alpha, about a quarter opacity.
            foreach (Sprite activeSprite in Main.allSprites)
            {
                if (activeSprite.name == "whiteMask")
                {
                    SpriteRenderer selectingRectangleRenderer = selectingRectangle.AddComponent<SpriteRenderer>();
                    selectingRectangleRenderer.sprite = activeSprite;
                    selectingRectangleRenderer.color = new Color32(255, 255, 255, 64);
                    selectingRectangle.SetActive(false);
                }
            }
        }

        // The cursor brick is also kept across sessions; SetFromJson("") gives it its starting
        // brick data before DrawLevelEditor reshapes it each frame.
        if (cursorBrick == null)
        {
            cursorBrick = PrefabManager.InstantiatePrefab<Brick>("Brick2D");
            cursorBrick.SetFromJson("");
        }
    }

    /// <summary>
    /// Copies every bundled file under the editor folder to destinationFolder plus the same
    /// relative path, creating folders as needed and overwriting files already there.
    /// </summary>
    static void CopyStreamingAssets(string destinationFolder)
    {
        foreach (var assetPath in BetterStreamingAssets.GetFiles("/editorfiles", "*", SearchOption.AllDirectories))
        {
            // macOS folder metadata files are skipped so they do not end up in the level tree.
            if (assetPath.EndsWith(".DS_Store")) continue;
            var bytes = BetterStreamingAssets.ReadAllBytes(assetPath);
            // Creates the file's parent folder first, since WriteAllBytes does not create missing
            // folders.
            Directory.CreateDirectory(new FileInfo(destinationFolder + assetPath).Directory.FullName);
            File.WriteAllBytes(destinationFolder + assetPath, bytes);
        }
    }

    /// <summary>
    /// Recursive folder copy: files at this level first, then each subfolder when copySubDirs is
    /// true.
    /// </summary>
    static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        // Subfolders are listed before the destination is created, so copying a folder into one of
        // its own children does not pick up the new folder.
        DirectoryInfo[] dirs = dir.GetDirectories();
        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string temppath = Path.Combine(destDirName, file.Name);
            // Overwrite is false, so CopyTo throws if the destination file already exists.
            file.CopyTo(temppath, false);
        }

        // If copying subdirectories, copy them and their contents to new location.
        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string temppath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, temppath, copySubDirs);
            }
        }
    }

    /// <summary>
    /// Returns the comma-separated pack order; empty entries are kept, so an empty file yields one
    /// empty name.
    /// </summary>
    public static String[] ListLevelPacks()
    {
        return File.ReadAllText(filePath + "/" + editorDirectoryName + "/packorder.txt").Split(","[0]);
    }

    /// <summary>
    /// Loads a pack's icon.png as a sprite, or returns null if the file cannot be read.
    /// </summary>
    public static Sprite LoadPackIcon(String packIconToGet)
    {
        byte[] textureBytes;
        try
        { textureBytes = File.ReadAllBytes(filePath + "/" + Editor.editorDirectoryName + "/" + packIconToGet + "/icon.png"); }
        catch (Exception)
        { return null; }
        // LoadImage replaces the texture contents with the decoded image; the sprite rectangle
        // then assumes a 512 by 512 image, with its pivot at the bottom center.
        Texture2D packIcon = new Texture2D(512, 512, TextureFormat.RGB24, false);
        packIcon.filterMode = FilterMode.Trilinear;
        packIcon.LoadImage(textureBytes);
        return Sprite.Create(packIcon, new Rect(0, 0, 512, 512), new Vector2(0.5f, 0), 1.0f);
    }

    /// <summary>
    /// Same as LoadPackIcon but for a level's icon at 256 by 256; returns null when the file is
    /// missing or unreadable.
    /// </summary>
    public static Sprite LoadLevelIcon(String packIconToGet, String levelIconToGet)
    {
        byte[] textureBytes;
        try { textureBytes = File.ReadAllBytes(filePath + "/" + Editor.editorDirectoryName + "/" + packIconToGet + "/levels/" + levelIconToGet + "/icon.png"); }
        catch (Exception)
        { return null; }
        Texture2D levelIcon = new Texture2D(256, 256, TextureFormat.RGB24, false);
        levelIcon.filterMode = FilterMode.Trilinear;
        levelIcon.LoadImage(textureBytes);
        return Sprite.Create(levelIcon, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0), 1.0f);
    }

    public static String[] ListPackLevels()
    {
        return ListPackLevels(Editor.workingPackName);
    }

    /// <summary>
    /// Reads a pack's levelorder.txt and caches it in levelNames; empty entries are dropped, so an
    /// empty file gives an empty array, which DrawLevelEditor treats as no levels.
    /// </summary>
    public static String[] ListPackLevels(String packNameToGet)
    {
        // get levels from Level Pack
        levelNames = File.ReadAllText(filePath + "/" + Editor.editorDirectoryName + "/" + packNameToGet + "/levelorder.txt").Split(new[] { ","[0] }, StringSplitOptions.RemoveEmptyEntries);
        return levelNames;
    }

    /// <summary>
    /// Returns the position of a level name in the working pack's order; an unknown name also
    /// returns 0, so the caller cannot tell it apart from the first level.
    /// </summary>
    public static int GetLevelIndex(string levelToFind)
    {
        // given a level name, find the level index in the working Level Pack
        String[] levelList = ListPackLevels();
        for (int i = 0; i < levelList.Length; ++i)
        {
            if (levelList[i] == levelToFind)
            {
                return i;
            }
        }
        // if not found, just return first level
        return 0;
    }

    /// <summary>
    /// Loads the bricks of one level into the shared Brick pool; callers reset the pool first and
    /// must pass an index within levelNames.
    /// </summary>
    static void LoadLevelPack(int levelIndexToLoad)
    {
        // get levels from Level Pack
        levelNames = File.ReadAllText(filePath + "/" + Editor.editorDirectoryName + "/" + workingPackName + "/levelorder.txt").Split(","[0]);

        if (levelNames.Length == 0)
        {
            return;
        }

        // DeserializeBricks fills Brick.pool from the level's bricks.txt, which the loop below
        // then walks.
        JsonHelper.DeserializeBricks(File.ReadAllText(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levels/" + levelNames[levelIndexToLoad] + "/bricks.txt"));

        // set all loaded bricks selectable
        Brick.SetSpriteMasks();
        // Freshly loaded bricks start selectable but not selected, so no selection carries over
        // from the previous level.
        for (int i = 0; i < Brick.pool.Length; ++i)
        {
            Brick.pool[i].editorIsSelectable = true;
            Brick.pool[i].ToggleEditorSelected(false);
        }
    }

    /// <summary>
    /// Overwrites the level's bricks.txt with the serialized pool; the index must be valid in
    /// levelNames.
    /// </summary>
    static void SaveLevelPack(int levelIndexToSave, Brick[] bricksToSave)
    {
        File.WriteAllText(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levels/" + levelNames[levelIndexToSave] + "/bricks.txt", JsonHelper.SerializeBricks(bricksToSave));
    }

    /// <summary>
    /// Draws a selection grid inside a scroll view and returns the clicked index, or activeIndex
    /// unchanged if nothing was clicked.
    /// </summary>
    public static int CreateScrollableSelectionGrid(Rect positionAt, int activeIndex, string[] itemsToShow, int columns, string vectorToUse)
    {
        float gridActualHeight;
        float gridActualWidth;
        // Items get at least 30 pixels of height each. Example: a 300-pixel area with 15 items
        // gives 20 per item, so the content becomes 450 high and 20 narrower than the area, and
        // the view scrolls.
        if (positionAt.height / itemsToShow.Length < 30)
        {
            gridActualHeight = 30 * itemsToShow.Length;
            gridActualWidth = positionAt.width - 20;
        }
        else
        {
            gridActualHeight = positionAt.height;
            gridActualWidth = positionAt.width;
        }

        // "first" uses the first saved scroll offset; any other value uses the second, so two
        // grids can scroll independently.
        if (vectorToUse == "first")
        {
            firstVectorScroll = GUI.BeginScrollView(positionAt, firstVectorScroll, new Rect(0, 0, gridActualWidth, gridActualHeight));
        }
        else
        {
            secondVectorScroll = GUI.BeginScrollView(positionAt, secondVectorScroll, new Rect(0, 0, gridActualWidth, gridActualHeight));
        }
        activeIndex = GUI.SelectionGrid(new Rect(0, 0, gridActualWidth, gridActualHeight), activeIndex, itemsToShow, columns);
        GUI.EndScrollView();

        return activeIndex;
    }

    /// <summary>
    /// Immediate-mode dialog, redrawn every frame: returns "OK" or "CANCEL" on the frame a button
    /// is clicked and "" otherwise, while the typed text accumulates in activeTextEntry.
    /// </summary>
    public static string GetTextEntry(string label)
    {
        return GetTextEntry(label, "");
    }

    static String GetTextEntry(string label, String pathToUse)
    {
        currentDirectory.GetFileSystemInfos(activeTextEntry);

        GUI.Box(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 100, 400, 200), GetLocalizedString(label));
        // Input is capped at 63 characters.
        activeTextEntry = GUI.TextField(new Rect(Screen.width / 2 - 180, Screen.height / 2, 360, 30), activeTextEntry, 63);

        // check new entry for valid filename
        if (currentDirectory.GetFileSystemInfos(pathToUse + activeTextEntry).Length != 0)
        {
            GUI.enabled = false;
        }
        if (GUI.Button(new Rect(Screen.width / 2 + 140, Screen.height / 2 + 40, 50, 50), "OK"))
        {
            return "OK";
        }

        // Re-enables GUI so the Cancel button and any later controls are always clickable.
        GUI.enabled = true;
        if (GUI.Button(new Rect(Screen.width / 2 + 90, Screen.height / 2 + 40, 50, 50), "Cancel"))
        {
            return "CANCEL";
        }

        return "";
    }

    /// <summary>
    /// Creates a pack folder with an empty levels folder and an empty levelorder.txt, then lists it
    /// in packorder.txt; returns "" on success or an error message.
    /// </summary>
    public static String CreateNewLevelPack(string pathToCreate)
    {
        try
        {
            if (Directory.Exists(filePath + "/" + editorDirectoryName + "/" + pathToCreate))
            {
                return "Level Pack already exists!";
            }
            Directory.CreateDirectory(filePath + "/" + editorDirectoryName + "/" + pathToCreate);

            Directory.CreateDirectory(filePath + "/" + editorDirectoryName + "/" + pathToCreate + "/levels/");
            File.WriteAllText(filePath + "/" + editorDirectoryName + "/" + pathToCreate + "/levelorder.txt", "");
            // Inserts the new name just before the "[Create new...]" entry, so that entry stays
            // last in the pack list.
            File.WriteAllText(filePath + "/" + editorDirectoryName + "/packorder.txt", File.ReadAllText(filePath + "/" + editorDirectoryName + "/packorder.txt").Replace("[Create new...]", pathToCreate + ",[Create new...]"));

            Debug.Log("Created new level pack at: " + filePath + "/" + editorDirectoryName + "/" + pathToCreate);
        }
        catch (Exception error)
        {
            // Any file error is reported to the caller as text instead of being thrown.
            return error.Message;
        }

        return "";
    }

    /// <summary>
    /// Appends workingLevelName to the working pack: updates the cached order, rewrites
    /// levelorder.txt, creates the level folder with an empty brick list and level.txt from
    /// Level.SaveLevelJson, and selects the new level in GameUI.
    /// </summary>
    public static void CreateNewLevel()
    {
        if (levelNames == null)
        {
            levelNames = new String[0];
        }

        // The array is rebuilt one element larger, and the new name goes in the last slot; the
        // code does not check for a name already in the list.
        String[] tempNames = new String[levelNames.Length + 1];

        for (int i = 0; i < levelNames.Length; ++i)
        {
            tempNames[i] = levelNames[i];
        }
        tempNames[tempNames.Length - 1] = workingLevelName;

        levelNames = tempNames;

        Debug.Log("CreateNewLevel: built new levelnames: " + levelNames.ToString());

        // write new names to file
        SaveLevelOrder();

        System.IO.Directory.CreateDirectory(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levels/" + workingLevelName);
        File.WriteAllText(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levels/" + workingLevelName + "/bricks.txt", "{}");
        File.WriteAllText(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levels/" + workingLevelName + "/level.txt", Level.SaveLevelJson());

        // Pointing GameUI at the new last index makes the next DrawLevelEditor frame save the
        // current level and load this one.
        GameUI.editorSelectedLevelIndex = levelNames.Length - 1;
    }

    /// <summary>
    /// Sets the brush template; its colors replace the active colors only when the template sets
    /// overrideEditorColors, otherwise the user's current colors stay.
    /// </summary>
    public static void ChangeSelectedBrick(int newSelectedBrick)
    {
        selectedBrickIndex = newSelectedBrick;

        if (Brick.templates[selectedBrickIndex].overrideEditorColors)
        {
            activeBrickInnerColor = Brick.templates[selectedBrickIndex].innerColor;
            activeBrickMiddleColor = Brick.templates[selectedBrickIndex].middleColor;
            activeBrickBorderColor = Brick.templates[selectedBrickIndex].borderColor;
        }
    }

    /// <summary>
    /// Writes levelNames joined by commas, e.g. ["a","b","c"] becomes "a,b,c"; levelNames must hold
    /// at least one name, since the last entry is read directly.
    /// </summary>
    static void SaveLevelOrder()
    {
        String outputToWrite = "";

        for (int i = 0; i < levelNames.Length - 1; ++i)
        {
            outputToWrite += levelNames[i] + ",";
        }

        // now add last name
        outputToWrite += levelNames[levelNames.Length - 1];

        Debug.Log("write level order string: " + outputToWrite);

        File.WriteAllText(filePath + "/" + editorDirectoryName + "/" + workingPackName + "/levelorder.txt", outputToWrite);
    }

    /// <summary>
    /// Returns the given text unchanged.
    /// </summary>
    static String GetLocalizedString(String englishString)
    {
        return englishString;
    }

    /// <summary>
    /// Swaps the selected level with its neighbor (direction -1 or +1) and saves the order.
    /// Example: selected 2 with direction -1 swaps entries 1 and 2 and selects 1; a move past
    /// either end does nothing.
    /// </summary>
    public static void ShiftLevel(int direction)
    {
        String movingLevel = levelNames[selectedLevelIndex];

        if (selectedLevelIndex + direction < 0)
        { return; }
        if (selectedLevelIndex + direction > levelNames.Length - 1)
        { return; }

        levelNames[selectedLevelIndex] = levelNames[selectedLevelIndex + direction];
        levelNames[selectedLevelIndex + direction] = movingLevel;

        selectedLevelIndex += direction;
        // GameUI must get the same index, otherwise DrawLevelEditor would see a mismatch and
        // reload the level.
        GameUI.editorSelectedLevelIndex = selectedLevelIndex;

        SaveLevelOrder();
    }

    /// <summary>
    /// Toggles between brush and rectangle; any other value becomes "brush".
    /// </summary>
    public static void SwitchToolStyle()
    {
        if (toolStyle == "brush")
        {
            toolStyle = "rectangle";
        }
        else
        {
            toolStyle = "brush";
        }
    }

    /// <summary>
    /// Runs the editor for one frame: tracks the mouse, loads or switches levels, handles tool
    /// hotkeys and clicks, applies the current tool to the brick pool, and saves if anything
    /// changed. Returns the menu state to stay in.
    /// </summary>
    public static int DrawLevelEditor(String[] brickNameTemplates, Camera activeCamera)
    {
        // The property change from the menu is consumed here and cleared, so the Select tool
        // applies it on this frame only.
        String changedProperty = changedBrickProperty;
        changedBrickProperty = "";
        bool levelChanged = false;

        Vector3 mouseWorldPosition = activeCamera.ScreenToWorldPoint(Input.mousePosition);
        float mousePositionX = mouseWorldPosition.x;
        float mousePositionY = mouseWorldPosition.y;

        // Outside a 5.1-unit square around the origin the mouse counts as off the level, and no
        // tool acts on clicks there.
        if ((Mathf.Abs(mousePositionX) > 5.1f) ||
            (Mathf.Abs(mousePositionY) > 5.1f))
        {
            mouseIsOver = false;
        }
        else
        {
            // These editor actions are sent once, on the frame the mouse enters the area, not on
            // every frame it stays inside.
            if (!mouseIsOver)
            {
                GameUI.singleton.EditorAction((int)EditorButtonIDs.CycleShowOtherElements);
                GameUI.singleton.EditorAction((int)EditorButtonIDs.EditorPropertyScaleXMinus);
                GameUI.singleton.EditorAction((int)EditorButtonIDs.EditorPropertyScaleYMinus);
                GameUI.singleton.EditorAction((int)EditorButtonIDs.EditorPropertyScaleXPlus);
                GameUI.singleton.EditorAction((int)EditorButtonIDs.PreviousLevel);
                GameUI.singleton.EditorAction((int)EditorButtonIDs.NextLevel);
            }
            
            mouseIsOver = true;
        }

        // With no level list loaded, or an empty one, control goes back to the pack editor.
        if (levelNames == null)
        {
            return (int)MenuState.LevelPackEditor;
        }

        if (levelNames.Length == 0)
        {
            return (int)MenuState.LevelPackEditor;
        }

        // select first level found
        if (selectedLevelIndex == -1)
        {
            selectedLevelIndex = 0;
            GameUI.editorSelectedLevelIndex = 0;
            Brick.ResetPool();
            LoadLevelPack(selectedLevelIndex);
        }

        // changing levels!
        if (GameUI.editorSelectedLevelIndex != selectedLevelIndex)
        {
            SaveLevelPack(selectedLevelIndex, Brick.pool);
            Brick.ResetPool();
            LoadLevelPack(GameUI.editorSelectedLevelIndex);
            selectedLevelIndex = GameUI.editorSelectedLevelIndex;
        }

        // hotkeys
        if (Input.GetKeyUp("a"))
        {
            currentTool = "Add";
            GameUI.EditorUpdateSelection(currentTool);
        }
        // Switching to Erase clears clicked flags so a click left over from another tool does not
        // erase a brick; selected bricks are still erased by the Erase step below.
        if (Input.GetKeyUp("e"))
        {
            currentTool = "Erase";

            for (int brickId = Brick.pool.Length - 1; brickId >= 0; brickId--)
            {
                Brick.pool[brickId].editorClicked = false;
            }
            
            GameUI.EditorUpdateSelection(currentTool);
        }
        if (Input.GetKeyUp("c"))
        {
            currentTool = "Change";
            GameUI.EditorUpdateSelection(currentTool);
        }
        if (Input.GetKeyUp("s"))
        {
            currentTool = "Select";
            GameUI.EditorUpdateSelection(currentTool);
        }
        if (Input.GetKeyUp("d"))
        {
            currentTool = "Duplicate";
            GameUI.EditorUpdateSelection(currentTool);
        }
        if (Input.GetKeyUp("g"))
        {
            currentTool = "Get";
            GameUI.EditorUpdateSelection(currentTool);
        }
        if (Input.GetKeyUp("t"))
        {
            GameUI.singleton.EditorAction((int)EditorButtonIDs.CycleShowOtherElements);
        }

        // setup first click for selecting, copying
        if (Input.GetButtonDown("Fire"))
        {
            if (mouseIsOver)
            {
                firstEditorClick = true;
                if (toolStyle == "rectangle")
                {
                    toolStartingPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }
            }
        }

        // at the heart of building a level is a click on the editor window
        if (Input.GetButton("Fire") && mouseIsOver)
        {
            // move current editor-only brush to click location...
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;

            cursorBrick.editorClicked = true;

            bool alreadyClickedBrick = false;
            for (int brickId = Brick.pool.Length - 1; brickId >= 0; brickId--)
            {
                if (Brick.pool[brickId].gameObject.activeSelf)
                {
                    if (Brick.pool[brickId].workingBounds.Contains(mousePos))
                    {
                        if (alreadyClickedBrick)
                        {
                            Brick.pool[brickId].editorClicked = false;
                        }
                        else
                        {
                            alreadyClickedBrick = true;

                            // The first brick hit in a drag fixes the selection value as the
                            // opposite of its current state, so dragging over more bricks applies
                            // that same value to each.
                            if (firstEditorClick)
                            {
                                // set selection state to the opposite of the first selected brick
                                currentSelectionState = !Brick.pool[brickId].editorSelected;
                                firstEditorClick = false;
                            }

                            Brick.pool[brickId].editorClicked = true;
                            if (currentTool == "Select")
                            {
                                Brick.pool[brickId].ToggleEditorSelected(currentSelectionState);
                            }
                        }
                    }
                    else
                    {
                        Brick.pool[brickId].editorClicked = false;
                    }
                }
            }

            // deselect all bricks if clicked in blank editor space
            if (firstEditorClick)
            {
                for (int brickId = Brick.pool.Length - 1; brickId >= 0; brickId--)
                {
                    Brick.pool[brickId].ToggleEditorSelected(false);
                }
                currentSelectionState = false;
            }
        }
        else
        {
            cursorBrick.editorClicked = false;
        }

        // first set current brick state based on selected brick index
        if (selectedBrickIndex >= 0)
        {
            cursorBrick.CloneFromTemplate(Brick.templates[selectedBrickIndex]);

            // move brick out of the way of the editor
            cursorBrick.transform.position = Vector3.zero;
            cursorBrick.workingBounds.center = Vector3.zero;
        }

        // If either scale text does not parse, both are reset to 0.5 and applied again.
        try
        {
            cursorBrick.SetScale(float.Parse(activeBrickScaleX), float.Parse(activeBrickScaleY));
        }
        catch
        {
            activeBrickScaleX = 0.5f.ToString();
            activeBrickScaleY = 0.5f.ToString();

            cursorBrick.SetScale(float.Parse(activeBrickScaleX), float.Parse(activeBrickScaleY));
        }
        cursorBrick.SetColors(activeBrickInnerColor, activeBrickMiddleColor, activeBrickBorderColor);

        // In Add mode over the level the system cursor is hidden and the cursor brick is shown at
        // the snapped mouse position.
        if (mouseIsOver && (currentTool == "Add"))
        {
            Cursor.visible = false;
            Brick.templates[selectedBrickIndex].gameObject.SetActive(true);
            Brick.templates[selectedBrickIndex].gameObject.SetActive(false);

            cursorBrick.gameObject.SetActive(true);
            
            // snap to grid first before transforming to non-integer scales
            if (snapToGrid > 0)
            {
                mousePositionX = Mathf.Floor(mousePositionX * (snapToGrid / float.Parse(activeBrickScaleX))) / (snapToGrid / float.Parse(activeBrickScaleX));
                mousePositionY = Mathf.Floor(mousePositionY * (snapToGrid / float.Parse(activeBrickScaleY))) / (snapToGrid / float.Parse(activeBrickScaleY));
            }
            cursorBrick.SetPosition(mousePositionX, mousePositionY);

            // Brush mode acts on every frame the button is held; rectangle mode also gets here on
            // the release frame, when cursorBrick.editorClicked is no longer set.
            if (cursorBrick.editorClicked || ((toolStyle == "rectangle") && (Input.GetButtonUp("Fire"))))
            {
                // Placement bounds are the brick's full width and half its scaleY high; e.g. scale
                // 0.5 by 0.5 gives a box 0.5 wide and 0.25 tall.
                cursorBrick.workingBounds.extents = new Vector3(cursorBrick.scaleX/2f, cursorBrick.scaleY/4f, 1f);
                
                if (toolStyle == "brush")
                {
                    // In brush mode a brick is added only where nothing overlaps, so holding the
                    // button in place adds a single brick.
                    if (AddBrickAt(cursorBrick.workingBounds))
                    {
                        levelChanged = true;
                    }
                }
                else if (toolStyle == "rectangle")
                {
                    if (Input.GetButtonUp("Fire"))
                    {
                        selectingRectangle.SetActive(false);

                        // use starting and ending points to determine a rectangle to search...
                        Bounds rectangleBounds = new Bounds();
                        Vector2 firstPoint = Vector2.zero;
                        Vector2 otherPoint = Vector2.zero;

                        rectangleBounds.extents = cursorBrick.workingBounds.extents;

                        Debug.Log("adding rectangle of bricks: " + toolStartingPoint.x + ", " + cursorBrick.workingBounds.center.x + " to " + toolStartingPoint.y + ", " + cursorBrick.workingBounds.center.y);

                        // Orders the drag start and the current snapped cursor center so the loops
                        // below always run from the smaller to the larger coordinate.
                        if (toolStartingPoint.x < cursorBrick.workingBounds.center.x)
                        {
                            firstPoint.x = toolStartingPoint.x;
                            otherPoint.x = cursorBrick.workingBounds.center.x;
                        }
                        else
                        {
                            otherPoint.x = toolStartingPoint.x;
                            firstPoint.x = cursorBrick.workingBounds.center.x;
                        }
                        if (toolStartingPoint.y < cursorBrick.workingBounds.center.y)
                        {
                            firstPoint.y = toolStartingPoint.y;
                            otherPoint.y = cursorBrick.workingBounds.center.y;
                        }
                        else
                        {
                            otherPoint.y = toolStartingPoint.y;
                            firstPoint.y = cursorBrick.workingBounds.center.y;
                        }

                        // Fills the area in steps of one brick width and one placement-box height;
                        // the end coordinate is excluded. Example: x from 0 to 1 with scale 0.5
                        // places columns at 0 and 0.5.
                        for (float x = firstPoint.x; x < otherPoint.x; x += cursorBrick.workingBounds.extents.x*2f)
                        {
                            for (float y = firstPoint.y; y < otherPoint.y; y += cursorBrick.workingBounds.extents.y*2f)
                            {
                                rectangleBounds.center = new Vector3(x, y, 0);
                                if (AddBrickAt(rectangleBounds))
                                {
                                    levelChanged = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // only show the selection rectangle BEFORE the end of the selection...
                        selectingRectangle.SetActive(true);

                        // The preview is scaled by the drag distance times 100 on each axis and
                        // centered at the midpoint between the start and the cursor; dragging left
                        // or down gives a negative scale on that axis.
                        selectingRectangle.transform.localScale = Utility.SetVectorXY(selectingRectangle.transform.localScale,
                            (cursorBrick.transform.position.x - toolStartingPoint.x) * 100,
                            (cursorBrick.transform.position.y - toolStartingPoint.y) * 100);
                        selectingRectangle.transform.position = Utility.SetVectorXY(selectingRectangle.transform.position,
                            (cursorBrick.transform.position.x) - ((cursorBrick.transform.position.x - toolStartingPoint.x) / 2),
                            (cursorBrick.transform.position.y) - ((cursorBrick.transform.position.y - toolStartingPoint.y) / 2));
                    }

                }
            }
        }
        else
        {
            // Outside Add mode, or off the level, the system cursor comes back and the cursor
            // brick is hidden.
            Main.ShowCursor(true, false);
            cursorBrick.gameObject.SetActive(false);
        }

        // erase clicked or selected bricks
        if (currentTool == "Erase")
        {
            for (int brickId = Brick.pool.Length - 1; brickId >= 0; brickId--)
            {
                if ((Brick.pool[brickId].editorClicked) || (Brick.pool[brickId].editorSelected))
                {
                    levelChanged = true;
                    Brick.pool[brickId].editorClicked = false;
                    Brick.pool[brickId].gameObject.SetActive(false);
                }
            }
        }
        // Replaces only the first clicked brick found from the top index down with the cursor
        // brick's type, scale and colors, keeping its position.
        if (currentTool == "Change")
        {
            for (int brickId = Brick.pool.Length - 1; brickId >= 0; brickId--)
            {
                if (Brick.pool[brickId].editorClicked)
                {
                    levelChanged = true;
                    Brick.pool[brickId].editorClicked = false;

                    // store unique information before cloning new info...
                    float oldX = Brick.pool[brickId].gameObject.transform.position.x;
                    float oldY = Brick.pool[brickId].gameObject.transform.position.y;

                    Brick.pool[brickId].CloneFromTemplate(cursorBrick);
                    Brick.pool[brickId].SetPosition(oldX, oldY);
                    break;
                }
            }
        }
        if (currentTool == "Select")
        {
            float moveX = 0f;
            float moveY = 0f;

            // Arrow keys nudge all selected bricks by a fraction of the active scale: 1/16
            // vertically and 1/8 horizontally, e.g. 0.03125 up for a scale of 0.5.
            if (Input.GetKeyUp("up"))
            {
                moveY = float.Parse(activeBrickScaleY) / 16f;
            }
            else if (Input.GetKeyUp("down"))
            {
                moveY = -float.Parse(activeBrickScaleY) / 16f;
            }
            if (Input.GetKeyUp("right"))
            {
                moveX = float.Parse(activeBrickScaleX) / 8f;
            }
            else if (Input.GetKeyUp("left"))
            {
                moveX = -float.Parse(activeBrickScaleX) / 8f;
            }

            // if keys are pressed, move first before checking for clicks
            for (int brickId = 0; brickId < Brick.pool.Length; brickId++)
            {
                if (Brick.pool[brickId].editorSelected)
                {
                    Brick.pool[brickId].SetPosition(Brick.pool[brickId].x + moveX, Brick.pool[brickId].y + moveY);
                }
            }
            
            // if a brick is selected & modified, apply to all other selected bricks
            for (int brickId = 0; brickId < Brick.pool.Length; brickId++)
            {
                if (Brick.pool[brickId].editorSelected)
                {
                    // store unique information before cloning new info...
                    float oldX = Brick.pool[brickId].gameObject.transform.position.x;
                    float oldY = Brick.pool[brickId].gameObject.transform.position.y;

                    switch (changedProperty)
                    {
                        case "scaleX":
                            Brick.pool[brickId].SetScale(float.Parse(activeBrickScaleX), Brick.pool[brickId].scaleY);
                            break;
                        case "scaleY":
                            Brick.pool[brickId].SetScale(Brick.pool[brickId].scaleX, float.Parse(activeBrickScaleY));
                            break;
                        case "brickType":
                            Brick.pool[brickId].CloneFromTemplate(cursorBrick);
                            break;
                        case "innerColor":
                            Brick.pool[brickId].innerColor = cursorBrick.innerColor;
                            Brick.pool[brickId].SetColors();
                            break;
                        case "middleColor":
                            Brick.pool[brickId].middleColor = cursorBrick.middleColor;
                            Brick.pool[brickId].SetColors();
                            break;
                        case "borderColor":
                            Brick.pool[brickId].borderColor = cursorBrick.borderColor;
                            Brick.pool[brickId].SetColors();
                            break;
                    }
                    
                    Brick.pool[brickId].SetPosition(oldX, oldY);
                    // Any selected brick marks the level changed, so while bricks are selected the
                    // level is saved on each frame of the Select tool.
                    levelChanged = true;
                }
            }
        }
        // Copies each active selected brick into the first inactive pool slot, then returns to the
        // Select tool.
        if ((currentTool == "Duplicate") && (updateTick <= 0f))
        {
            updateTick = .25f;
            for (int brickId = 0; brickId < Brick.pool.Length; brickId++)
            {
                if (Brick.pool[brickId].editorSelected)
                {
                    if (Brick.pool[brickId].gameObject.activeSelf)
                    {
                        for (int nextFreeBrick = 0; nextFreeBrick < Brick.pool.Length; nextFreeBrick++)
                        {
                            if (!Brick.pool[nextFreeBrick].gameObject.activeSelf)
                            {
                                levelChanged = true;
                                Brick.pool[nextFreeBrick].gameObject.SetActive(true);
                                Brick.pool[nextFreeBrick].CloneFromTemplate(Brick.pool[brickId]);
                                // The copy is unselected, so when the outer loop reaches its slot
                                // it is not copied again.
                                Brick.pool[nextFreeBrick].editorSelected = false;
                                Brick.pool[nextFreeBrick].EditorBrickClicked();
                                // Setting the inner index to the pool length ends the search after
                                // one free slot is filled.
                                nextFreeBrick = Brick.pool.Length;
                            }
                        }
                    }
                }
            }
            currentTool = "Select";
        }
        // Takes scale, colors and brick type from the clicked brick into the brush settings and
        // updates the editor buttons.
        if (currentTool == "Get")
        {
            for (int brickId = 0; brickId < Brick.pool.Length; brickId++)
            {
                if (Brick.pool[brickId].editorClicked)
                {
                    Brick.pool[brickId].editorClicked = false;

                    activeBrickScaleX = Brick.pool[brickId].scaleX.ToString();
                    activeBrickScaleY = Brick.pool[brickId].scaleY.ToString();

                    Debug.Log("get current brick colors: " + Brick.pool[brickId].innerColor + ", " + Brick.pool[brickId].middleColor + ", " + Brick.pool[brickId].borderColor);
                    activeBrickInnerColor = Brick.pool[brickId].innerColor;
                    activeBrickMiddleColor = Brick.pool[brickId].middleColor;
                    activeBrickBorderColor = Brick.pool[brickId].borderColor;

                    // update index brick
                    for (int templateId = 0; templateId < brickNameTemplates.Length; templateId++)
                    {
                        if (brickNameTemplates[templateId] == Brick.pool[brickId].brickName)
                        {
                            selectedBrickIndex = templateId;
                            break;
                        }
                    }
                    
                    GameUI.SetEditorButtonsFromGet(brickNameTemplates[selectedBrickIndex], activeBrickInnerColor, activeBrickMiddleColor,
                        activeBrickBorderColor);
                }
            }
        }

        // Saves the whole pool at most once per frame, however many bricks changed.
        if (levelChanged)
        {
            SaveLevelPack(selectedLevelIndex, Brick.pool);
        }

        return (int)MenuState.LevelEditor;
    }

    /// <summary>
    /// Activates a free pool brick as a copy of the cursor brick at the given bounds, unless an
    /// active brick overlaps them; returns true whenever no overlap is found.
    /// </summary>
    static bool AddBrickAt(Bounds brickToAddBounds)
    {
        bool tileAdded = false;
        
        // The box is shrunk by 0.1 per axis for the test so bricks that only touch edges do not
        // count as overlapping. Example: a 0.5 by 0.25 box is tested as 0.4 by 0.15.
        brickToAddBounds.Expand(-0.1f);
        int brickId = 0;
        for (; brickId < Brick.pool.Length; brickId++)
        {
            if ((brickToAddBounds.Intersects(Brick.pool[brickId].workingBounds)) && (Brick.pool[brickId].gameObject.activeSelf))
            {
                // The loop index is overwritten with a fixed marker value to record that an
                // overlap was found; the check after the loop compares against the same value.
                brickId = 8675309;
                break;
            }
        }
        // The original size is restored before the bounds are used for placement.
        brickToAddBounds.Expand(0.1f);

        if (brickId != 8675309)
        {
            tileAdded = true;
            cursorBrick.editorClicked = false;

            // The first inactive slot in the pool receives the new brick, centered on the bounds.
            for (brickId = 0; brickId < Brick.pool.Length; brickId++)
            {
                if (!Brick.pool[brickId].gameObject.activeSelf)
                {
                    Brick.pool[brickId].gameObject.SetActive(true);
                    Brick.pool[brickId].CloneFromTemplate(cursorBrick);
                    Brick.pool[brickId].EditorBrickClicked();

                    Brick.pool[brickId].SetPosition(brickToAddBounds.center.x, brickToAddBounds.center.y);
                    break;
                }
            }
        }

        return tileAdded;
    }
}
