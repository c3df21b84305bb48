/*
 * Builds a random brick level by loading 5 to 9 layout files from the procedural folder. Each
 * layout is loaded into Brick.pool, measured, and copied into a private staging pool, then centred
 * and randomly flipped. All pieces are then scattered on a quarter-unit grid and copied back into
 * Brick.pool, where overlaps are culled, an optional mirror is applied and collision arrays are
 * built. Initialize must run first, because it reads the level list, creates the staging pool and
 * collects song names.
 */
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using System.Linq;
using System.IO;

public class ProceduralLevel : MonoBehaviour
{
    /// <summary>
    /// int.MinValue marks that no level has been generated yet.
    /// </summary>
    public static int lastSeed = int.MinValue;
    public static int nextSeed = (int)(Time.time * UnityEngine.Random.value * 10000.0f);

    /// <summary>
    /// These are staging bricks sized to Brick.pool, and bricks[a] holds references into it for
    /// piece a, with brickBounds[a] holding that piece's bounds as loaded.
    /// </summary>
    public static Brick[] pool;
    public static Brick[][] bricks;
    public static Bounds[] brickBounds;

    private static string[] levelNames;
    private static string[] allSongs;

    public static void Initialize()
    {
        // The file holds comma-separated level folder names, and Split(","[0]) splits on the ','
        // character.
        levelNames = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/procedural/levelorder.txt").Split(","[0]);

        pool = new Brick[Brick.pool.Length];
        Brick brickPrefab = PrefabManager.GetPrefab<Brick>("Brick2D");
        for (int a = 0; a < Brick.pool.Length; a++)
        {
            pool[a] = Instantiate(brickPrefab, new Vector3(0.0f, -20.0f, 0.0f), Quaternion.identity);
        }
        // Two passes over Main.allMusic: the first counts clips whose names start with SONG to
        // size the array, and the second fills it in the same order.
        int songCount = 0;
        foreach (AudioClip clip in Main.allMusic)
        {
            if (clip.name.Substring(0, 4) == "SONG")
            {
                songCount += 1;
            }
        }
        allSongs = new string[songCount];
        songCount = 0;
        foreach (AudioClip clip in Main.allMusic)
        {
            if (clip.name.Substring(0, 4) == "SONG")
            {
                allSongs[songCount] = clip.name;
                songCount += 1;
            }
        }
    }
    /// <summary>
    /// Clears each staging brick with empty JSON, parks it at (0, -20), deselects it and
    /// deactivates it.
    /// </summary>
    public static void ResetPool()
    {
        for (int a = 0; a < pool.Length; a++)
        {
            pool[a].SetFromJson("{}");
            pool[a].x = 0.0f;
            pool[a].y = -20.0f;
            pool[a].UpdateTransform();
            pool[a].ToggleEditorSelected(false);
            pool[a].gameObject.SetActive(false);
        }
    }
    public static void GenerateLevel()
    {
        GenerateLevel(nextSeed);
    }
    public static void GenerateLevel(int randomSeed)
    {
        // In this branch randomSeed is ignored and seeds cycle through 1 to 50. The first call
        // sets both seeds to 1, uses seed 1 and leaves nextSeed at 2. When nextSeed reaches 50,
        // the level uses 50 and nextSeed wraps to 0 and then 1.
        if (Purchasing.isFreeVersion && Purchasing.purchasingModeAddedFeatures)
        {
            if (lastSeed == int.MinValue)
            {
                lastSeed = 1;
                nextSeed = 1;
            }
            lastSeed = nextSeed;
            if (nextSeed > 49)
            {
                nextSeed = 0;
            }
            nextSeed += 1;
            UnityEngine.Random.InitState(lastSeed);
        }
        else
        {
            UnityEngine.Random.InitState(randomSeed);
            lastSeed = nextSeed;
            // Produces a value in roughly (-1, 1) times int.MaxValue. For example, Time.time 12.25
            // gives 0.25, and Random.value 0.5 gives (0.25 + 0.5 - 1) * int.MaxValue, about
            // -536870912.
            nextSeed = (int)(((Time.time % 1.0f) + UnityEngine.Random.value - 1.0f) * int.MaxValue);
        }

        // Pieces that use locks get A/1, then B/2, then C/3, then A/1 again, so neighbouring lock
        // pieces use different letters.
        string lockChar = "A";
        string lockNumChar = "1";

        string levelJson;
        int pieceCount;
        int foundCount;

        int usedPools = 0;

        bool left;
        if (UnityEngine.Random.value < 0.5f)
        {
            left = false;
        }
        else
        {
            left = true;
        }
        float minX;
        float maxX;
        float minY;
        float maxY;
        // When left is chosen, pieces scatter only over x 0 to 5, and the level is mirrored later.
        if (left)
        {
            minX = 0.0f;
            maxX = 5.0f;
        }
        else
        {
            minX = -5.0f;
            maxX = 5.0f;
        }
        minY = -2.0f;
        maxY = 3.0f;

        // The integer Range excludes its maximum, so this gives 5 to 9 pieces.
        pieceCount = UnityEngine.Random.Range(5, 10);

        bricks = new Brick[pieceCount][];
        brickBounds = new Bounds[pieceCount];

        ResetPool();

        for (int a = 0; a < pieceCount; a++)
        {
            // Clearing the live pool before each load makes the bounds and active count below
            // describe only this piece.
            Brick.ResetPool();

            if (Level.levelNames == null)
                Level.levelNames = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/procedural/levelorder.txt").Split(","[0]);

            levelJson = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/procedural/levels/" + levelNames[UnityEngine.Random.Range(0, levelNames.Length)] + "/bricks.txt");

            // locked bricks

            if (levelJson.IndexOf(":\"Lock ") >= 0) // a code to check if this level uses the new, flexible lock and key system
            {
                // Every lock and key letter or number in this layout collapses to the current
                // pair.
                levelJson = levelJson.Replace(":\"Lock A\"", ":\"Lock " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Lock B\"", ":\"Lock " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Lock C\"", ":\"Lock " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Lock1\"", ":\"Lock" + lockNumChar + "\"");
                levelJson = levelJson.Replace(":\"Lock2\"", ":\"Lock" + lockNumChar + "\"");
                levelJson = levelJson.Replace(":\"Lock3\"", ":\"Lock" + lockNumChar + "\"");

                levelJson = levelJson.Replace(":\"Key A\"", ":\"Key " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Key B\"", ":\"Key " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Key C\"", ":\"Key " + lockChar + "\"");
                levelJson = levelJson.Replace(":\"Key1\"", ":\"Key" + lockNumChar + "\"");
                levelJson = levelJson.Replace(":\"Key2\"", ":\"Key" + lockNumChar + "\"");
                levelJson = levelJson.Replace(":\"Key3\"", ":\"Key" + lockNumChar + "\"");

                switch (lockChar)
                {
                    case "A":
                        lockChar = "B";
                        lockNumChar = "2";
                        break;
                    case "B":
                        lockChar = "C";
                        lockNumChar = "3";
                        break;
                    case "C":
                        lockChar = "A";
                        lockNumChar = "1";
                        break;
                    default:
                        break;
                }
            }

            // file read and activation
            JsonHelper.DeserializeBricks(levelJson);

            // Bounds are captured before centring, and their centre is used to move the piece to
            // the origin.
            brickBounds[a] = Brick.GetBounds();

            foundCount = 0;
            for (int b = 0; b < Brick.pool.Length; b++)
            {
                if (Brick.pool[b].gameObject.activeSelf)
                    foundCount += 1;
            }

            // init arrays
            bricks[a] = new Brick[foundCount];

            Brick.SetAllColors();

            Brick.ForceTemplateColor("Lock A");
            Brick.ForceTemplateColor("Lock B");
            Brick.ForceTemplateColor("Lock C");
            Brick.ForceTemplateColor("Key A");
            Brick.ForceTemplateColor("Key B");
            Brick.ForceTemplateColor("Key C");

            foundCount = 0;
            for (int b = 0; b < Brick.pool.Length; b++)
            {
                if (Brick.pool[b].gameObject.activeSelf)
                {
                    if (Brick.pool[b].gameObject.activeSelf)
                    {
                        // The clamp keeps the index in range. Once the staging pool runs out, the
                        // remaining bricks all reuse its last element.
                        if (usedPools >= pool.Length - 1)
                        {
                            usedPools = pool.Length - 1;
                        }
                        bricks[a][foundCount] = pool[usedPools];
                        usedPools += 1;
                        // The staged brick is cleared before copying so that no data from an
                        // earlier generation survives.
                        bricks[a][foundCount].SetFromJson("{}");
                        bricks[a][foundCount].CloneFromTemplate(Brick.pool[b]);
                        foundCount += 1;
                    }
                }
            }
            // random flip
            
            ShiftPosition(bricks[a], -brickBounds[a].center.x, -brickBounds[a].center.y);

            // The flips change only x and y. The ShiftPosition call in the next loop then updates
            // the transforms.
            if (UnityEngine.Random.value < 0.5f)
            {
                for (int b = 0; b < bricks[a].Length; b++)
                {
                    bricks[a][b].x = -bricks[a][b].x;
                }
            }
            if (UnityEngine.Random.value < 0.5f)
            {
                for (int b = 0; b < bricks[a].Length; b++)
                {
                    bricks[a][b].y = -bricks[a][b].y;
                }
            }
        }

        for (int a = 0; a < pieceCount; a++)
        {
            // Offsets fall on a quarter-unit grid. For left, x is Range(0, 20) / 4, giving 0 to
            // 4.75. Otherwise x runs from -5 to 4.75, and y from Range(-8, 12) / 4 gives -2 to
            // 2.75.
            ShiftPosition(bricks[a], UnityEngine.Random.Range((int)minX * 4, (int)maxX * 4) / 4.0f, UnityEngine.Random.Range((int)minY * 4, (int)maxY * 4) / 4.0f);
        }

        // clone to Bricks from bricks

        Brick.ResetPool();

        foundCount = 0;
        for (int a = 0; a < pieceCount; a++)
        {
            for (int b = 0; b < bricks[a].Length; b++)
            {
                // The last Brick.pool slot is never written. foundCount advances for every brick,
                // so a skipped brick leaves its slot empty.
                if (foundCount < Brick.pool.Length - 1)
                {
                    if (left)
                    {
                        // For left, only bricks lying wholly right of x = 0 or centred on it are
                        // kept before MirrorHorizontal runs.
                        if (bricks[a][b].workingBounds.min.x > 0.0f)
                        {
                            Brick.pool[foundCount].CloneFromTemplate(bricks[a][b]);
                        }
                        else if (Utility.FloatEqual(bricks[a][b].x, 0.0f))
                        {
                            Brick.pool[foundCount].CloneFromTemplate(bricks[a][b]);
                        }
                    }
                    else
                    {
                        Brick.pool[foundCount].CloneFromTemplate(bricks[a][b]);
                    }
                }
                foundCount += 1;
            }
        }

        Brick.ActivateByBounds();
        Brick.CullOverlaps();
        if (left)
        {
            Brick.MirrorHorizontal();
        }
        Brick.ActivateByBounds();

        // There is a 5% chance to recolour every brick.
        if (UnityEngine.Random.value < 0.05f)
        {
            Brick.SetAllColors();
        }

        Main.brickMax = Brick.GetMax();

        Brick.SetSpriteMasks();
        // The live pool now holds copies, so the staging bricks are cleared and hidden again.
        ResetPool();
        Brick.BuildCollisionArrays();
    }
    /// <summary>
    /// Adds the offsets to each brick's position and refreshes its transform.
    /// </summary>
    private static void ShiftPosition(Brick[] bricksToShift, float shiftX, float shiftY)
    {
        for (int a = 0; a < bricksToShift.Length; a++)
        {
            bricksToShift[a].x += shiftX;
            bricksToShift[a].y += shiftY;
            bricksToShift[a].UpdateTransform();
        }
    }
}
