/*
 * Drives the game with text commands to GameDriver.Run (click, wait, choose, type, mouse, press,
 * release, tap), then checks three things: the files the editor writes under
 * Editor.filePath/editorfiles, the text of GameDriver.Screen(), and the active bricks in
 * Brick.pool. Each test begins with GameDriver.Start. A later Start with keepData: true restarts
 * without losing the pack made before, since the Play screen then lists it. OpenNewLevel and
 * OpenDaisy bring the editor to a level, ClickAt clicks one screen point, and PackFile and Bricks
 * read the saved pack back.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// The level editor: packs and levels made from the main menu, bricks placed with the mouse.
public class EditorTests
{
    /// <summary>
    /// The file argument may include subfolders, as in "levels/first/bricks.txt", since
    /// Path.Combine keeps the slashes inside it.
    /// </summary>
    static string PackFile(string pack, string file) => Path.Combine(Editor.filePath, "editorfiles", pack, file);

    /// <summary>
    /// Returns one entry per brick, split on '~'; tests search an entry for fragments such as
    /// "\"x\":0.75". An empty file would give one empty entry, not an empty array.
    /// </summary>
    static string[] Bricks(string pack, string level) => File.ReadAllText(PackFile(pack, "levels/" + level + "/bricks.txt")).Split('~');

    // Level editor → [Create new...] → pack → Create; choose it; create a level.
    static void OpenNewLevel(string pack, string level)
    {
        // The last entry of the pack list is "[Create new...]", as the test at 453 asserts. After
        // Create the new pack sits just before it, so the second Run chooses Length - 2.
        GameDriver.Run("click Editor", "wait 30", "choose levelPackSelect " + (Editor.ListLevelPacks().Length - 1), "click OK", "wait 30",
            "type packName " + pack, "click Create", "wait 30");
        GameDriver.Run("choose levelPackSelect " + (Editor.ListLevelPacks().Length - 2), "click OK", "wait 30",
            "type newLevelName " + level, "click NewLevel", "wait 5");
    }

    /// <summary>
    /// Index 1 of the pack list is the pack whose files the callers read as "daisy".
    /// </summary>
    static void OpenDaisy() => GameDriver.Run("click Editor", "wait 30", "choose levelPackSelect 1", "click OK", "wait 30");

    // 75 screen pixels a unit, the edit area's centre at the screen's centre.
    static void ClickAt(int x, int y) => GameDriver.Run("mouse " + x + " " + y, "press Fire", "wait 2", "release Fire", "wait 2");

    [Fact]
    public void BricksPlacedInTheEditorAreSavedAndPlayAfterARestart()
    {
        // The centre click lands at (0, 0). The click at 700 is 60 px right of the 640 centre, 60
        // / 75 = 0.8 units. The click at 420 is 0.8 units on y, matching the positions asserted
        // below.
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        ClickAt(640, 360);
        ClickAt(700, 360);
        // Brick type and inner colour are changed between placements, so only the third brick
        // should be Metal with #00FF00.
        GameDriver.Run("choose selectedBrick 2", "click innerColor", "type innerColorText 00FF00");
        ClickAt(640, 420);
        Assert.Equal(3, Bricks("mine", "first").Length);

        GameDriver.Start(keepData: true);
        GameDriver.Run("click Play", "wait 30");
        // After a restart the pack is listed with a capitalised name and a count of one level.
        Assert.Contains("button packButton(Clone) \"Mine / 1 / Full Version\"", GameDriver.Screen());

        GameDriver.Start(keepData: true);
        // Set after this Start and before Play. The earlier check at 438 ran without it.
        Purchasing.isFreeVersion = false;
        GameDriver.Run("click Play", "wait 30", "click packButton(Clone) 2", "wait 30", "click levelButton", "wait 120");
        Assert.Contains("Brick x3: (0,0) (0.8,0) (0,0.8)", GameDriver.Screen());
        Assert.Equal(new[] { "Normal #F00", "Normal #F00", "Metal #00FF00" },
            Brick.pool.Where(b => b.gameObject.activeSelf).Select(b => b.brickName + " " + b.innerColor));
    }

    [Fact]
    public void ANewPackIsListedBeforeCreateNewWithoutAnEmptyLevelAndCannotBeMadeTwice()
    {
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        // The new pack lands just before "[Create new...]", so the last two entries are checked.
        Assert.Equal(new[] { "mine", "[Create new...]" }, Editor.ListLevelPacks().Skip(Editor.ListLevelPacks().Length - 2));
        // The order file names its levels comma-separated (see 569). With one level there is no
        // comma and no empty entry.
        Assert.Equal("first", File.ReadAllText(PackFile("mine", "levelorder.txt")));

        GameDriver.Run("click Exit", "wait 120", "click Editor", "wait 30", "choose levelPackSelect " + (Editor.ListLevelPacks().Length - 1), "click OK", "wait 30",
            "type packName mine", "click Create", "wait 5");
        Assert.Contains("text errorMessage \"Level Pack already exists!\"", GameDriver.Screen());
        // xUnit's Assert.Single with an expected value requires exactly one matching entry: the
        // refused second Create added no duplicate.
        Assert.Single(Editor.ListLevelPacks(), "mine");
    }

    [Fact]
    public void EraseRemovesTheClickedBrickFromTheLevel()
    {
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        ClickAt(640, 360);
        ClickAt(700, 360);
        // After "tap e", a click removes the brick under the pointer instead of placing one.
        GameDriver.Run("tap e");
        ClickAt(640, 360);
        // Only the brick clicked at 700 remains; the file stores its x as 0.75.
        Assert.Contains("\"x\":0.75", Assert.Single(Bricks("mine", "first")));
    }

    [Fact]
    public void BricksLoadedFromTheFileCanBeErasedAndChangedAndTheLevelPlaysSo()
    {
        GameDriver.Start();
        OpenDaisy();
        // "tap e" erases the brick at (655, 592). After "tap c" with brick type 2, the click at
        // (730, 592) changes that brick rather than adding one.
        GameDriver.Run("choose levelSelect 1", "wait 5", "tap e");
        ClickAt(655, 592);
        GameDriver.Run("choose selectedBrick 2", "tap c");
        ClickAt(730, 592);
        GameDriver.Run("click Exit", "wait 120");
        Level.SetLevelComplete("daisy", "level01");
        GameDriver.Run("click Play", "wait 60", "click Daisy", "wait 60", "click levelButton 1", "wait 400");
        Assert.Contains("Brick x9", GameDriver.Screen());
        // The changed brick is found by its grid cell (1, 3) among the active pooled bricks.
        Assert.Equal("Metal", Brick.pool.Single(b => b.gameObject.activeSelf && b.x == 1 && b.y == 3).brickName);
    }

    [Fact]
    public void ANewLevelStartsEmptyAndItsBricksCanBeSelectedAndMoved()
    {
        GameDriver.Start();
        OpenDaisy();
        GameDriver.Run("type newLevelName fresh", "click NewLevel", "wait 5");
        string screen = GameDriver.Screen();
        Assert.DoesNotContain("Brick x", screen);
        // The new level is appended to the dropdown as entry 7.
        Assert.Contains("dropdown levelSelect = 7 \"fresh\"", screen);
        ClickAt(640, 360);
        GameDriver.Run("tap s");
        ClickAt(640, 360);
        GameDriver.Run("tap up", "wait 2");
        // "tap up" with the brick selected moves it from y 0 to 0.03125 in the saved file.
        Assert.Contains("\"y\":0.03125", Assert.Single(Bricks("daisy", "fresh")));
    }

    [Fact]
    public void TheSelectToolGivesANewScaleToTheSelectedBricksOnly()
    {
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        ClickAt(640, 360);
        ClickAt(700, 360);
        GameDriver.Run("tap s");
        ClickAt(640, 360);
        GameDriver.Run("type xScale 1", "wait 2");
        string[] bricks = Bricks("mine", "first");
        // The trailing comma makes the match exact, so a value such as 1.5 would not pass for 1.
        Assert.Contains("\"scaleX\":1,", bricks[0]);
        // The unselected brick keeps its scale of 0.5.
        Assert.Contains("\"scaleX\":0.5,", bricks[1]);
    }

    [Fact]
    public void ALevelSavedWhereTheDecimalMarkIsACommaKeepsItsNumbers()
    {
        GameDriver.Start();
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // de-DE writes decimals with a comma. The assertions after finally expect a dot in
            // both files, so saving must not follow the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            OpenDaisy();
            GameDriver.Run("tap e");
            ClickAt(602, 585);
            GameDriver.Run("type newLevelName fresh", "click NewLevel", "wait 5");
        }
        finally
        {
            // Restored in finally so a failure inside does not leave de-DE on the thread for later
            // tests.
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Contains("\"x\":-1.5,", Bricks("daisy", "level01")[0]);
        Assert.Contains("\"brickBoundsH\":0.25}", File.ReadAllText(PackFile("daisy", "levels/fresh/level.txt")));
    }

    [Fact]
    public void ASecondVisitToTheEditorShowsTheSavedLevelAndAnEditKeepsIt()
    {
        GameDriver.Start();
        OpenDaisy();
        GameDriver.Run("click Exit", "wait 120");
        OpenDaisy();
        // The level shows 4 bricks on the second visit, read back from what the first visit saved.
        Assert.Contains("Brick x4", GameDriver.Screen());
        ClickAt(640, 360);
        // One click at the centre makes the saved level grow from 4 to 5 entries.
        Assert.Equal(5, Bricks("daisy", "level01").Length);
    }

    [Fact]
    public void TheRectangleToolFillsTheDraggedArea()
    {
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        // After "click toolStyle", a drag from (400, 200) to (560, 300), 160 by 100 px, fills the
        // area with 30 bricks.
        GameDriver.Run("click toolStyle", "mouse 400 200", "press Fire", "wait 2", "mouse 560 300", "wait 2", "release Fire", "wait 2");
        Assert.Equal(5 * 6, Bricks("mine", "first").Length);
    }

    [Fact]
    public void ShiftingALevelMovesItInThePacksOrderButNotPastTheEnd()
    {
        GameDriver.Start();
        OpenNewLevel("mine", "first");
        // LevelUp moves the level just made, "second", ahead of "first".
        GameDriver.Run("type newLevelName second", "click NewLevel", "wait 5", "click LevelUp", "wait 5");
        Assert.Equal("second,first", File.ReadAllText(PackFile("mine", "levelorder.txt")));
        // The first LevelDown moves "second" back to the end. The second LevelDown leaves the
        // order unchanged.
        GameDriver.Run("click LevelDown", "wait 5", "click LevelDown", "wait 5");
        Assert.Equal("first,second", File.ReadAllText(PackFile("mine", "levelorder.txt")));
    }
}
