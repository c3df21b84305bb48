/*
 * Runs the level lifecycle. LoadNextLevel reads a pack's level order and level files, then sets up
 * music, foreground colors, bricks and the allowed nain list. It also resets the object pools and
 * lives, then starts a timed countdown through StartNewPaddle. ClassUpdate advances that countdown
 * from paddle to ball, and ReadyToPlay reports when it has finished. FinishLevel records results
 * in SecurePrefs under keys shaped prefix_pack_level and moves currentLevelIndex on, wrapping to
 * the start of the pack. All state is static and shared by these methods.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text;
using System;
using System.Globalization;

/// <summary>
/// Target for JsonUtility.FromJsonOverwrite on a level.txt file; any key the file lacks keeps the
/// default set here, such as the two foreground colors.
/// </summary>
public class LevelLoadData
{
    public float nainOdds;
    public string nainNames;
    public string nainRarity;
    public string foregroundColorFG = "0,255,255";
    public string foregroundColorBG = "0,220,220";
    public string foregroundShape = "0";
    public string backgroundShape = "0";
    public string music = "";
    public string paddleStartSound = "paddleStart";
    public string ballStartSound = "ballStart";
    public int brickCount = 0;
    public Bounds brickBounds;
    public float minX = 50;
    public float maxX = -50;
    public float minY = 50;
    public float maxY = -50;
    public string tutorial = "";
}

public class Level : MonoBehaviour
{

    /// <summary>
    /// Set by FinishLevel and cleared by LoadNextLevel, so results are recorded at most once per
    /// loaded level.
    /// </summary>
    public static bool HasLevelBeenCleared = false;

    public static string currentLevelPackName = "procedural";
    /// <summary>
    /// Level folder names of the current pack, read from its comma-separated levelorder.txt;
    /// currentLevelIndex indexes into this array.
    /// </summary>
    public static string[] levelNames;
    public static int currentLevelIndex = 0;

    private static Level currentLevel;

    /// <summary>
    /// Countdown for the start sequence: above zero while counting, set to -1 once the ball has
    /// launched, and 0 before any level has started.
    /// </summary>
    public static float levelStartTimer = 0;
    /// <summary>
    /// Holds "paddle", "ball" or an empty string, and picks what ClassUpdate does when
    /// levelStartTimer runs out.
    /// </summary>
    private static string levelStartStep;
    /// <summary>
    /// Added to Main.paddlesRemaining at the moment the paddle step fires.
    /// </summary>
    private static int paddleCountModifier;

    public static float mouseControlFactor = 1;

    /// <summary>
    /// Prefab names; LoadNextLevel instantiates one of them at random for each level.
    /// </summary>
    private static readonly string[] backgroundContainers = { "BackgroundEffectStar", "BackgroundEffectSnow", "BackgroundEffectFlowers", "BackgroundEffectWords", "BackgroundEffectConfetti" };
    public static GameObject backgroundEffectContainer;
    public static ParticleSystem backgroundEffect;
    public static int lostLives;
    public static float elapsedTime;

    public static long cashGained;
    public static float timeForAward;
    public static long cashForAward;

    public static string tutorial;

    public static float nainOdds;
    public static string nainNames;
    public static string nainRarity;
    private static string musicString;
    /// <summary>
    /// True until the first ball of a level launches; later balls ramp the music speed back up from
    /// zero.
    /// </summary>
    private static bool firstBallOfLevel = true;

    /// <summary>
    /// Counts down once per non-tutorial level load; LoadNextLevel shows how it wraps.
    /// </summary>
    public static int levelsUntilBuyPrompt = 10;

    private static AudioClip music;
    private static string paddleStartSound;
    private static string ballStartSound;
    private static AudioClip paddleStart;
    private static AudioClip ballStart;
    private static string backgroundShape = "0";
    private static string foregroundShape = "0";
    private static string foregroundColorFG;
    private static string foregroundColorBG;
    public static string[] nainNameArray;
    /// <summary>
    /// After LoadNextLevel this runs parallel to nainNameArray: entry i is the rarity weight of
    /// name i, and nainMaxRarity is the sum of all entries.
    /// </summary>
    public static int[] nainRarityArray;
    public static int nainMaxRarity = 0;
    /// <summary>
    /// Lowercase powerup name for tutorial levels, and an empty string outside the tutorial pack.
    /// </summary>
    public static string tutorialForcePowerup;

    public static void ClassUpdate()
    {
        if (levelStartTimer > 0)
        {
            // While a tutorial text is set, the countdown is frozen: the timer is not reduced, and
            // the tutorial is shown again whenever no menu is open.
            if (tutorial != "")
            {
                if (GameUI.activeMenuObject == null)
                {
                    GameUI.ShowTutorial(tutorial);
                }
                return;
            }
            levelStartTimer -= Time.deltaTime;
            if (levelStartTimer <= 0)
            {
                // Steps run in order. StartNewPaddle sets "paddle", the paddle step moves to
                // "ball" with a fresh 1.5 countdown, and the ball step ends the sequence.
                switch (levelStartStep)
                {
                    case ("paddle"):
                        {
                            Paddle.StartNewPaddle();
                            AudioManager.Play(paddleStart);
                            Main.paddlesRemaining += paddleCountModifier;
                            levelStartStep = "ball";
                            levelStartTimer = 1.5f;
                            break;
                        }

                    case ("ball"):
                        {
                            Ball.StartNewBall();
                            AudioManager.Play(ballStart);
                            AudioManager.PlayMusic(music, 1.5f);
                            // Setting the speed to 0 and then changing it toward 1 at 0.007
                            // restarts the music from a standstill; the first ball of a level
                            // skips this.
                            if (!firstBallOfLevel)
                            {
                                Debug.Log("not new ball: ramp music back up");
                                AudioManager.SetSpeedAllMusic(0);
                                AudioManager.ChangeSpeedAllMusic(1, 0.007f);
                            }
                            firstBallOfLevel = false;
                            levelStartStep = "";
                            // Any value below -0.1 makes ReadyToPlay true, and -1 also keeps the
                            // outer check from counting down again.
                            levelStartTimer = -1;
                            break;
                        }
                }
            }
        }
    }

    //save/checkpoint data utilities
    public static bool IsTutorialStarted()
    {
        return SecurePrefs.GetInt("tutorialStarted", 0) == 1;
    }

    /// <summary>
    /// Goal and completion flags are 1 once set and read as 0 by default; the best-cash and
    /// best-time getters return -1 when nothing is stored.
    /// </summary>
    public static int GetLevelComplete(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelComplete_" + packName + "_" + levelName,0);
    }
    public static void SetLevelComplete(string packName, string levelName)
    {
        SecurePrefs.SetInt("levelComplete_" + packName + "_" + levelName, 1);
    }

    public static int GetLevelBestCash(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelCashHigh_" + packName + "_" + levelName, -1);
    }
    public static int GetLevelCashGoalMet(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelCash_" + packName + "_" + levelName, 0);
    }
    public static void SetLevelCashGoalMet(string packName, string levelName)
    {
        SecurePrefs.SetInt("levelCash_" + packName + "_" + levelName, 1);
    }

    public static int GetLevelBestTime(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelTimeLow_" + packName + "_" + levelName, -1);
    }
    public static int GetLevelTimeGoalMet(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelTime_" + packName + "_" + levelName, 0);
    }
    public static void SetLevelTimeGoalMet(string packName, string levelName)
    {
        SecurePrefs.SetInt("levelTime_" + packName + "_" + levelName, 1);
    }

    public static int GetLevelLivesGoalMet(string packName, string levelName)
    {
        return SecurePrefs.GetInt("levelLives_" + packName + "_" + levelName, 0);
    }
    public static void SetLevelLivesGoalMet(string packName, string levelName)
    {
        SecurePrefs.SetInt("levelLives_" + packName + "_" + levelName, 1);
    }

    /// <summary>
    /// Builds a marker string from the stored flags. A completed level with the lives and time
    /// goals met gives "✔❤⌛"; the tutorial pack only ever gets the check mark.
    /// </summary>
    public static string GetLevelGlyphs(string packName, string levelName)
    {
        string returnValue = "";
        if (GetLevelComplete(packName, levelName) == 1)
        {
            returnValue += "✔";
        }
        if (packName == "tutorial")
        {
            return returnValue;
        }
        if (GetLevelLivesGoalMet(packName, levelName) == 1)
        {
            returnValue += "❤";
        }
        if (GetLevelCashGoalMet(packName, levelName) == 1)
        {
            returnValue += "◆";
        }
        if (GetLevelTimeGoalMet(packName, levelName) == 1)
        {
            returnValue += "⌛";
        }
        return returnValue;
    }

    public static void SetLevelPack(string newPack)
    {
        currentLevelPackName = newPack;
    }

    public static string GetLevelPackName()
    {
        return currentLevelPackName;
    }


    public static bool ReadyToPlay()
    {
        // False both during the countdown and before any level has started, when the timer is
        // still 0.
        return levelStartTimer < -0.1f;
    }

    public static void StartNewPaddle()
    {
        StartNewPaddle(0);
    }

    public static void StartNewPaddle(int modifyPaddleCount)
    {
        StartNewPaddle(modifyPaddleCount, 1f);
    }

    public static void StartNewPaddle(int modifyPaddleCount, float delay)
    {
        // Ignored while an earlier countdown is still above zero, so it never restarts or replaces
        // that sequence.
        if (levelStartTimer > 0)
        {
            return;
        }
        paddleCountModifier = modifyPaddleCount;
        // The paddle pool is cleared now, and a new paddle only appears once ClassUpdate reaches
        // the paddle step after the delay.
        Main.paddleActive = -1;
        mouseControlFactor = 1;
        Paddle.ResetPool();
        levelStartStep = "paddle";
        levelStartTimer = delay;
    }

    public static string SaveLevelJson()
    {
        Bounds bricksBounds = Brick.GetBounds();

            // Each pair ends in a comma, and the last one passes an empty delimiter so the object
            // has no trailing comma. Floats use the invariant culture so the decimal separator is
            // always a dot. The bounds width and height are the half-size extents.
            return
                "{" +
                JsonHelper.JsonSerialize("nainOdds", nainOdds.ToString(CultureInfo.InvariantCulture), "float") +
                JsonHelper.JsonSerialize("nainRarity", nainRarity, "string") +
                JsonHelper.JsonSerialize("nainNames", nainNames, "string") +
                JsonHelper.JsonSerialize("ballStartSound", ballStartSound, "string") +
                JsonHelper.JsonSerialize("backgroundShape", backgroundShape, "string") +
                JsonHelper.JsonSerialize("foregroundShape", foregroundShape, "string") +
                JsonHelper.JsonSerialize("foregroundColorFG", foregroundColorFG, "string") +
                JsonHelper.JsonSerialize("foregroundColorBG", foregroundColorBG, "string") +
                JsonHelper.JsonSerialize("paddleStartSound", paddleStartSound, "string") +
                JsonHelper.JsonSerialize("tutorial", tutorial, "string") +
                JsonHelper.JsonSerialize("brickCount", Brick.activeCount.ToString(), "int") +
                JsonHelper.JsonSerialize("brickBoundsX", bricksBounds.center.x.ToString(CultureInfo.InvariantCulture), "float") +
                JsonHelper.JsonSerialize("brickBoundsY", bricksBounds.center.y.ToString(CultureInfo.InvariantCulture), "float") +
                JsonHelper.JsonSerialize("brickBoundsW", bricksBounds.extents.x.ToString(CultureInfo.InvariantCulture), "float") +
                JsonHelper.JsonSerialize("brickBoundsH", bricksBounds.extents.y.ToString(CultureInfo.InvariantCulture), "float", "") +
            "}";
    }

    public static void ReplayLevel()
    {
        // Reusing the last seed makes a procedural level generate the same layout again.
        ProceduralLevel.nextSeed = ProceduralLevel.lastSeed;
        LoadNextLevel();
    }

    public static void LoadNextLevel ()
	{
        // Used further down to drop nains whose day-of-year window does not include today.
        int todaysDayOfYear = System.DateTime.Now.DayOfYear;

        HasLevelBeenCleared = false;

        // Buy-prompt countdown: non-tutorial loads decrement it, tutorial loads hold it at 1 or
        // more, and any value below zero resets to 10. Trace: 1 becomes 0 and stays 0 for that
        // load; the next load makes it -1, which resets to 10.
        if (currentLevelPackName != "tutorial")
        {
            levelsUntilBuyPrompt--;
            if (Main.levelEnergyRemaining > 0)
            {
                // Energy is only spent in the free version with level energy mode on; when none is
                // left, the out-of-energy menu is opened instead.
                if (Purchasing.isFreeVersion && Purchasing.purchasingModeLevelEnergy)
                {
                    Main.LevelEnergySpend();
                    Debug.Log("Level Energy left: " + Main.levelEnergyRemaining);
                }
            }
            else
            {
                if (Purchasing.isFreeVersion && Purchasing.purchasingModeLevelEnergy)
                {
                    Debug.Log("Can't play: not enough energy!");
                    GameUI.singleton.SwitchToMenu("outOfEnergyMenu");
                }
            }
        }
        else
        {
            if (levelsUntilBuyPrompt <= 0)
            {
                levelsUntilBuyPrompt = 1;
            }
        }

        if (levelsUntilBuyPrompt < 0)
        {
            levelsUntilBuyPrompt = 10;
        }

        if (backgroundEffectContainer != null)
        {
            Destroy(backgroundEffectContainer.gameObject);
        }
        // At a screenshake setting of 0.25 or less no background effect exists for the level,
        // because the previous one was already destroyed.
        if (Settings.screenshake > 0.25f)
        {
            backgroundEffectContainer = Instantiate(PrefabManager.GetPrefab(Utility.ChooseRandomFromArray(backgroundContainers)));
        }
        // Bricks are cleared before either the procedural generator or bricks.txt fills the pool.
        Brick.ResetPool();

        // Defaults that stay in force for procedural levels unless Nain.GetNainsForProceduralLevel
        // changes them; other packs replace them with the level file's values.
        nainNames = "Edsger,Donald,Nick";
        nainRarity = "8,2,10";
        firstBallOfLevel = true;

        levelNames = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/" + currentLevelPackName + "/" + "levelorder.txt").Split(',');
        string loadJson;
        if (currentLevelPackName == "procedural")
        {
            // A procedural level borrows a random stored level's level.txt, and only the
            // foreground colors from it are used.
            loadJson = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/" + currentLevelPackName + "/levels/" + levelNames[UnityEngine.Random.Range(0, levelNames.Length)] + "/level.txt");
        }
        else
        {
            loadJson = File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/" + currentLevelPackName + "/levels/" + levelNames[currentLevelIndex] + "/level.txt");
        }
        // Cleared before parsing so that a level without a tutorial, and every procedural level,
        // starts with none.
        tutorial = "";
        LevelLoadData newJsonData = new LevelLoadData();
        // Overwrites a fresh LevelLoadData, so keys missing from the file keep the class defaults.
        JsonUtility.FromJsonOverwrite(loadJson, newJsonData);

        if (currentLevelPackName == "procedural")
        {
            MusicInfo.ChooseNextMusic();
            Nain.GetNainsForProceduralLevel();

            foregroundColorBG = newJsonData.foregroundColorBG;
            foregroundColorFG = newJsonData.foregroundColorFG;
        }
        else
        {
            if (newJsonData.music != "")
            {
                MusicInfo.ChooseMusic(newJsonData.music);
            }
            else
            {
                MusicInfo.ChooseNextMusic();
            }
            nainNames = newJsonData.nainNames;
            nainOdds = newJsonData.nainOdds;
            nainRarity = newJsonData.nainRarity;

            foregroundColorBG = newJsonData.foregroundColorBG;
            foregroundColorFG = newJsonData.foregroundColorFG;
            tutorial = newJsonData.tutorial;
        }
        // The start sounds come from the chosen music entry, not from the level file, and the
        // first clip returned for each name is used.
        musicString = MusicInfo.current.songName;
        paddleStartSound = MusicInfo.current.newPaddleHit;
        ballStartSound = MusicInfo.current.newBallHit;
        music = AudioManager.GetClipsFromNames(musicString, Main.allMusic)[0];
        ballStart = AudioManager.GetClipsFromNames(ballStartSound, Main.allAudioClips)[0];
        paddleStart = AudioManager.GetClipsFromNames(paddleStartSound, Main.allAudioClips)[0];

        tutorialForcePowerup = "";
        if (currentLevelPackName == "tutorial")
        {
            SecurePrefs.SetInt("tutorialStarted", 1);
            tutorialForcePowerup = "points";
            // A tutorial level whose folder name equals a powerup name in lowercase forces that
            // powerup; any other tutorial level forces "points".
            foreach (Powerup item in Powerup.templates)
            {
                if (levelNames[currentLevelIndex] == item.powerupName.ToLower())
                {
                    tutorialForcePowerup = item.powerupName.ToLower();
                }
            }
        }

        if (Foreground.activeForeground != null)
        {
            //the colors are seeded from the level name (or a random value for procedurals)
            //the random state is restored afterwards when the level has no stored background color,
            //this way the level seed and layout remains consistent AFTER we generate the level bg color
            Color32 accentDark;
            Color32 colorRGB;
            int bgHue = 5;

            //the following section gets the current randomstate
            UnityEngine.Random.State storedState = UnityEngine.Random.state;

            // The seed is the sum of character codes, so "ab" gives 97 + 98 = 195. Names with the
            // same letters in any order therefore get the same colors.
            string seedSource;
            if (currentLevelPackName == "procedural")
            {
                seedSource = UnityEngine.Random.value.ToString();
            }
            else
            {
                seedSource = levelNames[currentLevelIndex];
            }

            int seedSum = 0;
            foreach (var seedChar in seedSource)
            {
                seedSum += Convert.ToInt32(seedChar);
            }
            UnityEngine.Random.InitState(seedSum);

            colorRGB = Utility.AssignRandomColor(160, 255, 100);// let's not generate grey, so store it for a sec here so we can shuffle +
            accentDark = new Color32();//+ it back into the unused RGB space below for greyscale in some cases
            accentDark.r = colorRGB.r;
            accentDark.g = colorRGB.g;
            accentDark.b = colorRGB.b;
            // The dark accent copies the color, zeroes any channel equal to 100 and scales the
            // rest by 0.85, so 200 becomes 170.
            if (accentDark.r == 100) accentDark.r = 0;
            if (accentDark.g == 100) accentDark.g = 0;
            if (accentDark.b == 100) accentDark.b = 0;
            accentDark.r = (byte)(accentDark.r * 0.85f);
            accentDark.g = (byte)(accentDark.g * 0.85f);
            accentDark.b = (byte)(accentDark.b * 0.85f);
            accentDark.a = 255;

            // bgHue starts at 5 so the loop runs at least once. It redraws while the value lies in
            // 1 to 10, leaving 0 or 11 to 29.
            while (bgHue >= 1 && bgHue <= 10)
            {
                bgHue = UnityEngine.Random.Range(0, 30);
            }

            //this is the actual selection of the procedural properties of the foreground graphics
            Foreground.SetForeground(colorRGB, accentDark, bgHue.ToString(), UnityEngine.Random.Range(0, 4).ToString(), true);

            //restores the random state
            if (foregroundColorBG == null || foregroundColorBG == "")
            {
                // With the LevelLoadData default, this only happens when the level file sets
                // foregroundColorBG to an empty string. Otherwise the random sequence stays seeded
                // from the level name for the steps that follow.
                UnityEngine.Random.state = storedState;
            }
        }

        if (currentLevelPackName == "procedural")
        {
            ProceduralLevel.GenerateLevel();
        }
        else
        {
            // Fills the brick pool from bricks.txt; brickMax is then recomputed by Brick.GetMax,
            // replacing the value DeserializeBricks set.
            JsonHelper.DeserializeBricks(File.ReadAllText(Editor.filePath + "/" + Editor.editorDirectoryName + "/" + currentLevelPackName + "/levels/" + levelNames[currentLevelIndex] + "/bricks.txt"));

            Brick.SetSpriteMasks();
            Main.brickMax = Brick.GetMax();
            Brick.BuildCollisionArrays();
        }

        //reusable code for making the level center itself vertically
        float maxY = -20;
        // The scan starts from out-of-range extremes; with no active bricks, maxY stays -20 and
        // minY stays 20, so the shift below is skipped.
        float minY = 20;
        foreach (Brick b in Brick.pool)
        {
            if (b.gameObject.activeSelf)
            {
                if (b.transform.position.y > maxY)
                {
                    maxY = b.transform.position.y;
                }
                if (b.transform.position.y < minY)
                {
                    minY = b.transform.position.y;
                }
            }
        }
        
        // Only a layout that reaches below -1 with its top under 4.4 is moved. Every pool brick
        // moves up so the top lands at 4.4; a maxY of 3.0 gives a shift of 1.4.
        if (minY < -1 && maxY < 4.4f)
        {
            float dist = (4.4f - maxY);
            foreach (Brick b in Brick.pool)
            {
                b.SetPosition(b.transform.position.x, b.transform.position.y + dist);
            }
        }

        if (nainNames == null || nainNames == "")
        {
            Nain.GetNainsForProceduralLevel();
        }

        // nainRarity needs at least as many comma-separated entries as nainNames, since entries
        // are paired by index.
        nainNameArray = nainNames.Split(',');

        string[] nRarityArray = nainRarity.Split(',');
        int discardedNainCount = 0;


        // A name is dropped when its template's startDay to endDay window, inclusive, excludes
        // today; names with no matching template are kept.
        for (int i = 0; i < nainNameArray.Length; i++)
        {
            for (int j = 0; j < Nain.templates.Length; j++)
            {
                if (nainNameArray[i] == Nain.templates[j].nainName)
                {
                    if (Nain.templates[j].startDay > todaysDayOfYear || todaysDayOfYear > Nain.templates[j].endDay)
                    {
                        nainNameArray[i] = "";
                        nRarityArray[i] = "-1";
                        discardedNainCount++;//this keeps track of any nains that are being discarded,
                                    //so that the rarity array can be built the correct size
                        break;
                    }
                }
            }
        }

        // Trace: names A,B,C with rarity 8,2,10 and B out of season give nainRarityArray [8,10],
        // nainMaxRarity 18 and nainNameArray [A,C].
        nainRarityArray = new int[nRarityArray.Length - (discardedNainCount)];

        nainMaxRarity = 0;
        int k = 0;

        for (int i = 0; i < nRarityArray.Length; i++)
        {
            if (nainNameArray[i] != "")
            {
                nainMaxRarity += Int32.Parse(nRarityArray[i], CultureInfo.InvariantCulture);

                nainRarityArray[k] = Int32.Parse(nRarityArray[i], CultureInfo.InvariantCulture);
                k++;
            }
        }

        k = 0;
        string[] keptNainNames = new string[nainRarityArray.Length];
        for (int i = 0; i < nainNameArray.Length; i++)//new array without the nains marked for deletion
        {
            if (nainNameArray[i] != "")
            {
                keptNainNames[k] = nainNameArray[i];
                k++;
            }
        }
        nainNameArray = keptNainNames;
        
        Nain.ResetPool();
        Projectile.ResetPool();
        Powerup.ResetPool();
        Explosion.ResetPool();
        ParticleBurst.ResetPool();
        Weapon.ResetPool();

        // Procedural runs carry score and lives over from the values FinishLevel saved; if the
        // stored score does not parse, TryParse leaves 0.
        if (currentLevelPackName == "procedural")
        {
            Main.currentScore = 0;
            long.TryParse(SecurePrefs.GetString("proceduralScore", "0"),out Main.currentScore);

            Main.paddlesRemaining = SecurePrefs.GetInt("proceduralLives", Settings.extraLives);

            Main.activeGameStat.SetScore(Main.currentScore, true);
            Main.activeGameStat.ResetLives(false);
        }
        else
        {
            Main.currentScore = 0;
            Main.paddlesRemaining = Settings.extraLives;
            // An extraLives setting of 6 is turned into a practically unlimited paddle count.
            if (Main.paddlesRemaining == 6)
            {
                Main.paddlesRemaining = 1000000000;
            }
            Main.activeGameStat.SetScore(0, true);
            Main.activeGameStat.ResetLives(false);
        }
        
        Brick.StartLevel();

        // Starts the countdown: the paddle appears after 3.5 and the ball 1.5 after that. If an
        // earlier countdown is still above zero, this call does nothing.
        StartNewPaddle(0, 3.5f);

        GameUI.EndTransition();

        lostLives = 0;
        elapsedTime = 0;
        cashGained = 0;


        // These are the goals FinishLevel checks. With 40 must-clear bricks and brickMax 50, the
        // time goal is 15 + 40 + 10 * 2 = 75. Starting from a score of 0, the cash goal is 30000 +
        // 4000 = 34000, and a procedural level adds it to the carried score.
        timeForAward = 15 + Brick.activeCount + ((Main.brickMax - Brick.activeCount) * 2f);
        cashForAward = Main.currentScore + 30000 + (Brick.activeCount * 100);


        GameUI.singleton.EatBreadcrumbs(100);

    }
    /// <summary>
    /// Unlike LoadNextLevel, this also resets the paddle pool directly and loads nothing.
    /// </summary>
    public static void ResetAll ()
	{
		Brick.ResetPool ();
        Paddle.ResetPool();
        Nain.ResetPool();
        Projectile.ResetPool();
        Powerup.ResetPool();
        Explosion.ResetPool();
        ParticleBurst.ResetPool();
        Weapon.ResetPool();
    }
    public static void FinishLevel()
    {
        // The guard keeps a level's results and index advance from being applied twice before the
        // next load.
        if (HasLevelBeenCleared)
        {
            return;
        }
        HasLevelBeenCleared = true;
        if (currentLevelPackName == "procedural")
        {
            SecurePrefs.SetString("proceduralScore", Main.currentScore.ToString());
            SecurePrefs.SetInt("proceduralLives", Main.paddlesRemaining);
            // Elapsed time is truncated before it joins the running total, so 74.9 adds 74.
            SecurePrefs.SetInt("proceduralTime", SecurePrefs.GetInt("proceduralTime", 0) + (int)elapsedTime);
            int procLevels = SecurePrefs.GetInt("proceduralLevels", 0);
            procLevels++;
            SecurePrefs.SetInt("proceduralLevels", procLevels);
            Debug.Log("Procedural levels finished: " + SecurePrefs.GetInt("proceduralLevels", 0));
        }
        else
        {
            SetLevelComplete(currentLevelPackName, levelNames[currentLevelIndex]);
        }
        // Best cash is compared against a default of 0 here and stored as an int cast of the long
        // score.
        if (Main.currentScore > SecurePrefs.GetInt("levelCashHigh_" + currentLevelPackName + "_" + levelNames[currentLevelIndex], 0))
        {
            SecurePrefs.SetInt("levelCashHigh_" + currentLevelPackName + "_" + levelNames[currentLevelIndex], (int)Main.currentScore);
        }
        if (cashForAward <= Main.currentScore)
        {
            SetLevelCashGoalMet(currentLevelPackName, levelNames[currentLevelIndex]);
        }
        // The large default means the first finish of a level always records a best time.
        if (elapsedTime < SecurePrefs.GetInt("levelTimeLow_" + currentLevelPackName + "_" + levelNames[currentLevelIndex], 8675309))
        {
            SecurePrefs.SetInt("levelTimeLow_" + currentLevelPackName + "_" + levelNames[currentLevelIndex], (int)elapsedTime);
        }
        if (timeForAward >= elapsedTime)
        {
            SetLevelTimeGoalMet(currentLevelPackName, levelNames[currentLevelIndex]);
        }
        if (lostLives == 0)
        {
            SetLevelLivesGoalMet(currentLevelPackName, levelNames[currentLevelIndex]);
        }
        // Advances to the next name in levelorder.txt, wrapping to 0 after the last.
        currentLevelIndex++;

        if (currentLevelIndex >= levelNames.Length)
        {
            currentLevelIndex = 0;
        }
    }
}
