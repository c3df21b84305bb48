using System;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;

public class Foreground : MonoBehaviour {
  /// <summary>
  /// Set by Initialize, and the last instance to initialize wins. SwitchForeground and
  /// SetForeground return early when it is null, but ReturnToLevelColors, RandomizeDirections and
  /// FlipBackgroundImage dereference it directly.
  /// </summary>
  public static Foreground activeForeground;
  GameObject workingBorder;
  GameObject foregroundImage;
  GameObject foregroundShadow;
  GameObject backgroundImage;
  SpriteMask workingMask;
  Vector3 motion;
  Vector3 shadowOffset;
  Vector3 wraparound;
  float lerpStartTime = -1;
  float lerpEndTime = -1;
  string lerpImageFG;
  string lerpImageBG;
  Color32 lerpStartColorFG;
  Color32 lerpStartColorFGShadow;
  Color32 lerpEndColorFG;
  Color32 lerpEndColorFGShadow;
  Color32 lerpStartColorBG;
  Color32 lerpEndColorBG;
  Color32 lerpCurrentColorFG;
  Color32 lerpCurrentColorBG;
  Color32 lerpCurrentColorFGShadow;
  Color32 currentLevelColorFG;
  Color32 currentLevelColorBG;
  string currentLevelImageFG;
  string currentLevelImageBG;
  bool lerpShowGameWindow;
  Color32 lerpHalfwayColor;
  bool lerpHasCrossedHalf = false;

  /// <summary>Reference to initialize reference variables if needed.</summary>
  void Start() {
    if (foregroundImage == null) {
      Initialize();
    }
  }
  /// <summary>Calls SwitchForeground on the activeForeground object to return it to default values.</summary>
  public static void ReturnToLevelColors() {
    // Uses the values recorded by the last SetForeground call, always shows the game window, and
    // takes 0.35 s.
    SwitchForeground(activeForeground.currentLevelColorFG, activeForeground.currentLevelColorBG, activeForeground.currentLevelImageFG, activeForeground.currentLevelImageBG, true, 0.35f);
  }
  /// <summary>Transitions the foreground and background to the specified colors using the specified shapes and uses the specified time to complete the transition.</summary>
  /// <param name="newColorFG">The new foreground color.</param>
  /// <param name="newColorBG">The new background color.</param>
  /// <param name="shapeFG">The foreground shape.</param>
  /// <param name="shapeBG">The background shape.</param>
  /// <param name="showGameWindow">Determines weather to show the game window or not.</param>
  /// <param name="shiftDelay">The time it takes to complete the transition.</param>
  public static void SwitchForeground(Color32 newColorFG, Color32 newColorBG, string shapeFG, string shapeBG, bool showGameWindow, float shiftDelay) {
    if (activeForeground == null) {
      return;
    }
    // realtimeSinceStartup ignores Time.timeScale, so the transition still runs while the game is
    // paused.
    activeForeground.lerpStartTime = Time.realtimeSinceStartup;
    activeForeground.lerpEndTime = Time.realtimeSinceStartup + shiftDelay;
    activeForeground.lerpImageFG = shapeFG;
    activeForeground.lerpImageBG = shapeBG;
    // Starts from the colours currently shown, so a transition interrupted midway carries on from
    // there instead of jumping.
    activeForeground.lerpStartColorFG = activeForeground.lerpCurrentColorFG;
    activeForeground.lerpStartColorBG = activeForeground.lerpCurrentColorBG;
    activeForeground.lerpStartColorFGShadow = activeForeground.lerpCurrentColorFGShadow;
    activeForeground.lerpEndColorFG = newColorFG;
    activeForeground.lerpEndColorBG = newColorBG;
    // The shadow colour is derived from the background colour, not the foreground colour.
    activeForeground.lerpEndColorFGShadow = activeForeground.GetShadowColor(newColorBG);
    activeForeground.lerpShowGameWindow = showGameWindow;
    // If window visibility stays the same, the fade passes through the midpoint of the two
    // background colours. If it toggles, both layers fade through opaque black, so the sorting
    // layer and mask switch at the halfway point happens on black.
    if (showGameWindow == activeForeground.workingMask.gameObject.activeSelf) {
      activeForeground.lerpHalfwayColor = Color32.Lerp(activeForeground.lerpStartColorBG, activeForeground.lerpEndColorBG, 0.5f);
    } else {
      activeForeground.lerpHalfwayColor = new Color32(0, 0, 0, 255);
    }
    // The score display is switched at once, not at the halfway point.
    if (Main.activeGameStat != null) {
      Main.activeGameStat.gameObject.SetActive(showGameWindow);
    }
    // Cleared so LerpTransition applies the new shapes and window state once, when it crosses the
    // middle.
    activeForeground.lerpHasCrossedHalf = false;
  }
  /// <summary>Randomly flips the x value and the y value of the background image.</summary>
  public static void RandomizeDirections() {
    activeForeground.backgroundImage.GetComponent<SpriteRenderer>().flipX = UnityEngine.Random.value < 0.5f;
    activeForeground.backgroundImage.GetComponent<SpriteRenderer>().flipY = UnityEngine.Random.value < 0.5f;
  }
  // <summary>Flips the backgorund image horizontally on the x.</summary>
  /// <param name="newValue">The value to set the flip.</param>
  public static void FlipBackgroundImage(bool newValue) {
    activeForeground.backgroundImage.GetComponent<SpriteRenderer>().flipX = newValue;
  }
  /// <summary>Sets the images to the specified colors and shapes and weather to show the game window.</summary>
  /// <param name="newColorFG">The foreground color.</param>
  /// <param name="newColorBG">The background color.</param>
  /// <param name="shapeFG">The foreground shape.</param>
  /// <param name="shapeBG">The background shape.</param>
  /// <param name="showGameWindow">Determines weather to show the game window or not.</param>
  public static void SetForeground(Color32 newColorFG, Color32 newColorBG, string shapeFG, string shapeBG, bool showGameWindow) {
    if (activeForeground == null) {
      return;
    }
    // Setting both times to -1 cancels any running transition, because Update only lerps while
    // lerpEndTime is above zero.
    activeForeground.lerpEndTime = -1;
    activeForeground.lerpStartTime = -1;
    activeForeground.SetColor(newColorFG, newColorBG);
    activeForeground.SetShape(shapeFG, shapeBG);
    activeForeground.EnableGameWindow(showGameWindow);
    // Recorded for ReturnToLevelColors.
    activeForeground.currentLevelColorBG = newColorBG;
    activeForeground.currentLevelColorFG = newColorFG;
    activeForeground.currentLevelImageBG = shapeBG;
    activeForeground.currentLevelImageFG = shapeFG;
  }

  /// <summary>Initializes the foreground.</summary>
  void Initialize() {
    // These child names must exist, or Find returns null and the .gameObject access throws.
    workingBorder = transform.Find("border").gameObject;
    foregroundImage = transform.Find("fgImage").gameObject;
    backgroundImage = transform.Find("bgImage").gameObject;
    foregroundShadow = transform.Find("fgImageShadow").gameObject;
    workingMask = transform.Find("spriteMask").GetComponentInChildren<SpriteMask>();
    motion = new Vector3(0.1f, -0.1f, 0);
    shadowOffset = new Vector3(0.15f, -0.15f);
    // The full sprite size. For a sprite 10 units wide, the image drifts until x passes 10, then
    // jumps back by 10.
    wraparound = foregroundImage.GetComponent<SpriteRenderer>().sprite.bounds.extents * 2;
    activeForeground = this;
    EnableGameWindow(false);
  }
  /// <summary>Enables and disables it and it's children renderers and unhides/hides the game window in it's child borders.</summary>
  /// <param name="newValue">Determines wether to show or hide the game window.</param>
  public void EnableGameWindow(bool newValue) {
    foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) {
      if (newValue == true) {
      renderer.sortingLayerName = "sortForeground";
    } else {
      renderer.sortingLayerName = "sortUIForeground";
      }
    }
    workingMask.gameObject.SetActive(newValue);
    // Inactive children are included so border parts hidden earlier can be shown again.
    Transform[] transformChildren = GetComponentsInChildren<Transform>(true);
    foreach (Transform workingTransform in transformChildren) {
      if (workingTransform.name == "borderPart") {
        workingTransform.gameObject.SetActive(newValue);
      }
    }
  }
  /// <summary>Gets the shadow color given the specified source color.</summary>
  /// <param name= "sourceColor">The source color to use.</param>
  /// <returns>The specified shadow color.</returns>
  public Color32 GetShadowColor(Color32 sourceColor) {
    // Each channel drops to 95%, truncated: 200 becomes 190. Alpha is kept.
    sourceColor.r = (byte)(sourceColor.r * 0.95f);
    sourceColor.g = (byte)(sourceColor.g * 0.95f);
    sourceColor.b = (byte)(sourceColor.b * 0.95f);
    return sourceColor;
  }
  /// <summary>Sets the foreground and background to the specified colors and sets the shadow color using GetShadowColor.</summary>
  /// <param name="newColorFG">The new foreground color.</param>
  /// <param name="newColorBG">The new background color.</param>
  public void SetColor(Color32 newColorFG, Color32 newColorBG) {
    lerpCurrentColorFG = newColorFG;
    lerpCurrentColorBG = newColorBG;
    lerpCurrentColorFGShadow = GetShadowColor(newColorBG);
    // SetColor can run before Start, so the children are looked up on demand.
    if (foregroundImage == null) {
      Initialize();
    }
    foregroundImage.GetComponent<SpriteRenderer>().color = lerpCurrentColorFG;
    backgroundImage.GetComponent<SpriteRenderer>().color = lerpCurrentColorBG;
    foregroundShadow.GetComponent<SpriteRenderer>().color = lerpCurrentColorFGShadow;
    Transform[] transformChildren = GetComponentsInChildren<Transform>(true);
    foreach (Transform workingTransform in transformChildren) {
      if (workingTransform.name == "borderPart") {
        // Renderer.material gives each border part its own material instance.
        workingTransform.GetComponent<Renderer>().material.color = newColorBG;
      }
    }
  }
  /// <summary>Sets the foreground and background to the specified color and sets the background color to black.</summary>
  /// <param name="newColor">The new foreground color.</param>
  public void SetColor(Color32 newColor) {
    // Black background that keeps the alpha of newColor.
    Color32 newColorBG = newColor;
    newColorBG.r = 0;
    newColorBG.g = 0;
    newColorBG.b = 0;
    SetColor(newColor, newColorBG);
  }
  /// <summary>Sets the foreground sprite graphic and shadow sprite graphic to the specified shape.</summary>
  /// <param name="newShape">The new foreground shape.</param>
  public void SetShape(string newShape) {
    Utility.AssignSprite(foregroundImage, newShape, Main.allSprites, "backgroundFG");
    Utility.AssignSprite(foregroundShadow, newShape, Main.allSprites, "backgroundFG");
  }
  /// <summary>Sets the foreground and background sprites to the specified shapes.</summary>
  /// <param name="newShapeFG">The new foreground shape.</param>
  /// <param name="newShapeBG">The new background shape.</param>
  public void SetShape(string newShapeFG, string newShapeBG) {
    Utility.AssignSprite(backgroundImage, newShapeBG, Main.allSprites, "backgroundBG");
    SetShape(newShapeFG);
  }
  /// <summary>Sets the color shape and game window state to the half-way lerp amounts at half of the duration and the end lerp amounts at the other half and sets the start and end lerps to -1 when done.</summary>
  void LerpTransition() {
    // The duration is split into two halves, each remapped to 0..1. At 75% of the duration the
    // second half is at 0.5. InverseLerp clamps, so the result never exceeds 1.
    float lerpAmount = Mathf.InverseLerp(lerpStartTime, lerpEndTime, Time.realtimeSinceStartup);
    if (lerpAmount > 0.5f) {
      if (!lerpHasCrossedHalf) {
        SetShape(lerpImageFG, lerpImageBG);
        lerpHasCrossedHalf = true;
        EnableGameWindow(lerpShowGameWindow);
      }
      lerpAmount = (lerpAmount - 0.5f) * 2;
    } else {
      lerpAmount *= 2;
    }
    if (!lerpHasCrossedHalf) {
      SetColor(Color32.Lerp(lerpStartColorFG, lerpHalfwayColor, lerpAmount), Color32.Lerp(lerpStartColorBG, lerpHalfwayColor, lerpAmount));
    } else {
      SetColor(Color32.Lerp(lerpHalfwayColor, lerpEndColorFG, lerpAmount), Color32.Lerp(lerpHalfwayColor, lerpEndColorBG, lerpAmount));
      // The transition ends only when the second half reaches 1. The -1 times stop Update from
      // calling this again.
      if (lerpAmount >= 1) {
        lerpStartTime = -1f;
        lerpEndTime = -1f;
      }
    }
  }
  /// <summary>Moves the foreground across the screen, wrapping around the edges.</summary>
  void Update() {
    if (foregroundImage == null) {
      return;
    }
    if (lerpEndTime > 0) {
      LerpTransition();
    }
    // Drifts 0.1 units per second right and down, scaled by Settings.screenshake. At 0 the image
    // stops.
    foregroundImage.transform.position += motion * Time.deltaTime * Settings.screenshake;
    if (foregroundImage.transform.position.x > wraparound.x) {
      foregroundImage.transform.position = Utility.ShiftVectorX(foregroundImage.transform.position, -wraparound.x);
    } else if (foregroundImage.transform.position.x < -wraparound.x) {
      foregroundImage.transform.position = Utility.ShiftVectorX(foregroundImage.transform.position, wraparound.x);
    }
    if (foregroundImage.transform.position.y > wraparound.y) {
      foregroundImage.transform.position = Utility.ShiftVectorY(foregroundImage.transform.position, -wraparound.y);
    } else if (foregroundImage.transform.position.y < -wraparound.y) {
      foregroundImage.transform.position = Utility.ShiftVectorY(foregroundImage.transform.position, wraparound.y);
    }
    // The shadow is placed after wrapping so it jumps together with the image.
    foregroundShadow.transform.position = foregroundImage.transform.position + shadowOffset;
  }
}
