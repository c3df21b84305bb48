/*
 * Checks that starting the game shows the main menu with a Play button and no loading screen, and
 * that clicking Quit asks the application to quit within 120 frames.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void TheGameLoadsIntoTheMainMenu()
    {
        GameDriver.Start();
        string screen = GameDriver.Screen();
        Assert.Contains("menu mainMenu", screen);
        Assert.Contains("button Play", screen);
        Assert.DoesNotContain("loadingScreen", screen);
    }

    [Fact]
    public void ClickingQuitEndsTheProgram()
    {
        GameDriver.Start();
        GameDriver.Run("click Quit", "wait 120");
        Assert.True(UnityEngine.Application.quitRequested);
    }
}
