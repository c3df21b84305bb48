/*
 * Drives every menu screen through one MonoBehaviour that sits on each interactive element and
 * also holds static state shared by all of them. Initialize clones the menu canvas prefabs and
 * caches each element's components. SwitchToMenu keeps a breadcrumb history and calls ClearGUI and
 * then DrawGUI, which start per-element exit and enter slide or fade animations that each
 * element's Update advances. Input is blocked through canInteract from a menu switch until
 * CheckRemainingLerps sees every entering element finish; at that point queued modal messages run
 * and other canvases are switched off. ButtonClicked turns game actions into a numeric status that
 * is handed out after a screen-wide transition sweep, while EditorAction, the pack and level grid
 * builders, progress bars and Nain figures hang off the same per-element Update.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Each instance is one UI element of a menu canvas, and static members describe the whole menu
/// system, so most instance methods act on the active menu rather than on their own element.
/// </summary>
public class GameUI: MonoBehaviour {
  public static TMPro.TMP_FontAsset mainFont;
  public static TMPro.TMP_FontAsset emojiFont;
  public static AssetBundle bundleCoreUI;
  public static AssetBundle bundleCoreUIDesktopHorizontal;
  public static AssetBundle bundleCoreUIMobileHorizontal;
  public static AssetBundle bundleCoreUIDesktopVertical;
  public static AssetBundle bundleCoreUIMobileVertical;
  /// <summary>
  /// Set by UpdateDropdownLanguageFont and consumed by the next Update of any instance, which
  /// applies LanguageDropdownUpdate once and clears the flag, so several requests in one frame cost
  /// one pass.
  /// </summary>
  private static bool updateDropdownLanguageOnUpdate = false;
  /// <summary>
  /// Holds the last GameUI met during Initialize; static helpers route instance-only calls such as
  /// SwitchToMenu and the grid builders through it.
  /// </summary>
  public static GameUI singleton;
  public static GameObject creditsEffect;
  public static Sprite[] helpSprites;
  /// <summary>
  /// Index into helpSprites, kept within 0 to helpSprites.Length - 1 by PageThroughHelp.
  /// </summary>
  static int currentHelpPage = 0;
  static Image activeHelpImage;
  static GameUI helpPageLeft;
  static GameUI helpPageRight;
  static GameUI helpPageLink;
  static TMP_InputField licenseMenuKeyTextbox;
  static GameUI licenseMenuBuyButton;
  static GameUI licenseMenuValidateButton;
  static GameUI licenseMenuRestorePurchaseButton;
  public static TMP_Dropdown editorPackSelect;
  public static TMP_Dropdown editorLevelSelect;
  public static string editorSelectedLevelName;
  public static int editorSelectedLevelIndex;
  /// <summary>
  /// Prefab canvases assigned from outside. Initialize clones each into menuObjects at the same
  /// index, and each clone takes the prefab's name, which DrawGUI matches against.
  /// </summary>
  public static GameObject[] menuObjectGameObjects;
  static Canvas[] menuObjects;
  public static Canvas activeMenuObject;
  public static Canvas levelSelectMenu;
  public static Canvas packSelectMenu;
  public static Canvas modalMessageMenu;
  /// <summary>
  /// Canvas whose elements are still playing exit animations. The element that finds all its
  /// siblings finished either deactivates this canvas or hands it to menuObjectToDisable.
  /// </summary>
  static Canvas exitingMenuObject;
  /// <summary>
  /// Seconds left before menuObjectToDisable is switched off; -1 when idle.
  /// </summary>
  private float menuDisableTTL = -1;
  /// <summary>
  /// Animation progress for leaving and entering. Values above -5 mean running: they start at
  /// -lerpDelay, climb by lerpSpeed * 50 per unscaled second (2.5 per second at the default 0.05)
  /// and stop once past 1, when they return to the idle value -10. A lerpDelay of 0.4 therefore
  /// waits 0.16 s before moving, and the motion itself lasts 0.4 s. A delay of 5 or more never
  /// counts as running.
  /// </summary>
  private float exitLerpValue = -10.0f;
  private float enterLerpValue = -10.0f;
  private float lerpSpeed = 0.05f;
  /// <summary>
  /// Scroll target in ScrollRect normalized units (0 bottom, 1 top) for the level grid; a negative
  /// value means no auto-scroll is pending.
  /// </summary>
  private float normalizedVerticalTarget = -1;
  /// <summary>
  /// Animation kind: 'fade' changes image alpha in place, 'none' turns the animations off, and any
  /// other value slides along x.
  /// </summary>
  public string lerpStyle = "slide";
  public float maxAlphaFactor = 1;
  static string currentMenuMusic;
  /// <summary>
  /// Set when AutoScrollButtonGrid found the grid not yet laid out, so the next Update tries again.
  /// </summary>
  static bool retryAutoScroll = false;
  /// <summary>
  /// True once the player has touched or scrolled, which halts the eased auto-scroll so it does not
  /// fight manual scrolling. Any key press other than a left click clears it.
  /// </summary>
  static bool hasInteracted = false;
  /// <summary>
  /// Seconds until ActivateNain spawns a fresh Nain on this element; -1 when nothing is pending.
  /// </summary>
  private float nainDelay = -1;
  /// <summary>
  /// Name of the setting this element's slider mirrors in OnEnable. A non-empty value also makes
  /// OnEnable set any dropdown to the current language.
  /// </summary>
  public string linkedPreference = "";
  /// <summary>
  /// Target tint of the pulsing highlight used while the button named by nameForNeverClicked has no
  /// stored click flag.
  /// </summary>
  public Color glowIfNeverClicked = new Color(0, 0, 0, 0);
  public string nameForNeverClicked = "";
  /// <summary>
  /// Value at which the bar reads full; ProgressBarSetTargets overwrites it for each bar kind.
  /// </summary>
  public float progressBarFullValue = 100;
  private Color32 progressBarInnerIncompleteColorLow = new Color32(128, 128, 255, 255);
  private Color32 progressBarOuterIncompleteColorLow = new Color32(128, 128, 255, 255);
  private Color32 progressBarInnerIncompleteColorHigh = new Color32(255, 192, 0, 255);
  private Color32 progressBarOuterIncompleteColorHigh = new Color32(255, 128, 0, 255);
  private Color32 progressBarInnerCompleteColor = new Color32(255, 234, 0, 255);
  private Color32 progressBarOuterCompleteColor = new Color32(192, 234, 0, 255);
  /// <summary>
  /// Canvas waiting for menuDisableTTL to run out. This is used when a departing menu had Nain
  /// figures that need time to finish falling.
  /// </summary>
  private static Canvas menuObjectToDisable;

  private UnityEngine.RectTransform uiTransform;
  private float lerpDirection;
  /// <summary>
  /// An x of -500 marks the resting position as not yet recorded. The first DrawGUI that animates
  /// this element stores its anchored position here as the point that slides and fades return to.
  /// </summary>
  private Vector3 corePosition = new Vector3(-500, -500, -500);

  /// <summary>
  /// Shared sweep object moved across the screen between a button press and the resulting status
  /// change; Initialize recreates it.
  /// </summary>
  static GameObject transitionObject;
  static ParticleSystem transitionParticles;

  /// <summary>
  /// Components found under this element by Initialize, or null when absent. They decide which
  /// element gets keyboard focus in DrawGUI and which control SetPreference writes.
  /// </summary>
  private Slider activeSlider;
  private TMP_Dropdown activeDropdown;
  private Button activeButton;

  /// <summary>
  /// Marks an element whose first five children are alternative Nain poses; Update enables one of
  /// them according to how near the cursor is to nagNainTarget.
  /// </summary>
  public bool isNagNain;
  public GameUI nagNainTarget;
  public GameUI nagNainBadTarget;
  /// <summary>
  /// Energy widgets refresh their text once per unscaled second and hide themselves in paid builds
  /// when energy mode is on.
  /// </summary>
  public bool isEnergyTimer;
  public bool isEnergyCounter;
  private float timeSinceEnergyUpdate;
  /// <summary>
  /// All TextMeshProUGUI under this element, cached by Initialize. Entries 0 and 1 are the label
  /// slots that progress bars, energy widgets and buy buttons write to.
  /// </summary>
  private TMPro.TextMeshProUGUI[] textItems;
  private TMPro.TMP_InputField textInput;

  /// <summary>
  /// Status names whose positions line up with the action numbers ButtonClicked handles; for
  /// example, 3 is resume, 10 is skipLevel, 16 is validateLicense and 22 is openExternalHelp.
  /// </summary>
  public static string[] UIStatus = new string[] {
    "ready",
    "startNewGame",
    "StartEditor",
    "resume",
    "nextLevel",
    "continueGame",
    "quitting",
    "gameOverCountdown",
    "gameOver",
    "quitToMain",
    "skipLevel",
    "quitProgram",
    "acceptTerms",
    "resetDifficulty",
    "buyFullVersion",
    "doNotBuyFullVersion",
    "validateLicense",
    "restorePurchase",
    "quitToLevelSelect",
    "rateGame",
    "doNotBuyFullEnergy",
    "showOutOfEnergyMenu",
    "openExternalHelp"
  };

  /// <summary>
  /// Editor command names; positions 0 to 20 line up with the case numbers in EditorAction, for
  /// example 9 for colorPicker and 13 for newLevel.
  /// </summary>
  public static string[] EditorStatus = new string[] {
    "add",
    "erase",
    "select",
    "change",
    "get",
    "duplicate",
    "xScale",
    "yScale",
    "chosenBrick",
    "colorPicker",
    "choosePack",
    "newPack",
    "chooseLevel",
    "newLevel",
    "innerColor",
    "middleColor",
    "borderColor",
    "innerColorText",
    "outerColorText",
    "borderColorText",
    "chooseBrick",
    "shiftLevelUp",
    "shiftLevelDown",
    "toolStyle",
    "generateRandom"
  };

  /// <summary>
  /// Name of the current editor tool element. EditorUpdateSelection shows it in upper case and
  /// copies it to Editor.currentTool.
  /// </summary>
  public static string editorActionSelected = "Add";
  /// <summary>
  /// Colour slot that colour edits apply to: innerColor, middleColor or borderColor. Each is also
  /// the name of a button with a matching '...Text' field.
  /// </summary>
  public static string editorBrickColorSelected = "innerColor";
  /// <summary>
  /// Numeric request read by the game loop. ButtonClicked writes some values at once and others
  /// through statusAfterTransition, and ClearGUI resets it to 0.
  /// </summary>
  public static int status = 0;
  /// <summary>
  /// Action waiting for the transition sweep to reach the right edge. 0 means none, and while it is
  /// non-zero, further ButtonClicked transitions are ignored.
  /// </summary>
  static int statusAfterTransition = 0;
  /// <summary>
  /// One-shot command run at the start of the next SwitchToMenu; it is set when a modal message is
  /// shown.
  /// </summary>
  private static string postClickAction = "";
  private static readonly Vector3 exitEndX = Vector3.right * 20;
  private static readonly Vector3 enterStartX = Vector3.left * 20;
  /// <summary>
  /// Sign used for slide direction. It is -1 when moving forward, so new elements come in from the
  /// right and old ones leave to the left, and 1 when going back.
  /// </summary>
  static float menuDirection = 1;
  /// <summary>
  /// Seconds of animation still expected. LerpTTLUpdate counts it down and, once it reaches 0 while
  /// input is blocked, asks CheckRemainingLerps to check again.
  /// </summary>
  static float lerpTTL = 0;
  /// <summary>
  /// Menu history as an 8-slot array filled from index 0, with '' for empty slots. After a forward
  /// switch, the topmost non-empty slot is the menu being shown.
  /// </summary>
  static string[] breadcrumbs;
  /// <summary>
  /// Deferred target run by CheckRemainingLerps once animations finish. ShowModalMessage sets it to
  /// 'modal' when input is blocked, with the next* title, text and action fields holding its
  /// arguments.
  /// </summary>
  static string nextMenu = "";
  static string nextModalMessage = "";
  static string nextModalTitle = "";
  static string nextModalPostClickAction = "";
  /// <summary>
  /// False from a SwitchToMenu until every entering element has finished. SwitchToMenu,
  /// ButtonClicked and ShowModalMessage all refuse or defer while it is false.
  /// </summary>
  static bool canInteract = false;
  /// <summary>
  /// Title, text and action of the modal on screen, kept so RestoreModalMessage can rewrite it.
  /// </summary>
  static string modalTitleCurrentString = "";
  static string modalMessageCurrentString = "";
  static string modalCurrentPostClickAction = "";
  static float transitionSpeed = 1.0f;
  /// <summary>
  /// Element to focus on the next Update. DrawGUI and the grid builders set it so that focus moves
  /// only after the menu is built.
  /// </summary>
  static GameObject nextItemToSelect = null;
  /// <summary>
  /// Selection seen on the last frame; a change triggers AutoScrollButtonGrid.
  /// </summary>
  static GameObject lastItemSelected = null;
  /// <summary>
  /// Menu drawn when going back with an empty history. SetRootMenu changes it and clears the
  /// history.
  /// </summary>
  static string rootMenu = "mainMenu";

  /// <summary>
  /// The six background tables here are parallel: entry i of each belongs to
  /// menuBackgroundNames[i], and DrawGUI passes all six entries to Foreground.SwitchForeground. Any
  /// insertion must be made at the same position in every table.
  /// </summary>
  private static readonly string[] backgroundFGImage = new string[] {
 "8", // statsMenu
 "9", // tutorial
 "9", // tutorial
 "2", // difficultyOptions
 "8", // levelClearMenu
 "7", // gameOverMenu
 "10", // buyFullVersionMenu
 "13", // outOfEnergyMenu
 "9", // helpSystem
 "1", // mainMenu
 "3", // mainOptions
 "3", // pauseOptions
 "4", // audioOptions
 "5", // accessibilityOptions
 "6", // pauseMenu
 "1", // levelSelectMenu
};
  private static readonly string[] backgroundBGImage = new string[] {
 "0",
 "0",
 "0",
 "0",
 "0",
 "0",
 "0",
 "0",
 "0",
 "3",
 "0",
 "0",
 "0",
 "0",
 "0",
 "0",
};
  private static readonly float[] backgroundSwitchSpeed = new float[] {
 0.35f, // statsMenu
 0.35f, // tutorial
 0.35f, // tutorial
 0.35f, // difficultyOptions
 0.35f, // levelClearMenu
 0.35f, // gameOverMenu
 0.35f, // buyFullVersionMenu
 0.35f, // outOfEnergyMenu
 0.35f, // helpSystem
 0.35f, // mainMenu
 0.35f, // mainOptions
 0.35f, // pauseOptions
 0.35f, // audioOptions
 0.35f, // accessibilityOptions
 0.2f,  // pauseMenu
 0.35f, // levelSelectMenu
};
  private static readonly bool[] showGameWindow = new bool[] {
 false, // statsMenu
 false, // tutorial
 false, // tutorial
 false, // difficultyOptions
 true, // levelClearMenu
 true, // gameOverMenu
 false, // buyFullVersionMenu
 false, // outOfEnergyMenu
 false, // helpSystem
 false, // mainMenu
 false, // mainOptions
 false, // pauseOptions
 false, // audioOptions
 false, // accessibilityOptions
 true,  // pauseMenu
 false, // levelSelectMenu
};
  private static readonly Color32[] backgroundFGColors = new Color32[] {
 new Color32(194, 194, 0, 255), // statsMenu
 new Color32(220, 220, 220, 255), // tutorial
 new Color32(220, 220, 220, 255), // tutorial
 new Color32(198, 94, 160, 255), // difficultyOptions
 new Color32(194, 194, 0, 255), // levelClearMenu
 new Color32(76, 97, 133, 255), // gameOverMenu
 new Color32(175, 178, 209, 255), // buyFullVersionMenu
 new Color32(175, 178, 209, 255), // outOfEnergyMenu
 new Color32(220, 220, 220, 255), // helpSystem
 new Color32(218, 204, 251, 255), // mainMenu
 new Color32(175, 178, 209, 255), // mainOptions
 new Color32(175, 178, 209, 255), // pauseOptions
 new Color32(182, 172, 229, 255), // audioOptions
 new Color32(229, 224, 172, 255), // accessibilityOptions
 new Color32(175, 175, 175, 255),  // pauseMenu
 new Color32(150, 255, 150, 255), // levelSelectMenu
};
  private static readonly Color32[] backgroundBGColors = new Color32[] {
 new Color32(255, 255, 127, 255), // statsMenu
 new Color32(255, 255, 255, 255), // tutorial
 new Color32(255, 255, 255, 255), // tutorial
 new Color32(255, 160, 220, 255), // difficultyOptions
 new Color32(255, 255, 127, 255), // levelClearMenu
 new Color32(65, 75, 93, 255), // gameOverMenu
 new Color32(122, 125, 161, 255), // buyFullVersionMenu
 new Color32(122, 125, 161, 255), // outOfEnergyMenu
 new Color32(255, 255, 255, 255), // helpSystem
 new Color32(140, 127, 169, 255), // mainMenu
 new Color32(122, 125, 161, 255), // mainOptions
 new Color32(122, 125, 161, 255), // pauseOptions
 new Color32(140, 135, 163, 255), // audioOptions
 new Color32(177, 175, 149, 255), // accessibilityOptions
 new Color32(130, 130, 130, 255), // pauseMenu
 new Color32(50, 100, 50, 255), // levelSelectMenu
};
  /// <summary>
  /// Lookup keys for the tables above; a menu not listed keeps whatever foreground was already
  /// showing.
  /// </summary>
  private static readonly string[] menuBackgroundNames = new string[] {
 "statsMenu",
 "tutorial1",
 "tutorialCannons",
 "difficultyOptions",
 "levelClearMenu",
 "gameOverMenu",
 "buyFullVersionMenu",
 "outOfEnergyMenu",
 "helpSystem",
 "mainMenu",
 "mainOptions",
 "pauseOptions",
 "audioOptions",
 "accessibilityOptions",
 "pauseMenu",
 "levelSelectMenu",
};

  /// <summary>
  /// Defers the font refresh to the next Update, which runs it once for all requests.
  /// </summary>
  public void UpdateDropdownLanguageFont() {
    updateDropdownLanguageOnUpdate = true;
  }

  /// <summary>
  /// Finds the first element named currentLanguage in the active menu and gives each of its labels
  /// the font of the language that label names, so each language option renders in its own script.
  /// Requires an active menu.
  /// </summary>
  static void LanguageDropdownUpdate() {
    foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gameUI.name == "currentLanguage") {
        foreach (TMPro.TMP_Text tmp in gameUI.GetComponentsInChildren<TMPro.TMP_Text>()) {
          tmp.font = Settings.GetCurrentLanguageFontByLanguageName(tmp.text);
        }
        return;
      }
    }
  }
  
  private void Update() {
    // Step machine for the title easter egg started by Egg. Steps 5 down to 1 each fire when
    // eggTimer drops below 0 and then reset the timer. Step 5 breaks the chunk with smoke,
    // confetti and a sound and holds for 2 s; 4 blinks for 0.1 s; 3 opens the eyes for 0.3 s; 2
    // blinks again; and 1 leaves the eyes open and ends at progress 0. The element needs children
    // named unbrokenChunk, nainPeek and nainPeekBlink.
    if (eggProgress > 0) {
      if (eggTimer < 0) {
        switch (eggProgress) {
          case 5:
            eggProgress--;
            transform.Find("unbrokenChunk").gameObject.SetActive(false);
            transform.Find("nainPeek").gameObject.SetActive(true);
            transform.Find("nainPeekBlink").gameObject.SetActive(false);
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smokeUI, transform.Find("unbrokenChunk"), 30, 2);
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.confettiUI, transform.Find("unbrokenChunk"), 160, 2);
            AudioManager.Play("normalBrickSounds_01");
            eggTimer = 2.0f;
            break;
          case 4:
            eggProgress--;
            transform.Find("unbrokenChunk").gameObject.SetActive(false);
            transform.Find("nainPeek").gameObject.SetActive(false);
            transform.Find("nainPeekBlink").gameObject.SetActive(true);
            AudioManager.Play("blinkSound");
            eggTimer = 0.1f;
            break;
          case 3:
            eggProgress--;
            transform.Find("unbrokenChunk").gameObject.SetActive(false);
            transform.Find("nainPeek").gameObject.SetActive(true);
            transform.Find("nainPeekBlink").gameObject.SetActive(false);
            eggTimer = 0.3f;
            break;
          case 2:
            eggProgress--;
            transform.Find("unbrokenChunk").gameObject.SetActive(false);
            transform.Find("nainPeek").gameObject.SetActive(false);
            transform.Find("nainPeekBlink").gameObject.SetActive(true);
            AudioManager.Play("blinkSound");
            eggTimer = 0.1f;
            break;
          case 1:
            eggProgress--;
            transform.Find("unbrokenChunk").gameObject.SetActive(false);
            transform.Find("nainPeek").gameObject.SetActive(true);
            transform.Find("nainPeekBlink").gameObject.SetActive(false);
            eggTimer = -1;
            break;
          case 0:
            eggTimer = -1.0f;
            break;
        }
      }
      else
        eggTimer -= Time.deltaTime;
    }

    if (updateDropdownLanguageOnUpdate) {
      LanguageDropdownUpdate();
      updateDropdownLanguageOnUpdate = false;
    }

    // if "nameForNever", flash the button if it hasn't been clicked yet
    if (nameForNeverClicked != "") {
      // Pulses over a 4-second cycle: the first 2 s ease white toward the glow colour and the next
      // 2 s ease back, using t = (time mod 2) / 2. At 5.5 s, 5.5 mod 4 = 1.5 selects the first
      // half and t = 0.75. The stored flag is set by ButtonClicked, or by SwitchToMenu with the
      // same name, after which the button stays white.
      Image buttonImage = GetComponentInChildren<Image>();
      Color origColor = new Color(1, 1, 1);
      Color newColor = glowIfNeverClicked;
      if (SecurePrefs.GetInt("buttonClicked_" + nameForNeverClicked, 0) == 0)
      {
        if (Main.timeSinceStartup % 4 < 2)
        {
          buttonImage.color = Color.Lerp(origColor, newColor, (Main.timeSinceStartup % 2) / 2);
          foreach (TMPro.TextMeshProUGUI tmpReal in textItems) 
          {
            tmpReal.color = Color.Lerp(origColor, newColor, (Main.timeSinceStartup % 2) / 2);
          }
        }
        else
        {
          buttonImage.color = Color.Lerp(newColor, origColor, (Main.timeSinceStartup % 2) / 2);
          foreach (TMPro.TextMeshProUGUI tmpReal in textItems) 
          {
            tmpReal.color = Color.Lerp(newColor, origColor, (Main.timeSinceStartup % 2) / 2);
          }
        }
      }
      else 
      {
        buttonImage.color = origColor;
        foreach (TMPro.TextMeshProUGUI tmpReal in textItems) 
        {
          tmpReal.color = origColor;
        }
      }
    }

    // In a paid build with energy mode on, the counter deactivates itself and resets its
    // animations to idle, so CheckRemainingLerps does not wait on it.
    if (isEnergyCounter) {
      if (!Purchasing.isFreeVersion && Purchasing.purchasingModeLevelEnergy) {
        gameObject.SetActive(false);
        enterLerpValue = -10;
        exitLerpValue = -10;
        return;
      }

      // Counts down in unscaled seconds and refreshes once per second. DrawGUI sets it to -1 so
      // the first frame updates at once, and adding 1 instead of resetting keeps the cadence even
      // after a long frame.
      timeSinceEnergyUpdate -= Time.unscaledDeltaTime;
      if (timeSinceEnergyUpdate <= 0) {
        timeSinceEnergyUpdate += 1;
        Main.LevelEnergyRefresh();
        textItems[0].text = "⚡" + Main.levelEnergyRemaining;
      }
    }

    if (isEnergyTimer) {
      if (!Purchasing.isFreeVersion && Purchasing.purchasingModeLevelEnergy) {
        gameObject.SetActive(false);
        enterLerpValue = -10;
        exitLerpValue = -10;
        return;
      }
      
      timeSinceEnergyUpdate -= Time.unscaledDeltaTime;
      if (timeSinceEnergyUpdate <= 0) {
        timeSinceEnergyUpdate += 1;
        // Shows the minutes and seconds of the absolute time left, so 125 s appears as 02:05. The
        // label is blanked when energy is already full.
        System.TimeSpan ts = Main.TimeUntilLevelEnergyRefresh();
        textItems[0].text = string.Format("{0:D2}:{1:D2}", ts.Duration().Minutes, ts.Duration().Seconds);

        if (Main.levelEnergyRemaining == Main.levelEnergyMax) {
          textItems[0].text = "";
        }
      }
    }
    
    // Touches or wheel movement mean the player is scrolling by hand, which stops the eased
    // auto-scroll. A key press that is not a left click re-enables it for keyboard and gamepad
    // navigation.
    if (Input.touchCount > 0 || Input.mouseScrollDelta.magnitude != 0)
      hasInteracted = true;
    if (Input.anyKeyDown && !Input.GetMouseButtonDown(0))
      hasInteracted = false;

    // need to do this a few frames in, otherwise levelSelect menu might still be loading levels
    if (retryAutoScroll) {
      retryAutoScroll = false;
      AutoScrollButtonGrid();
    }

    // Chooses which of the five pose children to show from where the cursor sits relative to the
    // top edge of nagNainTarget, in world units. At or below the top edge it shows pose 4 if the
    // cursor is right of the target, and otherwise pose 2 or 3 on alternating 10 ms slices of the
    // clock. Up to 1.5 above shows pose 2, up to 3 above shows pose 1, and higher shows pose 0; a
    // cursor 2 units above the edge shows pose 1. Runs only while this element is not animating.
    if (isNagNain && enterLerpValue < -5 && exitLerpValue < -5) {
      int nainToEnable = 0;
      Vector3[] targetCorners = new Vector3[4];
      nagNainTarget.GetComponent<RectTransform>().GetWorldCorners(targetCorners);
      Vector3 cursor = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      cursor.z = 0;
      float targetMaxY = nagNainTarget.GetComponent<RectTransform>().TransformPoint(nagNainTarget.GetComponent<RectTransform>().rect.max).y;
      float targetMaxX = nagNainTarget.GetComponent<RectTransform>().TransformPoint(nagNainTarget.GetComponent<RectTransform>().rect.max).x;

      if (cursor.y - 0 <= targetMaxY) { // for "topLeft" pivot, no offset needed
        if (cursor.x > targetMaxX) {
          nainToEnable = 4;
        } else {
          if ((DateTime.Now.Millisecond % 20) < 10)
            nainToEnable = 2;
          else
            nainToEnable = 3;
        }
      }  else if (cursor.y - 1.5f <= targetMaxY) {  //within 12
        nainToEnable = 2;
      } else
        if (cursor.y - 3 <= targetMaxY) {  //within 24
        nainToEnable = 1;
      } else {
        nainToEnable = 0;
      }

      // Exactly one of children 0 to 4 stays active, so the element must have at least five
      // children.
      for (int i = 0; i <= 4; i++) {
        if (i == nainToEnable) 
          gameObject.transform.GetChild(i).gameObject.SetActive(true);
        else
          gameObject.transform.GetChild(i).gameObject.SetActive(false);
      }
    }

    // Progress bar animation. Any exception, such as a menu without a HorizontalLayoutGroup, skips
    // the rest of this frame's bar work.
    if (isProgressBar) {
      try {
        LayoutRebuilder.ForceRebuildLayoutImmediate(activeMenuObject.GetComponentInChildren<HorizontalLayoutGroup>().transform as RectTransform);

        // Starbursts rotate at fixed rates while shown. The full badge first grows by
        // progressBarFullScaleDelta each frame, with the factor decaying as f * 0.96 - 0.001 from
        // 1.15 (1.15, 1.103, 1.058, ...). Once the factor is at or below 1, the badge shrinks 1%
        // per frame until it is within 0.0001 of the recorded starting scale, where it snaps back
        // and the delta becomes -1.
        if (progressBarStarburstBack.gameObject.activeSelf) {
          progressBarStarburstBack.transform.Rotate(0, 0, Time.deltaTime * 5.3f);
          progressBarStarburstFront.transform.Rotate(0, 0, -Time.deltaTime * 13.1f);
          if (progressBarFullScaleDelta > 1) {
            progressBarFullImage.gameObject.transform.localScale = progressBarFullImage.gameObject.transform.localScale * progressBarFullScaleDelta;
            progressBarFullScaleDelta = progressBarFullScaleDelta * 0.96f - 0.001f;
          } else if (progressBarFullScaleDelta > 0) {
            progressBarFullImage.gameObject.transform.localScale = progressBarFullImage.gameObject.transform.localScale * 0.99f;
            if (progressBarFullImage.gameObject.transform.localScale.x - progressBarStartingScale < 0.0001) {
              progressBarFullScaleDelta = -1;
              progressBarFullImage.gameObject.transform.localScale = new Vector2(progressBarStartingScale, progressBarStartingScale);
            }
          }
        }

        // During the start delay the bar shows its starting value; afterwards it eases toward the
        // target.
        if (progressBarStartDelay >= 0) {
          ProgressBarSetText();
          ProgressBarSetBar();
          
          progressBarStartDelay -= Time.deltaTime;
          if (progressBarStartDelay <= 0) {
            progressBarStartDelay = -1;
          }
        } else if (!Utility.FloatEqual(progressBarCurrentValue, progressBarTargetValue)) {
          // Each frame adds 8% of the remaining gap, capped at target/80. With a target of 800
          // starting from 0, the step is min(64, 10) = 10, so the bar rises linearly at first and
          // slows once the gap falls under 125. A negative gap adds nothing, and any overshoot is
          // clamped to the target.
          progressBarCurrentValue +=
            Mathf.Clamp((progressBarTargetValue - progressBarCurrentValue) * 0.08f, 0, progressBarTargetValue / 80);
          if (progressBarCurrentValue > progressBarTargetValue)
          {
            progressBarCurrentValue = progressBarTargetValue;
          }
          ProgressBarSetBar();
          ProgressBarSetText();
        }
      } catch (Exception) {
        // meh
      }
    }

    // Button lock countdown started by DrawGUI. The label shows the remaining whole seconds
    // rounded up, so 2.3 s shows 3. Once the value is below 0, the button is made interactable,
    // the normal label is restored and the value parks at -1, which the -0.5 check treats as idle.
    if (currentActivateCountdown > -0.5f) {
      currentActivateCountdown -= Time.unscaledDeltaTime;
      UpdateTranslation(Mathf.CeilToInt(currentActivateCountdown).ToString());
      if (currentActivateCountdown < 0) {
        if(gameObject.GetComponent<Button>() != null) 
        {
          gameObject.GetComponent<Button>().interactable = true;
        }
        UpdateTranslation();
        currentActivateCountdown = -1;
      }
    }

    // Eases the level grid's scroll position 15% of the way to the target each frame and snaps
    // when within 0.001; the exception guard covers a menu still being built. Applied only while
    // levelSelectMenu is active and the player has not scrolled by hand.
    if (normalizedVerticalTarget >= 0 && !hasInteracted) {
      try {
        if (activeMenuObject.name == "levelSelectMenu") {
          float scrollPosition = activeMenuObject.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition;
          if (Mathf.Abs(scrollPosition - normalizedVerticalTarget) < 0.001f) {
            scrollPosition = normalizedVerticalTarget;
            normalizedVerticalTarget = -1;
          } else {
            scrollPosition += 0.15f * (normalizedVerticalTarget - scrollPosition);
          }
          activeMenuObject.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = scrollPosition;
        }
      } catch (Exception) {
        // not finished building yet? it's fine.
      }
    }
      

    // Keeps something focused for keyboard and gamepad: if nothing is selected, the first button
    // of the active menu is chosen.
    if (EventSystem.current.currentSelectedGameObject == null && activeMenuObject != null) {
      try {
        EventSystem.current.SetSelectedGameObject(activeMenuObject.GetComponentInChildren<Button>().gameObject);
      } catch (Exception) {
        // not finished building yet? it's fine.
      }
    }
    // A selection change cancels any pending nextItemToSelect and recentres the grid on the new
    // selection.
    if (lastItemSelected != EventSystem.current.currentSelectedGameObject) {
      lastItemSelected = EventSystem.current.currentSelectedGameObject;
      nextItemToSelect = null;
      AutoScrollButtonGrid();
    }

    // Focus requested by DrawGUI or a grid builder is applied here one frame later. When the
    // element wraps a slider, the slider itself is selected so arrow keys change its value.
    if (nextItemToSelect != null) {
      EventSystem.current.SetSelectedGameObject(nextItemToSelect);
      if (nextItemToSelect.GetComponentInChildren<GameUI>().activeSlider != null) {
        EventSystem.current.SetSelectedGameObject(nextItemToSelect.GetComponentInChildren<GameUI>().activeSlider.gameObject);
        nextItemToSelect.GetComponentInChildren<GameUI>().activeSlider.Select();
      }
      nextItemToSelect = null;
    }

    // Exit animation. A fade sets alpha to 1 - progress, limited to maxAlphaFactor, while a slide
    // eases x from the resting point toward 2000 units in lerpDirection. Reaching 1 parks the
    // value at -10 and asks CheckRemainingLerps whether input can resume.
    if (exitLerpValue > -5 && lerpStyle != "none") {
      exitLerpValue = exitLerpValue + (lerpSpeed * Time.unscaledDeltaTime * 50);
      switch (lerpStyle) {
        case "fade":
          Image fadeMe = GetComponentInChildren<Image>();
          if (fadeMe != null) {
            Color newColor = fadeMe.color;
            newColor.a =
              Mathf.Clamp(1 - exitLerpValue, 0, maxAlphaFactor);
            fadeMe.color = newColor;
          }
          uiTransform.anchoredPosition = corePosition;
          break;
        default:
          uiTransform.anchoredPosition = Utility.SetVectorX(uiTransform.anchoredPosition, EasingFunction.EaseInOutCubic(corePosition.x, corePosition.x + 2000 * lerpDirection, Mathf.Clamp01(exitLerpValue)));
          break;
      }
      if (exitLerpValue > 1 && lerpStyle != "none") {
        exitLerpValue = -10;
        CheckRemainingLerps();
      }
      // A Nain still standing on a departing element is knocked off.
      if (itemNain != null && !itemNain.isFalling) {
        itemNain.SmackedByObject();
      }
      // BIG IDEA: check if all sibling gameUI objects are done exiting
      if (exitingMenuObject != null) {
        // The exiting canvas is switched off only when every one of its elements has finished; the
        // return leaves Update for this frame while any sibling is still moving. A canvas that had
        // Nain figures is kept alive 3 more seconds so they can finish falling.
        bool hasTallNain = false;
        foreach(GameUI gameUI in exitingMenuObject.gameObject.GetComponentsInChildren<GameUI>()) {
          if (gameUI.exitLerpValue > -5)
            return;
          if (gameUI.itemNain != null)
            hasTallNain = true;
        }

        if (hasTallNain) {
          menuDisableTTL = 3.0f;
          menuObjectToDisable = exitingMenuObject;
          exitingMenuObject = null;
        } else {
          exitingMenuObject.gameObject.SetActive(false);
          exitingMenuObject = null;
        }
      }
    }

    // Delayed switch-off for such a canvas; it is skipped if the player has returned to that menu
    // in the meantime.
    if (menuDisableTTL > 0 && menuObjectToDisable != null) {
      menuDisableTTL -= Time.deltaTime;
      if (menuDisableTTL < 0) {
        menuDisableTTL = -1;
        if (menuObjectToDisable != activeMenuObject)
          menuObjectToDisable.gameObject.SetActive(false);
      }
    }

    // enter lerp
    if (enterLerpValue > -5 && lerpStyle != "none") {
      // The enter animation mirrors the exit: a fade raises alpha, and a slide eases from 2000
      // units opposite lerpDirection to the resting point. On completion the element's music
      // starts unless it is already playing, and CheckRemainingLerps is asked whether input can
      // resume.
      enterLerpValue = enterLerpValue + (lerpSpeed * Time.unscaledDeltaTime * 50);
      switch (lerpStyle) {
        case "fade":
          Image fadeMe = GetComponentInChildren<Image>();
          if (fadeMe != null) {
            Color newColor = fadeMe.color;
            newColor.a =
              Mathf.Clamp(enterLerpValue, 0, maxAlphaFactor);
            fadeMe.color = newColor;
          }
          uiTransform.anchoredPosition = corePosition;
          break;
        default:
          uiTransform.anchoredPosition = Utility.SetVectorX(uiTransform.anchoredPosition, EasingFunction.EaseInOutCubic(corePosition.x - 2000 * lerpDirection, corePosition.x, Mathf.Clamp01(enterLerpValue)));
          break;
      }
      if (enterLerpValue >= 1 && lerpStyle != "none") {
        if (musicToPlay != "" && musicToPlay != currentMenuMusic) {
          AudioManager.PlayMusic(musicToPlay);
          currentMenuMusic = musicToPlay;
        }
        enterLerpValue = -10;
        CheckRemainingLerps();
      }
    }

    // Keyboard scrolling of an open dropdown; four children means the item list is showing.
    // TMP_Dropdown names its items 'Item N: text', so N is parsed from the selected item's name,
    // and the list is offset by (N - 2) * 30 pixels to keep the hovered item about two rows from
    // the top; item 5 gives 90. Any parse failure scrolls to the top.
    if (activeDropdown != null) {
      if (activeDropdown.transform.childCount == 4 && Input.anyKey && !Input.GetMouseButton(0) && Input.touchCount == 0) {
        float hoveredIndex;

        // scroll to match hovered element
        RectTransform list = activeDropdown.transform.GetChild(3).GetChild(0).GetChild(0).GetComponent<RectTransform>();       // dropdownItemList
        float itemHeight = activeDropdown.transform.GetChild(3).GetComponent<RectTransform>().rect.height; // dropdownItemTemplate
        try {
          hoveredIndex = float.Parse(EventSystem.current.currentSelectedGameObject.name.Split(' ')[1].Split(':')[0]);
        } catch(Exception) {
          hoveredIndex = 0;
        }
        list.anchoredPosition = new Vector2(list.anchoredPosition.x, (hoveredIndex-2) * 30);
      }
    }
    
    // The remaining steps only concern elements that carry a Nain.
    if (itemNain == null) {
      return;
    }
    // When the pending delay elapses, a new Nain replaces the old one. A falling Nain with no
    // pending delay schedules the next one 4 to 6 seconds out.
    if (nainDelay > 0) {
      nainDelay -= Time.deltaTime;
      if (nainDelay <= 0) {
        ActivateNain();
        nainDelay = -1;
      }
    }
    if (itemNain.isFalling && nainDelay < 0) {
      nainDelay = UnityEngine.Random.Range(4f, 6f);
    }
  }

  /// <summary>
  /// Called from outside with elapsed time. When the expected animation time is used up and input
  /// is still blocked, it asks CheckRemainingLerps to check again.
  /// </summary>
  public void LerpTTLUpdate(float timeFactor) {
    lerpTTL -= timeFactor;
    if (lerpTTL <= 0 && !canInteract) {
      CheckRemainingLerps();
    }
  }

  /* called after every incremental UI update */
  private void CheckRemainingLerps() {
    // Input resumes only when no element of the active menu is still entering. Energy widgets in
    // non-free builds are ignored because they hide themselves, and with no active menu the check
    // counts as done.
    bool done = true;
    if (activeMenuObject == null) {
      done = true;
    } else {
      foreach (GameUI g in activeMenuObject.GetComponentsInChildren<GameUI>()) {
        if ((g.isEnergyCounter || g.isEnergyTimer) && !Purchasing.isFreeVersion)
          continue;

        if (g.enterLerpValue > -5) {
          done = false;
        }
      }
    }
    if (done) {
      canInteract = true;
      // A queued modal or menu runs now that input is open again.
      if (nextMenu != "") {
        if (nextMenu == "modal") {
          ShowModalMessage(nextModalTitle, nextModalMessage, nextModalPostClickAction);
        } else {
          Debug.Log("AUTO-SWITCH TO NEXT MENU '" + nextMenu + " ("+activeMenuObject.name+")");
          string nextMenuTemp = nextMenu;
          nextMenu = "";
          SwitchToMenu(nextMenuTemp);
        }
      }

      // no matter what, turn off the other menus after things have unfolded
      foreach (Canvas menuCanvas in menuObjects) {
        // Every other canvas is switched off. mainMenu is spared while the history holds at most
        // one entry (slot 1 empty), so it can stay behind the first submenu.
        if (menuCanvas != activeMenuObject) {
          if (menuCanvas.gameObject.name != "mainMenu") {
            menuCanvas.gameObject.SetActive(false);
          } else if (breadcrumbs[1] != "") {
            menuCanvas.gameObject.SetActive(false);
          }
        }
      }
    }
  }

  /// <summary>
  /// A disabled element ends its Nain at once.
  /// </summary>
  private void OnDisable() {
    if (itemNain != null) {
      itemNain.EndNain(0f);
    }
  }

  /// <summary>
  /// On each enable, a slider linked to a setting is reloaded from Settings, any dropdown other
  /// than selectedBrick is set to the current language index, and the labels are retranslated.
  /// </summary>
  private void OnEnable() {
    if (linkedPreference != "") {
      if (activeSlider != null)
        activeSlider.value = Settings.GetParameterFloat(linkedPreference);
      if (activeDropdown != null && name != "selectedBrick") {
        activeDropdown.value = Settings.currentLanguage;
        activeDropdown.RefreshShownValue();
      }
    }
    UpdateTranslation();
  }

  private void UpdateTranslation() {
    UpdateTranslation("");
  }
  /// <summary>
  /// Translation source in order of priority: a forced text (used by the countdown), then the fixed
  /// startingText, and otherwise whatever the label currently shows.
  /// </summary>
  private void UpdateTranslation(string forceText) {
    if (textItems != null) {
      for (int i = 0; i < textItems.Length; i++) {
        if (forceText != "")
          textItems[i].text = Settings.GetTranslation(forceText);
        else if (startingText == "")
          textItems[i].text = Settings.GetTranslation(textItems[i].text);
        else
          textItems[i].text = Settings.GetTranslation(startingText);
      }
    }
  }
  
  /// <summary>
  /// Translation key used instead of the label's current text when non-empty.
  /// </summary>
  public string startingText = "";

  public string nainBehavior = "";
  public string nainBehaviorSelect = "";
  /// <summary>
  /// Nain owned by this element; it is created in Initialize and replaced in ActivateNain.
  /// </summary>
  private Nain itemNain;
  float nainScale;
  Vector3[] worldCorners;
  /// <summary>
  /// True when Initialize found a Nain under this element; ActivateNain does nothing otherwise.
  /// </summary>
  bool hasNain = false;
  
  /// <summary>
  /// Entry and exit start delay in animation units (2.5 per second at default speed). ClearGUI and
  /// DrawGUI also stretch lerpTTL to at least the delay plus 0.5, up to 10.
  /// </summary>
  public float lerpDelay = 0;

  /// <summary>
  /// Music started when this element finishes entering.
  /// </summary>
  public string musicToPlay = "";

  /// <summary>
  /// Seconds the button stays locked when its menu is drawn; zero or less means no lock. Elements
  /// using it need a Button component.
  /// </summary>
  public float activateCountdown = -1;
  private float currentActivateCountdown = -1;

  /// <summary>
  /// Skipped while the element is leaving or has no Nain. The old Nain is destroyed, and a new one
  /// from template 0 is put on the UI sorting layer and layer, scaled by 2, placed on the element's
  /// current world corners and started with nainBehavior.
  /// </summary>
  private void ActivateNain() {
    if (exitLerpValue > -5)
      return;
    if (!hasNain)
      return;

    if (itemNain != null) {
      nainScale = itemNain.scale;
      Destroy(itemNain.gameObject);
    }

    itemNain = Instantiate(PrefabManager.GetPrefab<Nain>("Nain"), new Vector3(0, -20, 0), Quaternion.identity);
    itemNain.InstantiateGameObject();
    itemNain.CloneFromTemplate(Nain.templates[0]);
    itemNain.gameObject.SetActive(true);
    itemNain.StartNain();
    itemNain.canClick = true;
    itemNain.SetAllSortingLayers("sortUINains");
    itemNain.SetAllLayers("UINainLayer");
    itemNain.Rescale(2);

    worldCorners = new Vector3[4];
    GetComponent<RectTransform>().GetWorldCorners(worldCorners);
    Debug.Log("world corners for nain on object '" + name + "': " + Utility.DebugArray(worldCorners));
    itemNain.PutOnTopOf(worldCorners);
    itemNain.Animate(nainBehavior);
  }

  /// <summary>
  /// Deactivates each currently active GameUI object in every menu canvas; already inactive ones
  /// are not found by GetComponentsInChildren. Requires Initialize to have filled menuObjects.
  /// </summary>
  public static void DisableAllMenuItems() {
    for (int m = 0; m < menuObjectGameObjects.Length; m++) {
      foreach (GameUI gui in menuObjects[m].GetComponentsInChildren<GameUI>()) {
        gui.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Reapplies fonts on the active menu: labels using the emoji font keep it, and every other label
  /// gets the current language font.
  /// </summary>
  public static void SetFonts() {
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      foreach (TMPro.TextMeshProUGUI tmpReal in gui.textItems) {
        Debug.Log("current font name: " + tmpReal.font.name);
        if (tmpReal.font.name == "NotoEmoji-Regular SDF") {
          Debug.Log("EMOJI FONT!");
          tmpReal.font = emojiFont;
        }
        else 
          tmpReal.font = Settings.GetCurrentLanguageFont();
      }
    }
  }

  public static void Initialize() {
    Initialize(false);
  }
  /// <summary>
  /// Rebuilds all menus from the prefabs. Without retainStatus the eight-slot history is cleared;
  /// with it the history survives, so the same path can be redrawn.
  /// </summary>
  public static void Initialize(bool retainStatus) {
    if (!retainStatus) {
      breadcrumbs = new string[8];
      for (int b = 0; b < breadcrumbs.Length; b++)
        breadcrumbs[b] = "";
    }
    // Old canvas clones are destroyed before the new array replaces them.
    if (menuObjects != null) {
      for (int m = 0; m < menuObjects.Length; m++) {
        Destroy(menuObjects[m].gameObject);
      }
    }
    menuObjects = new Canvas[menuObjectGameObjects.Length];

    // The sweep object is recreated on every call and left inactive until BeginTransition.
    if (transitionObject != null) 
      Destroy(transitionObject);
    transitionObject = null;
    if (transitionObject == null) {
      Debug.Log("new transitionObject!");
      transitionObject = Instantiate(PrefabManager.GetPrefab("TransitionObject"));
      transitionParticles = transitionObject.GetComponentInChildren<ParticleSystem>();
    }
    transitionObject.SetActive(false);
    
    for (int m = 0; m < menuObjectGameObjects.Length; m++) {
      // Each clone is renamed to its prefab name, dropping the suffix Instantiate adds, because
      // menus are looked up by name. Clones are rendered through the fifth camera in
      // Camera.allCameras and start inactive.
      menuObjects[m] = Instantiate(menuObjectGameObjects[m].GetComponent<Canvas>(), Vector3.zero, Quaternion.identity);
      menuObjects[m].name = menuObjectGameObjects[m].name;
      menuObjects[m].renderMode = RenderMode.ScreenSpaceCamera;
      menuObjects[m].worldCamera = Camera.allCameras[4];  // should always be 4?
      menuObjects[m].gameObject.SetActive(false);
      if (menuObjects[m].name == "levelSelectMenu")
        levelSelectMenu = menuObjects[m];
      if (menuObjects[m].name == "packSelectMenu")
        packSelectMenu = menuObjects[m];
      if (menuObjects[m].name == "modalMessageMenu")
        modalMessageMenu = menuObjects[m];
      // Per-element setup: caches the transform, corners, slider, button, labels and input field,
      // and gives each label either the emoji font or the current language font.
      foreach (GameUI gui in menuObjects[m].GetComponentsInChildren<GameUI>()) {
        singleton = gui;

        gui.worldCorners = new Vector3[4];
        gui.uiTransform = gui.GetComponent<RectTransform>();
        gui.uiTransform.GetWorldCorners(gui.worldCorners);
        gui.activeSlider = gui.GetComponentInChildren<Slider>();
        gui.activeButton = gui.GetComponentInChildren<Button>();
        gui.textItems = gui.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
        foreach (TMPro.TextMeshProUGUI tmpReal in gui.textItems) {
          if (tmpReal.font.name == "NotoEmoji-Regular SDF") {
            tmpReal.font = emojiFont;
          }
          else 
            tmpReal.font = Settings.GetCurrentLanguageFont();
        }
        gui.textInput = gui.GetComponent<TMPro.TMP_InputField>();
        // The editor pack and level dropdowns are held in statics instead of activeDropdown, so
        // OnEnable and SetPreference leave them alone.
        if (gui.name == "levelPackSelect") {
          editorPackSelect = gui.GetComponent<TMPro.TMP_Dropdown>();
        } else if (gui.name == "levelSelect") {
          editorLevelSelect = gui.GetComponent<TMPro.TMP_Dropdown>();
        } else {
          gui.activeDropdown = gui.GetComponentInChildren<TMPro.TMP_Dropdown>();
        }
        // The language dropdown is filled from Settings.GetLanguages and the brick dropdown from
        // Brick.templates in template order. EditorAction case 20 relies on that order to map the
        // dropdown index back to a template.
        if (gui.activeDropdown != null) {
          gui.activeDropdown.itemText.font = Settings.GetCurrentLanguageFont();
          if (gui.linkedPreference == "currentLanguage") {
            foreach (string languageOption in Settings.GetLanguages()) {
              gui.activeDropdown.options.Add(new TMP_Dropdown.OptionData(languageOption));
            }
            foreach (TMPro.TextMeshProUGUI tmp in gui.activeDropdown.GetComponentsInChildren<TMPro.TextMeshProUGUI>()) 
            {
              tmp.font = Settings.GetCurrentLanguageFont();
            }
          } else if (gui.name == "selectedBrick") {  // BrickUIEditor
            foreach (Brick template in Brick.templates) {
              gui.activeDropdown.options.Add(new TMP_Dropdown.OptionData(template.brickName));   // by design, same order as template list....
            }
            gui.activeDropdown.RefreshShownValue();
          }
        }
        // Named elements used by the help pages and the license menu are bound to statics; the
        // help and license code later expects these to have been found.
        if (gui.name == "HelpImage") { 
          activeHelpImage = gui.GetComponent<Image>();
        } else if (gui.name == "HelpPageLeft") {
          helpPageLeft = gui;
        } else if (gui.name == "HelpPageRight") {
          helpPageRight = gui;
        } else if (gui.name == "HelpLink") {
          helpPageLink = gui;
        } else if (gui.name == "licenseKeyLicenseMenu") {
          licenseMenuKeyTextbox = gui.GetComponent<TMPro.TMP_InputField>();
        } else if (gui.name == "buyButtonLicenseMenu") {
          licenseMenuBuyButton = gui;
        } else if (gui.name == "validateButtonLicenseMenu") {
          licenseMenuValidateButton = gui;
        } else if (gui.name == "restorePurchaseButtonLicenseMenu") {
          licenseMenuRestorePurchaseButton = gui;
        }
        // The License element is hidden when the purchase manager reports that the license should
        // not be shown.
        if (gui.name == "License" && !MCGIAPManager.showLicense) {
          gui.gameObject.SetActive(false);
        }
        /* /* * BEGIN NAIN SETUP * * */
        gui.hasNain = false;
        // Each Nain found under the element is moved under the main camera's parent and cloned
        // from a template: the buy-menu template on the buy and out-of-energy menus, template 0
        // elsewhere. It is then placed on top of the element. If several are found, the last
        // becomes itemNain.
        foreach (Nain nain in gui.GetComponentsInChildren<Nain>()) {
          gui.itemNain = nain;
          gui.hasNain = true;
          gui.itemNain.transform.parent = Camera.allCameras[0].transform.parent;
          gui.itemNain.InstantiateGameObject ();
          if (menuObjects[m].name == "buyFullVersionMenu" || menuObjects[m].name == "outOfEnergyMenu") {
            gui.itemNain.CloneFromTemplate (Nain.templates [Nain.GetNainTemplateForBuyMenu()]);
          } else {
            gui.itemNain.CloneFromTemplate (Nain.templates [0]);
          }
          gui.itemNain.SetAllSortingLayers ("sortUINains");
          gui.itemNain.SetAllLayers ("UINainLayer");
          gui.itemNain.scale = 2;
          gui.itemNain.PutOnTopOf (gui.worldCorners);
          gui.itemNain.canClick = true;
        }
        /* /* * END NAIN SETUP * * */
        /* /* * BEGIN PROGRESS BAR SETUP * * */
        if (gui.isProgressBar) {
          // Progress bars expect five children in this order: back starburst, front starburst,
          // background, progress fill and full badge.
          gui.progressBarCurrentValue = 0;
          gui.progressBarTargetValue = 0;
          gui.progressBarStarburstBack = gui.transform.GetChild(0).gameObject.GetComponent<Image>();
          gui.progressBarStarburstFront = gui.transform.GetChild(1).gameObject.GetComponent<Image>();
          gui.progressBarBackground = gui.transform.GetChild(2).gameObject.GetComponent<Image>();
          gui.progressBarProgressImage = gui.transform.GetChild(3).gameObject.GetComponent<Image>();
          gui.progressBarFullImage = gui.transform.GetChild(4).gameObject.GetComponent<Image>();
          gui.ProgressBarSetTargets();
          if (activeMenuObject != null) {  // for retainState transitions
            LayoutRebuilder.ForceRebuildLayoutImmediate(activeMenuObject.GetComponentInChildren<VerticalLayoutGroup>().transform as RectTransform);
          }
        }
        /* /* * END PROGRESS BAR SETUP * * */
      }
    }

    // Resets the help image to the current page and updates the state of the page buttons.
    helpPageLeft.PageThroughHelp(0);

    // bonus: rebuild PackSelect and LevelSelect menus on the fly
    singleton.BuildLevelSelectMenu(Level.GetLevelPackName());
    // Both grid builders return at once when no menu is active.
    singleton.BuildPackSelectMenu();
  }

  /// <summary>
  /// Sets the fill amount. Normal bars fill current/full, so 1,500 score against a 3,000 award
  /// gives 0.5. Reversed bars fill (current/target) * (full/target), ending at full/target. For
  /// time, 60 s against a 45 s award ends at 0.75, while 40 s ends at 1.125 and clamps to full. A
  /// 0/0 ratio gives an empty bar.
  /// </summary>
  private void ProgressBarSetBar() {
    if (progressBarReversedScoring) {
      if (float.IsNaN(progressBarCurrentValue / progressBarTargetValue * progressBarFullValue)) {
        progressBarProgressImage.fillAmount = 0;
      } else {
        progressBarProgressImage.fillAmount = Mathf.Clamp01(progressBarCurrentValue / progressBarTargetValue * (progressBarFullValue / progressBarTargetValue));
      }
    } else {
       progressBarProgressImage.fillAmount = Mathf.Clamp01(progressBarCurrentValue / progressBarFullValue);
    }
  }
  private void ProgressBarSetText(string overrideText) {
    textItems[0].text = overrideText;
  }

  /// <summary>
  /// Set in the editor to mark this element as a progress bar handled by Update and
  /// ProgressBarSetTargets.
  /// </summary>
  public bool isProgressBar;
  /// <summary>
  /// Value the bar animates toward; the current value starts at 0.
  /// </summary>
  public float progressBarTargetValue;
  private float progressBarCurrentValue;
  private float progressBarBestValue = 0;

  Image progressBarStarburstBack;
  Image progressBarStarburstFront;
  Image progressBarBackground;
  Image progressBarFullImage;
  Image progressBarProgressImage;
  /// <summary>
  /// Badge scale captured when the bar first becomes full, restored after the pop animation.
  /// </summary>
  private float progressBarStartingScale;
  /// <summary>
  /// Per-frame growth factor of the full badge: 1.15 at the moment of earning, -1 when the
  /// animation is over.
  /// </summary>
  private float progressBarFullScaleDelta;
  /// <summary>
  /// Seconds to hold the bar at its starting value before animating.
  /// </summary>
  public float progressBarStartDelay = 0;

  /// <summary>
  /// Which goal this bar shows: lives, score or time.
  /// </summary>
  public ProgressBarTargets progressBarLinkage;

  /// <summary>
  /// Lives and time bars are reversed, so a smaller final number is better.
  /// </summary>
  private bool progressBarReversedScoring = false;
  private string progressBarIconText = "";
  private string progressBarStatSuffix = "";
  private void ProgressBarSetText() {
    textItems[0].text = progressBarIconText + " " + Mathf.RoundToInt(progressBarCurrentValue).ToString("N0") + progressBarStatSuffix;
    if (progressBarFullValue <= 2) {
      textItems[1].text = "";
    } else {
      textItems[1].text = progressBarIconText + " " + Mathf.RoundToInt(progressBarFullValue).ToString("N0") + progressBarStatSuffix;
    }

    if (progressBarLinkage == ProgressBarTargets.targetLives) {
      textItems[1].text = "";
      if (Mathf.RoundToInt(progressBarCurrentValue) == 1) {
        textItems[0].text = "1 " + Settings.GetTranslation("life");
      } else {
        textItems[0].text = Mathf.RoundToInt(progressBarCurrentValue) + " " + Settings.GetTranslation("lives");
      }
    }

    if (progressBarProgressImage.fillAmount >= 1) {  // earned
      textItems[0].text = Settings.GetTranslation("Earned!");
      if (progressBarLinkage == ProgressBarTargets.targetScore || progressBarLinkage == ProgressBarTargets.targetTime) {
        if (textItems[1].text != "") {
          textItems[1].text = progressBarIconText + " " + Mathf.RoundToInt(progressBarCurrentValue).ToString("N0") + " / " + Mathf.RoundToInt(progressBarFullValue).ToString("N0") + progressBarStatSuffix;
        }
      }
      if (!progressBarFullImage.gameObject.activeSelf) {
        progressBarFullImage.gameObject.SetActive(true);
        progressBarBackground.gameObject.SetActive(false);
        progressBarProgressImage.gameObject.SetActive(false);
        progressBarStarburstBack.gameObject.SetActive(true);
        progressBarStarburstFront.gameObject.SetActive(true);
        progressBarFullScaleDelta = 1.15f;
        progressBarStartingScale = progressBarFullImage.gameObject.transform.localScale.x;
      }
    }
  }
  /// <summary>
  /// Resets the bar to its empty look and loads goal values for the current level; it does nothing
  /// before level names are loaded. A goal already met earlier is shown as 1 of 1, so the bar reads
  /// full at once.
  /// </summary>
  private void ProgressBarSetTargets() {
    if (Level.levelNames == null)
      return;
    progressBarCurrentValue = 0;

    progressBarBackground.gameObject.SetActive(true);
    progressBarStarburstBack.gameObject.SetActive(false);
    progressBarStarburstFront.gameObject.SetActive(false);
    progressBarFullImage.gameObject.SetActive(false);
    progressBarProgressImage.gameObject.SetActive(true);

    progressBarProgressImage.fillAmount = 0;
    switch (progressBarLinkage) {
      case ProgressBarTargets.targetLives:
        progressBarBestValue = -1;
        progressBarReversedScoring = true;
        progressBarIconText = "";
        progressBarStatSuffix = "";
        if (Level.GetLevelLivesGoalMet(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]) != 0) {  // target met already
          progressBarCurrentValue = 1;
          progressBarTargetValue = 1;
          progressBarFullValue = 1;
        } else {
          // Full is 1, so the reversed formula ends at 1/(lostLives + 0.99): with no lives lost
          // that is 1/0.99, just over full, and one lost life gives 1/1.99, about half.
          progressBarTargetValue = Level.lostLives + 0.99f;
          progressBarFullValue = 1;
        }
        break;

      case ProgressBarTargets.targetScore:
        progressBarReversedScoring = false;
        progressBarIconText = "";
        progressBarStatSuffix = "";
        if (Level.GetLevelCashGoalMet(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]) != 0) {  // target met already
          progressBarCurrentValue = 1;
          progressBarTargetValue = 1;
          progressBarFullValue = 1;
        } else {
          // Score and time are truncated to whole numbers.
          progressBarTargetValue = (int)Main.currentScore;
          progressBarFullValue = (int)Level.cashForAward;
          // The best score is capped at the award threshold.
          progressBarBestValue = Level.GetLevelBestCash(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]);
          if (progressBarBestValue > progressBarFullValue)
            progressBarBestValue = progressBarFullValue;
        }
        break;

      case ProgressBarTargets.targetTime:
        progressBarIconText = "";
        progressBarBestValue = Level.GetLevelBestTime(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]);
        progressBarReversedScoring = true;
        progressBarStatSuffix = " sec";
        if (Level.GetLevelTimeGoalMet(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]) != 0) {  // target met already
          progressBarCurrentValue = 1;
          progressBarTargetValue = 1;
          progressBarFullValue = 1;
        } else {
          progressBarTargetValue = (int) Level.elapsedTime;
          progressBarFullValue = (int) Level.timeForAward;
          // The best time is raised to at least the award threshold.
          progressBarBestValue = Level.GetLevelBestTime(Level.currentLevelPackName, Level.levelNames[Level.currentLevelIndex]);
          if (progressBarBestValue < progressBarFullValue)
            progressBarBestValue = progressBarFullValue;
        }
        break;
    }
    ProgressBarSetBar();
    ProgressBarSetText();
  }

  /// <summary>
  /// Refills the level dropdown from the working pack and selects the level named
  /// editorSelectedLevelName.
  /// </summary>
  private static void EditorPopulateLevels() {
    editorLevelSelect.ClearOptions();
    foreach (string level in Editor.ListPackLevels()) {
      editorLevelSelect.options.Add(new TMP_Dropdown.OptionData(level));
    }
    editorLevelSelect.value = 0;  //value changed here won't really do anything until we exit
    editorLevelSelect.value = Editor.GetLevelIndex(editorSelectedLevelName);  // actually set the value
    editorLevelSelect.RefreshShownValue();
  }
  /// <summary>
  /// Refills the pack dropdown from Editor.ListLevelPacks and resets the choice to the first pack.
  /// </summary>
  private static void EditorPopulateLevelPacks() {
    editorPackSelect.ClearOptions();
    foreach (string pack in Editor.ListLevelPacks()) {
      editorPackSelect.options.Add(new TMP_Dropdown.OptionData(pack));
    }
    editorPackSelect.value = 0;  // default to the first pack
    editorPackSelect.RefreshShownValue();
  }
  /// <summary>
  /// Starts the sweep just left of the view, moving right. UpdateTransition then carries it across
  /// and hands out statusAfterTransition at the right edge.
  /// </summary>
  private static void BeginTransition() {
    transitionObject.SetActive(true);
    transitionObject.transform.position = new Vector3(-Main.cameraWidth - 0.5f, 0, 0);
    transitionSpeed = 30.0f;
    Debug.Log("UI.BeginTransition()!");
  }
  /// <summary>
  /// Restarts the sweep from just right of the view, moving left; it hides itself once it is past
  /// the left edge and its particles are gone.
  /// </summary>
  public static void EndTransition() {
    transitionObject.SetActive(true);
    transitionObject.transform.position = new Vector3(Main.cameraWidth + 0.5f, 0, 0);
    transitionSpeed = -30.0f;
    Debug.Log("UI.EndTransition()!");
  }
  /// <summary>
  /// Advances the sweep 0.6 world units per call at speed 30 (30 * 0.02). Past the right edge the
  /// particles stop, and once none remain, the queued action becomes status and the queue resets to
  /// 0, which lets the next ButtonClicked start a transition again. Past the left edge, the object
  /// is hidden once its particles have died.
  /// </summary>
  public static void UpdateTransition() {
    if (!transitionObject.gameObject.activeSelf) {
      return;
    }
    if (transitionObject.transform.position.x > Main.cameraWidth + 1) {
        Debug.Log("Transition hit edge...");
      transitionParticles.Stop();
      if (transitionParticles.particleCount == 0) {
        Debug.Log("End transition 1! " + transitionParticles.particleCount);
        status = statusAfterTransition;
        statusAfterTransition = 0;
        return; // so we don't receive statusAfterTransition again and skip a transition
      }
    } else if (transitionObject.transform.position.x < -Main.cameraWidth - 1) {
      transitionParticles.Stop();
      if (transitionParticles.particleCount == 0) {
        transitionObject.SetActive(false);
      }
    } else {
      transitionParticles.Play();
      transitionObject.transform.position = Utility.ShiftVectorX(transitionObject.transform.position, transitionSpeed * 0.02f);
    }
  }
  public static void ClearGUI() {
    ClearGUI(true);
  }
  /// <summary>
  /// Immediate mode hides the active canvas at once. Otherwise the canvas becomes
  /// exitingMenuObject, and each element starts its exit after its delay in the current
  /// menuDirection. lerpTTL grows to cover the longest delay: delays of 0, 0.2 and 0.4 give 0.9 if
  /// it was lower. Standing Nain figures are knocked off. Both modes clear status.
  /// </summary>
  public static void ClearGUI(bool isImmediate) {
    if (activeMenuObject != null) {
      if (isImmediate) {
        activeMenuObject.gameObject.SetActive(false);
        activeMenuObject = null;
      } else {
        exitingMenuObject = activeMenuObject;
        foreach (GameUI itemGUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          itemGUI.exitLerpValue = -itemGUI.lerpDelay;
          lerpTTL = Mathf.Clamp(itemGUI.lerpDelay + 0.5f, lerpTTL, 10.0f);
          itemGUI.lerpDirection = menuDirection;

          if (itemGUI.itemNain != null && itemGUI.itemNain.isLive && !itemGUI.itemNain.isFalling) {
            try {
              itemGUI.itemNain.SmackedByObject();
            } catch(Exception) {}
          }
        }

        activeMenuObject = null;
      }    
    }
    status = 0;
  }
  /// <summary>
  /// Shows one menu by name, but does nothing while another menu is still active, so callers clear
  /// first. Each element is retranslated, its energy timer made due and any button lock started.
  /// Unless its style is 'none', it is parked off-screen at x -5000 with its entry scheduled after
  /// lerpDelay.
  /// </summary>
  public static void DrawGUI(string menuObjectToShow) {
    if (activeMenuObject != null)
      return;

    bool foundTarget = false;
    for (int m = 0; m < menuObjects.Length; m++) {
      if (menuObjects[m].name == menuObjectToShow) {
        activeMenuObject = menuObjects[m];
        activeMenuObject.gameObject.SetActive(true);
        // SkipLevel is first activated even if hidden; the loop below then shows it only for the
        // tutorial and procedural packs.
        foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>(true)) {
          if (gameUI.name == "SkipLevel") {
            gameUI.gameObject.SetActive(true);
            break;
          }
        }
        foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          gameUI.UpdateTranslation();
          gameUI.timeSinceEnergyUpdate = -1;
          if (gameUI.activateCountdown > 0.0f) {
            gameUI.currentActivateCountdown = gameUI.activateCountdown;
            gameUI.gameObject.GetComponent<Button>().interactable = false;
          }
          else {
            gameUI.currentActivateCountdown = -1;
          }
          // Price text is appended to the buy button label, and surrounding blanks are trimmed.
          if (gameUI.name == "buyButton") {
            gameUI.textItems[0].text = gameUI.textItems[0].text + " " + Purchasing.pricePrefix + Purchasing.priceString + " " + Purchasing.priceSuffix;
            gameUI.textItems[0].text = gameUI.textItems[0].text.Trim();
          }
          if (gameUI.name == "SkipLevel") {
            if (Level.GetLevelPackName() == "tutorial" || Level.GetLevelPackName() == "procedural") {
              gameUI.gameObject.SetActive(true);
            } else {
              gameUI.gameObject.SetActive(false);
            }
          }

          if (gameUI.lerpStyle != "none") {
            gameUI.enterLerpValue = -gameUI.lerpDelay;
            lerpTTL = Mathf.Clamp(gameUI.lerpDelay + 0.5f, lerpTTL, 10.0f);
            gameUI.lerpDirection = menuDirection;
            // The resting position is recorded once, on the first draw.
            if (gameUI.corePosition.x < -499) {
              gameUI.corePosition = new Vector2(gameUI.uiTransform.anchoredPosition.x, gameUI.uiTransform.anchoredPosition.y);
            }
            gameUI.uiTransform.anchoredPosition = Utility.SetVectorX(gameUI.uiTransform.anchoredPosition, -5000);
          }
          if (gameUI.isProgressBar) {
            gameUI.ProgressBarSetTargets();
            LayoutRebuilder.ForceRebuildLayoutImmediate(activeMenuObject.GetComponentInChildren<HorizontalLayoutGroup>().transform as RectTransform);
          }
        }
        // Background and colours are switched only for menus found in menuBackgroundNames.
        for (int i = 0; i < menuBackgroundNames.Length; i ++) {
          if (menuObjectToShow == menuBackgroundNames[i]) {
            Foreground.SwitchForeground(backgroundFGColors[i], backgroundBGColors[i], backgroundFGImage[i], backgroundBGImage[i], showGameWindow[i], backgroundSwitchSpeed[i]);
            break;
          }
        }
        // Grid menus pick their own focus target, so the generic focus search below is skipped for
        // them.
        if (menuObjectToShow == "levelSelectMenu") {
          singleton.BuildLevelSelectMenu(Level.GetLevelPackName());
          foundTarget = true;
        }
        if (menuObjectToShow == "packSelectMenu") {
          singleton.BuildPackSelectMenu();
          foundTarget = true;
        }
        break;
      }
    }
    if (activeMenuObject == null)
      return;

    // License menu state: the restore button is always hidden. With a stored key, the buy button
    // is hidden and the key is shown; the field stays editable, with a validate button, until a
    // device token exists. Without a key, the buy button shows and the textbox is emptied.
    if (menuObjectToShow == "licenseOptionsMenu") {
      licenseMenuRestorePurchaseButton.gameObject.SetActive(false);
      if (Purchasing.workingIAPManager.currentToken.licenseKey != "") {
        licenseMenuBuyButton.gameObject.SetActive(false);
        licenseMenuKeyTextbox.text = Purchasing.workingIAPManager.currentToken.GetFormattedLicenseKey();
        if (Purchasing.workingIAPManager.currentToken.deviceToken == "") {
          licenseMenuKeyTextbox.readOnly = false;
          licenseMenuValidateButton.gameObject.SetActive(true);
        } else {
          licenseMenuKeyTextbox.readOnly = true;
          licenseMenuValidateButton.gameObject.SetActive(false);
        }
      } else { //Show buy screen by default.
        licenseMenuBuyButton.gameObject.SetActive(true);
        licenseMenuValidateButton.gameObject.SetActive(false);
        licenseMenuKeyTextbox.text = "";  //probably redundant safety check
        licenseMenuKeyTextbox.readOnly = false;  //probably redundant safety check
      }
    }
    if (menuObjectToShow == "mainOptions") {
      //Restore button is for the License menu, but hide it if we accidentally navigate here
      licenseMenuRestorePurchaseButton.gameObject.SetActive(false);
    }
    // Stats menu totals are written with thousands separators. Lost time is split into days,
    // hours, minutes and seconds by repeated subtraction: 93,784 s gives 1 day, 2 h, 3 min and 4
    // s, shown as 1.02:03:04. The day part is left out when it is zero.
    if (menuObjectToShow == "statsMenu") {
      foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
        TMPro.TextMeshProUGUI tmpr;
        if (gameUI.name == "timeForeverLost") {
          tmpr = gameUI.GetComponent<TMPro.TextMeshProUGUI>();
          long time = (long) Main.timeForeverLost;
          int tDays = 0; int tHours = 0; int tMinutes = 0; int tSeconds = 0;
          while (time >= 86400) {
            time -= 86400;
            tDays++;
          }
          while (time >= 3600) {
            time -= 3600;
            tHours++;
          }
          while (time >= 60) {
            time-= 60;
            tMinutes++;
          }
          tSeconds = (int) time;
          string newString = "";
          if (tDays > 0)
            newString = tDays + ".";
          if (tHours > 9)
            newString += tHours + ":";
          else
            newString += "0" + tHours + ":";
          if (tMinutes > 9)
            newString += tMinutes + ":";
          else
            newString += "0" + tMinutes + ":";
          if (tSeconds > 9)
            newString += tSeconds;
          else
            newString += "0" + tSeconds;
          tmpr.text = newString;
        }
        if (gameUI.name == "allTimeScore") {
          tmpr = gameUI.GetComponent<TMPro.TextMeshProUGUI>();
          tmpr.text = Main.allTimeScore.ToString("N0");
        }
        if (gameUI.name == "nainsPopped") {
          tmpr = gameUI.GetComponent<TMPro.TextMeshProUGUI>();
          tmpr.text = Main.nainsPopped.ToString("N0");
        }
        if (gameUI.name == "totalLevels") {
          tmpr = gameUI.GetComponent<TMPro.TextMeshProUGUI>();
          tmpr.text = Main.totalLevels.ToString("N0");
        }
        if (gameUI.name == "livesLost") {
          tmpr = gameUI.GetComponent<TMPro.TextMeshProUGUI>();
          tmpr.text = Main.paddlesLost.ToString("N0");
        }
      }
    }

    activeMenuObject.gameObject.SetActive(true);
    // Focus goes to the first element with a slider, dropdown or button and is applied on the next
    // Update. Elements with a Nain get a spawn delay of 3, 4 or 5 s, since the integer
    // Random.Range excludes 6.
    foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (!foundTarget) {
        if (gameUI.activeSlider != null || gameUI.activeDropdown != null || gameUI.activeButton != null)
        {
          foundTarget = true;
          EventSystem.current.SetSelectedGameObject(null);
          nextItemToSelect = gameUI.gameObject;
        }
      }
      
      if (gameUI.hasNain) {
        Debug.Log("setting nainDelay on object '" + gameUI.name + "'!");
        gameUI.nainDelay = UnityEngine.Random.Range(3, 6);
      }
    }
    return;
  }

  /// <summary>
  /// Forces the key to upper case, shows the buy button while the field is empty and the validate
  /// button once anything is typed. The button about to appear is moved to the place of the one now
  /// visible and its animation is stopped, so both share one slot without sliding.
  /// </summary>
  public void OnChangeLicenseText() {
    licenseMenuKeyTextbox.text = licenseMenuKeyTextbox.text.ToUpperInvariant();
    //hacky way to switch button visibility
    if (licenseMenuBuyButton.gameObject.activeSelf) {
      licenseMenuValidateButton.gameObject.transform.position = licenseMenuBuyButton.gameObject.transform.position;
      licenseMenuValidateButton.exitLerpValue = -10;
      licenseMenuValidateButton.enterLerpValue = -10;
    } else {
      licenseMenuBuyButton.gameObject.transform.position = licenseMenuValidateButton.gameObject.transform.position;
      licenseMenuBuyButton.exitLerpValue = -10;
      licenseMenuBuyButton.enterLerpValue = -10;
    }
    //end hack
    if (licenseMenuKeyTextbox.text == "") {
      licenseMenuBuyButton.gameObject.SetActive(true);
      licenseMenuValidateButton.gameObject.SetActive(false);
    } else {
      licenseMenuBuyButton.gameObject.SetActive(false);
      licenseMenuValidateButton.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Stores the value of the slider or dropdown in the active menu whose component is named
  /// preferenceToSet. A new language triggers Main.ForceScreenResize, and any dropdown change
  /// retranslates every element of the menu. Does nothing when no menu is active.
  /// </summary>
  public void SetPreference(string preferenceToSet) {
    Debug.Log("Setting preference: " + preferenceToSet);
    if (activeMenuObject == null)
      return;
    foreach (GameUI gameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gameUI.activeSlider != null && gameUI.activeSlider.name == preferenceToSet) 
      {
        Settings.SetParameter(preferenceToSet, gameUI.activeSlider.value.ToString());
        break;
      }
      if (gameUI.activeDropdown != null && gameUI.activeDropdown.name == preferenceToSet) {
        if (preferenceToSet == "currentLanguage") {
          if (gameUI.activeDropdown.value.ToString() != "" && gameUI.activeDropdown.value != Settings.currentLanguage) {
            Debug.Log("Switched languages! (from " + Settings.currentLanguage + " to " + gameUI.activeDropdown.value.ToString() + ")");
            Main.ForceScreenResize();
          }
        }
        Settings.SetParameter(preferenceToSet, gameUI.activeDropdown.value.ToString());
        GameUI[] localGameUIs = activeMenuObject.GetComponentsInChildren<GameUI>();
        for (int i = 0; i < localGameUIs.Length; i++)
          localGameUIs[i].UpdateTranslation();
        break;
      }
    }
  }

  /// <summary>
  /// Moves the help page by direction, clamped to the sprite range, so stepping past either end
  /// stays put. The previous page's credits effect is always destroyed, and a new one is made on
  /// the two credits pages. The left button is off on page 0, where the help link is on, and the
  /// right button is off on the last page.
  /// </summary>
  public void PageThroughHelp(int direction) {
    currentHelpPage = Mathf.Clamp(currentHelpPage + direction, 0, helpSprites.Length - 1);
    activeHelpImage.sprite = helpSprites[currentHelpPage];
    if (creditsEffect != null) {
      creditsEffect.SetActive(false);
      Destroy(creditsEffect);
      creditsEffect = null;
    }
    if (activeHelpImage.sprite.name == "help33") {
      creditsEffect = Instantiate(PrefabManager.GetPrefab("CreditsEffectNains"), new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
      creditsEffect.SetActive(true);
      Debug.Log("Robin! " + creditsEffect.name);
    } else if (activeHelpImage.sprite.name == "help33a") {
      creditsEffect = Instantiate(PrefabManager.GetPrefab("CreditsEffectLeaves"), new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
      creditsEffect.SetActive(true);
      Debug.Log("windblown! " + creditsEffect.name);
    }

    if (currentHelpPage == 0) {
      helpPageLeft.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
      helpPageLink.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
    } else {
      helpPageLeft.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
      helpPageLink.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
    }
    if (currentHelpPage == helpSprites.Length - 1) {
      helpPageRight.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = false;
    } else {
      helpPageRight.gameObject.GetComponent<UnityEngine.UI.Button>().interactable = true;
    }
  }

  public void SwitchToMenu(string action) {
    SwitchToMenu(action, "default");
  }

  /// <summary>
  /// Draws the tutorial menu, pauses the game and shows the control hints that fit the devices.
  /// Touch hides the mouse and gamepad hints, a mouse hides the gamepad hint, and key hints depend
  /// only on a keyboard. With a mouse and keyboard and no touch, the mouse and key hints show.
  /// </summary>
  public static void ShowTutorial(string tutorialToShow) {
    DrawGUI(tutorialToShow);
    Main.PauseGame(true);
    foreach(Transform controlTransform in activeMenuObject.GetComponentsInChildren<Transform>()) {
      if (controlTransform.gameObject.name == "mouseControls") {
        if (Main.touchExists) {
          controlTransform.gameObject.SetActive(false);
        } else {
          controlTransform.gameObject.SetActive(Main.mouseExists);
        }
      }
      if (controlTransform.gameObject.name == "fingerControls") {
        controlTransform.gameObject.SetActive(Main.touchExists);
      }
      if (controlTransform.gameObject.name == "gamepadControls") {
        if (Main.touchExists){
          controlTransform.gameObject.SetActive(false);
        } else if (Main.mouseExists) {
            controlTransform.gameObject.SetActive(false);
        } else {
          controlTransform.gameObject.SetActive(Main.joystickExists);
        }
      }
      if (controlTransform.gameObject.name == "keyControls") {
        controlTransform.gameObject.SetActive(Main.keyboardExists);
      }
    }
  }

  /// <summary>
  /// Entry point for menu navigation, ignored while input is blocked. It records the click for the
  /// never-clicked glow, blocks input until the new menu finishes entering and runs any pending
  /// post-click action. It then handles special targets: 'root' clears history above slot 0,
  /// 'mainMenu' makes mainMenu the root with an empty history, 'current' redraws the menu on top,
  /// and 'back' pops one level. Any other action is pushed onto the history and drawn sliding in
  /// from the right.
  /// </summary>
  public void SwitchToMenu(string action, string soundToPlay) {
    if (!canInteract)
      return;
    
    SecurePrefs.SetInt("buttonClicked_" + action, 1);
    SecurePrefs.Save();

    lerpTTL = 0.5f;
    canInteract = false;
    if (creditsEffect != null) {
      creditsEffect.SetActive(false);
      Destroy(creditsEffect);
      creditsEffect = null;
    }

    // Commands queued by ShowModalMessage run once, when the next menu switch starts.
    if (postClickAction != "") {
      Debug.Log("post click action: " + postClickAction);
      switch (postClickAction) {
        case "verifyStripeTransaction":
          postClickAction = "";
          Purchasing.VerifyStripeTransaction();
          break;
      }
      postClickAction = "";
    }
    if (action == "editorPackSelect") {
      EditorPopulateLevelPacks();
    }
    if (action == "root") {
      Debug.Log("Go to root menu!");
      for (int b = breadcrumbs.Length - 1; b > 0; b--)
      {
        breadcrumbs[b] = "";
      }
      action = "back";
    }
    if (action == "mainMenu") {
      Debug.Log("Go to root menu!");
      SetRootMenu("mainMenu");
      for (int b = breadcrumbs.Length - 1; b > 0; b--)
      {
        breadcrumbs[b] = "";
      }
      action = "back";
    }
    // 'current' pushes a dummy crumb so the back logic pops it and redraws what was on top. For
    // example, [levelSelectMenu, ''] becomes [levelSelectMenu, dummy], and going back then draws
    // levelSelectMenu again.
    if (action == "current") {
      for (int b = 0; b < breadcrumbs.Length; b++) {
        action = "back";
        if (breadcrumbs[b] == "") {
          breadcrumbs[b] = "dummy";
          break;
        }
      }
    }
    // Going back clears the highest non-empty slot above 0 and draws the slot below it. Slot 0
    // alone is not popped this way: with nothing above it, the root menu is drawn and slot 0 is
    // cleared.
    if (action == "back") {
      for (int b = breadcrumbs.Length - 1; b > 0; b--) {
        if (breadcrumbs[b].Length != 0) {
          menuDirection = 1;
          ClearGUI(false);
          breadcrumbs[b] = "";
          if (breadcrumbs[b-1] == "editorPackSelect")
            EditorPopulateLevelPacks();
          DrawGUI(breadcrumbs[b-1]);
          if (soundToPlay == "default") {
            AudioManager.PlayUI("buttonClickLastMenu");
          } else if (soundToPlay != "" )
            AudioManager.PlayUI(soundToPlay);
          return;
        }
      }
      Debug.Log("SWITCH TO ROOT MENU.");
      menuDirection = 1;
      ClearGUI(false);
      DrawGUI(rootMenu);
      if (soundToPlay == "default") {
        AudioManager.PlayUI("buttonClickLastMenu");
      } else {
        AudioManager.PlayUI(soundToPlay);
      }
      breadcrumbs[0] = "";
      Debug.Log("SwitchToMenu end with back to root menu. Breadcrumbs = " + Utility.DebugArray(breadcrumbs));
      return;
    }

    // Forward push into the first empty slot; when all eight slots are full, the action is drawn
    // but not recorded.
    menuDirection = -1;
    for (int b = 0; b < breadcrumbs.Length; b++) {
      if (breadcrumbs[b].Length == 0) {
        breadcrumbs[b] = action;
        break;
      }
    }

    if (soundToPlay == "default") {
      AudioManager.PlayUI("buttonClickNextMenu");
    } else {
      AudioManager.PlayUI(soundToPlay);
    }
    ClearGUI(false);
    DrawGUI(action);
  }

  /// <summary>
  /// Writes the editor's current scale strings back into the xScale and yScale fields in their
  /// parsed number form; text that does not parse leaves the field unchanged.
  /// </summary>
  public static void ResetEditorScale() {
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      float parsedValue;
      if (gui.name == "xScale") {
        if (float.TryParse(Editor.activeBrickScaleX, out parsedValue))
          gui.textInput.text = parsedValue.ToString();
      }
      if (gui.name == "yScale") {
        if (float.TryParse(Editor.activeBrickScaleY, out parsedValue))
          gui.textInput.text = parsedValue.ToString();
      }
    }
  }
  /// <summary>
  /// Handles editor buttons by number. The colour button and '...Text' field for the current colour
  /// slot are looked up first for the colour cases. EditorUpdateSelection runs at the end, except
  /// after the early return in case 13.
  /// </summary>
  public void EditorAction(int action) {
    GameUI selectedColorButton = null;
    GameUI selectedColorText = null;

    Color newColor = default(Color);

    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gui.name == editorBrickColorSelected)
        selectedColorButton = gui;
      if (gui.name == editorBrickColorSelected + "Text")
        selectedColorText = gui;
    }

    switch (action) {
      case 0:  // add
        editorActionSelected = "Add";
        break;
      case 1:  // erase
        editorActionSelected = "Erase";
        break;
      case 2:  // select
        editorActionSelected = "Select";
        break;
      case 3:  // change
        editorActionSelected = "Change";
        break;
      case 4:  // get
        editorActionSelected = "Get";
        break;
      case 5:  // duplicate
        editorActionSelected = "Duplicate";
        break;
      // Scale edits are stored only if the text parses as a number, and changedBrickProperty tells
      // Editor what changed.
      case 6:
        float parsedValue;
        foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (gui.name == "xScale") {
            if (float.TryParse(gui.textInput.text, out parsedValue)) {
              Editor.activeBrickScaleX = parsedValue.ToString();
              Editor.changedBrickProperty = "scaleX";
            }
          }
        }
        break;
      case 7:  // yScale
        foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (gui.name == "yScale") {
            if (float.TryParse(gui.textInput.text, out parsedValue)) {
              Editor.activeBrickScaleY = parsedValue.ToString();
              Editor.changedBrickProperty = "scaleY";
            }
          }
        }
        break;
      case 8:  // selectedBrick
        foreach (GameUI dropdownGameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (dropdownGameUI.name == "selectedBrick") {
            Editor.ChangeSelectedBrick(dropdownGameUI.activeDropdown.value);
            break;
          }
        }
        break;
      // The colour picker maps the mouse position from the image's world rectangle onto texture
      // pixels; on a 256-pixel-wide texture, a click three quarters across gives x = 192. GetPixel
      // needs a readable texture. If no picker is found, the default colour (transparent black) is
      // applied.
      case 9:
        foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (gui.name == "colorPicker") {
            Image pickerImage = gui.GetComponentInChildren<Image>();
            if (pickerImage != null) {
              Vector3[] corners = new Vector3[4];
              Texture2D picker = pickerImage.mainTexture as Texture2D;
              gui.uiTransform.GetWorldCorners(corners);
              int x = (int) (picker.width * Mathf.InverseLerp(corners[0].x, corners[2].x, Camera.main.ScreenToWorldPoint(Input.mousePosition).x));
              int y = (int) (picker.height * Mathf.InverseLerp(corners[0].y, corners[2].y, Camera.main.ScreenToWorldPoint(Input.mousePosition).y));
              newColor = picker.GetPixel(x,y);
            }
          }
        }
        EditorSetButtonColor(newColor, selectedColorButton, selectedColorText);
        break;
      // When a pack is chosen, the '[Create new...]' entry opens the create-pack menu. Any other
      // pack becomes the working pack, its levels are listed, and the editor starts with status 2.
      case 10:
        if (Editor.ListLevelPacks()[editorPackSelect.value] == "[Create new...]") {
          SwitchToMenu("editorCreateNewPack");
        } else {
          Editor.selectedPackIndex = editorPackSelect.value;
          Editor.workingPackName = Editor.ListLevelPacks()[editorPackSelect.value];
          Editor.selectedLevelIndex = -1;
          EditorPopulateLevels();
          SwitchToMenu("mainEditor");
          status = 2; // start editor!
        }
        Editor.selectedPackIndex = editorPackSelect.value;
        break;
      // Creating a new pack: a non-empty result from CreateNewLevelPack is an error shown in
      // errorMessage, and success goes back.
      case 11:
        string newPackResult;
        foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (gui.name == "packName") {
            newPackResult = Editor.CreateNewLevelPack(gui.textInput.text);
            if (newPackResult != "")
              ShowError(newPackResult);
            else
              SwitchToMenu("back");
            break;
          }
        }
        break;
      case 12:
        editorSelectedLevelName = Editor.ListPackLevels()[editorLevelSelect.value];
        editorSelectedLevelIndex = editorLevelSelect.value;
        break;
      // Creating a new level: an empty name shakes the screen and returns. Otherwise the level is
      // created and selected, and the field is cleared.
      case 13:
        foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (gui.name == "newLevelName") {
            if (gui.textInput.text == "") {
              Main.globalMain.AddShake(1, 0.5f);
              return;
            } else {
              Editor.workingLevelName = gui.textInput.text;
              editorSelectedLevelName = Editor.workingLevelName;
              Editor.CreateNewLevel();
              EditorPopulateLevels();
              gui.textInput.text = "";
            }
          }
        }
        break;
      case 14:
        editorBrickColorSelected = "innerColor";
        break;
      case 15:
        editorBrickColorSelected = "middleColor";
        break;
      case 16:
        editorBrickColorSelected = "borderColor";
        break;
      // Hex entry for the selected slot is tried first with a leading # added, so FF8000 works. It
      // is then tried as typed, which also accepts #FF8000 or a colour name. Text that fails both
      // is ignored.
      case 17:
      case 18:
      case 19:
        if (ColorUtility.TryParseHtmlString("#" + selectedColorText.textInput.text, out newColor)) {  //presume it's a hex without #
          EditorSetButtonColor(newColor, selectedColorButton, selectedColorText);
        } else if (ColorUtility.TryParseHtmlString(selectedColorText.textInput.text, out newColor)) {  //presume it has hash or is a css name
          EditorSetButtonColor(newColor, selectedColorButton, selectedColorText); 
        }
        break;
      // Sets the brick type from the selectedBrick dropdown. The index maps to Brick.templates
      // because Initialize filled the options in template order.
      case 20:
        foreach (GameUI dropdownGameUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (dropdownGameUI.name == "selectedBrick") {
            selectedColorButton = dropdownGameUI;
          }
        }
        if (selectedColorButton != null && selectedColorButton.activeDropdown != null) {
          Editor.selectedBrickIndex = selectedColorButton.activeDropdown.value;
          Editor.cursorBrick.CloneFromTemplate (Brick.templates [Editor.selectedBrickIndex]);
          Editor.changedBrickProperty = "brickType";
        }
        break;
      case 22:  // shiftLevelUp
        Editor.ShiftLevel(-1);
        EditorPopulateLevels();
        break;
      case 23:  // shiftLevelDown
        Editor.ShiftLevel(1);
        EditorPopulateLevels();
        break;
      case 24:  // change toolStyle
        Editor.SwitchToolStyle();
        foreach (GameUI toolStyleGUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (toolStyleGUI.name == "toolStyle") {
            toolStyleGUI.textItems[0].text = "Tool: " + Editor.toolStyle;
            break;
          }
        }
        break;
      // Snap size is parsed from snapFactor, with negative values raised to 0.
      case 25:  // snap to grid
        foreach (GameUI snapFactorGUI in activeMenuObject.GetComponentsInChildren<GameUI>()) {
          if (snapFactorGUI.name == "snapFactor") {
            if (float.TryParse(snapFactorGUI.textInput.text, out parsedValue)) {
              Editor.snapToGrid = parsedValue;
              if (Editor.snapToGrid < 0)
                Editor.snapToGrid = 0;
            }
          }
        }
        break;
      case 26:
        ProceduralLevel.GenerateLevel();
        break;
    }
    EditorUpdateSelection();
  }
  /// <summary>
  /// Writes the message into each errorMessage element of the active menu.
  /// </summary>
  private void ShowError(string errorToShow) {
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gui.name == "errorMessage") {
        gui.textItems[0].text = errorToShow;
      }
    }
  }
  /// <summary>
  /// Copies a brick picked with the Get tool into the editor UI: the three colour buttons and hex
  /// fields, the Editor's active colour strings and the brick dropdown. The dropdown is set to the
  /// option whose text equals the brick type and is left unchanged if none matches.
  /// </summary>
  public static void SetEditorButtonsFromGet(string newBrickType, string newI, string newM, string newB) {
    Color brickI = Utility.ParseHTMLColor(newI);
    Color brickM = Utility.ParseHTMLColor(newM);
    Color brickB = Utility.ParseHTMLColor(newB);
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      switch (gui.name) {
        case "innerColor":
          gui.GetComponentInChildren<Image>().color = brickI;
          break;
        case "middleColor":
          gui.GetComponentInChildren<Image>().color = brickM;
          break;
        case "borderColor":
          gui.GetComponentInChildren<Image>().color = brickB;
          break;
        case "innerColorText":
          gui.textInput.text = ColorUtility.ToHtmlStringRGB(brickI);
          Editor.activeBrickInnerColor = ColorUtility.ToHtmlStringRGB(brickI);
          break;
        case "middleColorText":
          gui.textInput.text = ColorUtility.ToHtmlStringRGB(brickM);
          Editor.activeBrickMiddleColor = ColorUtility.ToHtmlStringRGB(brickM);
          break;
        case "borderColorText":
          gui.textInput.text = ColorUtility.ToHtmlStringRGB(brickB);
          Editor.activeBrickBorderColor = ColorUtility.ToHtmlStringRGB(brickB);
          break;
        case "selectedBrick":  // BrickUIEditor
          int i = 0;
          foreach (TMP_Dropdown.OptionData opt in gui.activeDropdown.options) {
            if (opt.text == newBrickType) {
              gui.activeDropdown.value = i;
              break;
            }
            i++;
          }
          break;
      }
    }
  }
  /// <summary>
  /// Saves the colour as RGB hex for whichever slot is selected, flags that slot as changed, and
  /// updates the button image and hex field. When a button is given, its text GameUI must be given
  /// too.
  /// </summary>
  private void EditorSetButtonColor(Color colorToSet, GameUI buttonToSet, GameUI textToSet) {
    switch (editorBrickColorSelected) {
      case "innerColor":
      Editor.activeBrickInnerColor = ColorUtility.ToHtmlStringRGB(colorToSet);
        break;
      case "middleColor":
        Editor.activeBrickMiddleColor = ColorUtility.ToHtmlStringRGB(colorToSet);
        break;
      case "borderColor":
        Editor.activeBrickBorderColor = ColorUtility.ToHtmlStringRGB(colorToSet);
        break;
    }
    Editor.changedBrickProperty = editorBrickColorSelected;
    if (buttonToSet != null) {
      buttonToSet.GetComponent<Image>().color = colorToSet;
      if (textToSet.textInput != null) {
        textToSet.textInput.text = ColorUtility.ToHtmlStringRGB(colorToSet);
      }
    }
  }

  /// <summary>
  /// Sets the tool and refreshes the highlighting.
  /// </summary>
  public static void EditorUpdateSelection(string newSelection) {
    editorActionSelected = newSelection;
    EditorUpdateSelection();
  }
  /// <summary>
  /// Upper-case text marks the selected tool, the colour slot and its hex field; all other elements
  /// in the menu get normal style.
  /// </summary>
  private static void EditorUpdateSelection() {
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gui.name == editorActionSelected || gui.name == editorBrickColorSelected || gui.name == editorBrickColorSelected + "Text") {
        foreach (TMPro.TextMeshProUGUI tmp in gui.textItems) {
          tmp.fontStyle = TMPro.FontStyles.UpperCase;
        }
      } else {
        foreach (TMPro.TextMeshProUGUI tmp in gui.textItems) {
          tmp.fontStyle = TMPro.FontStyles.Normal;
        }
      }
    }
    Editor.currentTool = editorActionSelected;
  }

  /* custom level pack button handling */
  public void LevelPackButtonClicked(string packName) {
    // In a free build with feature gating, packs other than daisy and tutorial open the buy menu.
    // The procedural pack starts play through ButtonClicked(1); other packs open level select.
    if (Purchasing.isFreeVersion && Purchasing.purchasingModeAddedFeatures
      && packName != "daisy" && packName != "tutorial"
    ) {
      singleton.SwitchToMenu("buyFullVersionMenu");
      return;
    }

    Level.SetLevelPack(packName);
    if (packName == "procedural") {
      ButtonClicked(1);
    } else {
      SwitchToMenu("levelSelectMenu");
    }
  }

  /// <summary>
  /// Wires explicit keyboard and gamepad navigation for a grid of gridConstraint columns, covering
  /// only buttons up to the last interactable one. Up goes one row up, or nowhere on the top row;
  /// down goes one row down or, on the last row, to the back button; left and right step by one.
  /// With 4 columns and a last index of 9, buttons 6 to 9 go down to back. Non-interactable buttons
  /// drop out of navigation, and a single button is left untouched.
  /// </summary>
  private void BuildMenuNavigation(int gridConstraint, GameUI[] selectionButtons, GameUI backButton) {
    int lastButtonIndex = 0;
    Button myButton;
    Navigation myNav;
    if (selectionButtons.Length == 1) {
      return;
    }
    for (int i = 0; i < selectionButtons.Length; i++) {
      if (selectionButtons[i].GetComponent<Button>() != null) {
        if (selectionButtons[i].GetComponent<Button>().interactable)
          lastButtonIndex = i;
      }
    }
    for (int i = 0; i < lastButtonIndex + 1; i++) {
      myButton = selectionButtons[i].GetComponent<Button>();
      if (myButton == null)
        continue;
      myNav = myButton.navigation;
      if (myButton.interactable) {
        myNav.mode = Navigation.Mode.Explicit;

        if (i < gridConstraint) {
          myNav.selectOnUp = null;
        } else {
          myNav.selectOnUp = selectionButtons[i-gridConstraint].GetComponent<Button>();
        }
        if (i > lastButtonIndex - gridConstraint) {
          myNav.selectOnDown = backButton.GetComponent<Button>();
        } else {
          myNav.selectOnDown = selectionButtons[i+gridConstraint].GetComponent<Button>();
        }

        if (i > 0) {
          myNav.selectOnLeft = selectionButtons[i-1].GetComponent<Button>();
        }  else {
          myNav.selectOnLeft = null;
        }
        if (i < lastButtonIndex) {
          myNav.selectOnRight = selectionButtons[i+1].GetComponent<Button>();
        } else {
          myNav.selectOnDown = backButton.GetComponent<Button>();
        }
      } else {  // simplify
        myNav.mode = Navigation.Mode.None;
        myNav.selectOnDown = null;
        myNav.selectOnUp = null;
        myNav.selectOnLeft = null;
        myNav.selectOnRight = null;
      }
      myButton.navigation = myNav;
    }
    if (lastButtonIndex == 0) { // ya don't wanna be next to go back, do ya
      lastButtonIndex = 1;
    }

    // The back button points up to the last interactable button, which in turn points down and
    // right to the back button.
    myButton = backButton.GetComponent<Button>();
    myNav = myButton.navigation;
    myNav.mode = Navigation.Mode.Explicit;
    myNav.selectOnUp = selectionButtons[lastButtonIndex].GetComponent<Button>();
    myNav.selectOnDown = null;
    myNav.selectOnLeft = null;
    myNav.selectOnRight = null;
    myButton.navigation = myNav;
    
    myButton = selectionButtons[lastButtonIndex].GetComponent<Button>();
    myNav = myButton.navigation;
    myNav.mode = Navigation.Mode.Explicit;
    myNav.selectOnDown = backButton.GetComponent<Button>();
    myNav.selectOnRight = backButton.GetComponent<Button>();
    myButton.navigation = myNav;
  }

  /// <summary>
  /// Sets the level grid's scroll target so the focused level or pack button comes into view. The
  /// smallest y among active buttons maps to 0 (bottom) and the largest to 1 (top); with rows at
  /// -300, -180 and -60, a button at -180 gives 0.5. Only level and pack grid buttons count, and a
  /// grid still reporting every button at 0 schedules another try next frame.
  /// </summary>
  public static void AutoScrollButtonGrid() {
    if (activeMenuObject == null)
      return;

    if (activeMenuObject.name != "levelSelectMenu" && activeMenuObject.name != "packSelectMenu")
      return;
    
    if (lastItemSelected == null)
      lastItemSelected = nextItemToSelect;
    if (lastItemSelected == null)
      return;

    if (lastItemSelected.gameObject.name != "levelButton" && lastItemSelected.gameObject.name != "packButton")
      return;

    ScrollRect scrollArea = activeMenuObject.GetComponentInChildren<ScrollRect>();
    GridLayoutGroup scrollGrid = scrollArea.GetComponentInChildren<GridLayoutGroup>();

    Debug.Log("AutoScrollButtonGrid() running for '" + activeMenuObject.name + "': scrollArea = " + scrollArea.name + ", scrollGrid = " + scrollGrid.name);

    float mostTopButtonPos = 8675309;
    float mostBottomButtonPos = -8675309;
    foreach (Button button in scrollGrid.GetComponentsInChildren<Button>()) {
      if (button.gameObject.activeSelf) {
        RectTransform rt = button.gameObject.GetComponent<RectTransform>();
        if (rt.anchoredPosition.y < mostTopButtonPos) {
          mostTopButtonPos = rt.anchoredPosition.y;
        }
        if (rt.anchoredPosition.y > mostBottomButtonPos) {
          mostBottomButtonPos = rt.anchoredPosition.y;
        }
      }
    }

    // fails if activeMenuObject is still laying out
    if (Utility.FloatEqual(mostTopButtonPos, 0) && Utility.FloatEqual(mostBottomButtonPos, 0)) {
      retryAutoScroll = true;
    }
    
    scrollArea.gameObject.GetComponent<GameUI>().normalizedVerticalTarget = Mathf.InverseLerp(
      mostTopButtonPos, // top of range
      mostBottomButtonPos, // bottom of range
      lastItemSelected.GetComponent<RectTransform>().anchoredPosition.y // Y position
    );
  }

  /// <summary>
  /// Builds pack buttons from a pool of the grid's direct children, reusing them and cloning the
  /// first one when more are needed, so the pool must hold at least one. Every pack in the list
  /// except the last gets a button with its icon, title, progress and click handler. The daisy
  /// button takes focus, navigation is wired to GoBack, and the view scrolls to the focused button.
  /// </summary>
  public void BuildPackSelectMenu() {
    if (activeMenuObject == null)
      return;

    GridLayoutGroup packGrid = packSelectMenu.GetComponentInChildren<GridLayoutGroup>();
    RectTransform scrollContent = packGrid.transform.parent.parent.parent.GetComponent<RectTransform>();
    packGrid.constraintCount = Mathf.FloorToInt(480 * (scrollContent.rect.height/scrollContent.rect.width) / 170);
    if (packGrid.constraintCount < 2)
      packGrid.constraintCount = 2;
    // The column count kept is floor(480 * width / height / 170), at least 2; a width/height ratio
    // of 1.5 gives floor(4.24) = 4.
    packGrid.constraintCount = Mathf.FloorToInt(480 * (scrollContent.rect.width/scrollContent.rect.height) / 170);
    if (packGrid.constraintCount < 2)
      packGrid.constraintCount = 2;
    GameUI[] buttonPool = packGrid.GetComponentsInChildren<GameUI>();
    int poolExtent = 0;
    foreach (GameUI button in buttonPool) {
      if (button.transform.parent == packGrid.transform) {
        poolExtent++;
      }
    }
    GameUI[] existingButtons = new GameUI[poolExtent];
    poolExtent = 0;
    foreach (GameUI button in buttonPool) {
      if (button.transform.parent == packGrid.transform) {
        existingButtons[poolExtent] = button;
        poolExtent++;
      }
    }

    string[] packsToShow = Editor.ListLevelPacks();

    // Every pool button is hidden before reuse, so packs that no longer exist leave no stale
    // buttons.
    for (int i = 0; i < existingButtons.Length; i++) {
      existingButtons[i].gameObject.SetActive(false);
      foreach (Transform iteratorTransform in existingButtons[i].gameObject.GetComponentInChildren<Transform>()) {
        if (iteratorTransform.gameObject.name == "iconImage") {
          iteratorTransform.gameObject.GetComponentInChildren<Image>().gameObject.SetActive(false);
        }
      }
    }
    GameUI lastCreatedButton;

    for (int i = 0; i < packsToShow.Length - 1; i++) {
      if (i > existingButtons.Length - 1) {
        lastCreatedButton = Instantiate(existingButtons[0]);
        lastCreatedButton.transform.SetParent(packGrid.transform, false);
        lastCreatedButton.transform.localScale = Vector3.one;
      } else {
        lastCreatedButton = existingButtons[i];
      }
      lastCreatedButton.gameObject.SetActive(true);

      if (packsToShow[i] ==  "daisy") {
        nextItemToSelect = lastCreatedButton.gameObject;
      }

      // The pack icon goes into the button's second Image, counting inactive images.
      lastCreatedButton.GetComponentsInChildren<Image>(true)[1].sprite = Editor.LoadPackIcon(packsToShow[i]);

      TMPro.TextMeshProUGUI textElem = null;
      TMPro.TextMeshProUGUI titleElem = null;
      TMPro.TextMeshProUGUI buyElem = null;

      Image buyImageElem = null;
      Image bgElem = null;

      foreach (TMPro.TextMeshProUGUI tmp in lastCreatedButton.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)) {
        if (tmp.name == "Text")
          textElem = tmp;
        else if (tmp.name == "TitleText")
          titleElem = tmp;
        else if (tmp.name == "buyBannerText") 
          buyElem = tmp;
      }

      foreach (Image img in lastCreatedButton.GetComponentsInChildren<Image>(true)) {
        if (img.name == "buyBannerImage")
          buyImageElem = img;
        else if (img.name == "levelBackground")
          bgElem = img;
      }

      buyImageElem.gameObject.SetActive(true);
      buyElem.gameObject.SetActive(true);
      bgElem.gameObject.SetActive(true);

      string[] packLayout = Editor.ListPackLevels(packsToShow[i]);
      int levels = 0;
      int levelsCleared = 0;

      // Endless pack: locked builds show ??? with the buy banner; otherwise the button shows the
      // count of procedural levels played over ??? without the banner.
      if (packsToShow[i] == "procedural") {
        if (Purchasing.isFreeVersion && Purchasing.purchasingModeAddedFeatures) {
          textElem.text = "???";
        } else {
          textElem.text = SecurePrefs.GetInt("proceduralLevels", 0).ToString("N0") + "/???";
          buyImageElem.gameObject.SetActive(false);
          buyElem.gameObject.SetActive(false);
        }
        titleElem.text = Settings.GetTranslation("Endless");
        // The pack name is copied into a per-iteration local so each listener keeps its own pack.
        string stringToSendToDelegate = packsToShow[i];
        lastCreatedButton.GetComponent<Button>().onClick.RemoveAllListeners();
        lastCreatedButton.GetComponent<Button>().onClick.AddListener(() => {lastCreatedButton.LevelPackButtonClicked(stringToSendToDelegate);});
      } else {
        string stringToSendToDelegate = packsToShow[i];
        lastCreatedButton.GetComponent<Button>().onClick.RemoveAllListeners();
        lastCreatedButton.GetComponent<Button>().onClick.AddListener(() => {lastCreatedButton.LevelPackButtonClicked(stringToSendToDelegate);});

        // Other packs show cleared over total levels, summed from Level.GetLevelComplete. The
        // tutorial shows nothing and has no background, and packs locked in a free build show only
        // the level count with the buy banner.
        foreach (string s in packLayout) {
          levels++;
          levelsCleared += Level.GetLevelComplete(packsToShow[i], s);
        }
        textElem.text = levelsCleared.ToString() + "/" + levels.ToString();
        if (packsToShow[i] == "tutorial") {
          textElem.text = "";  //  always completed
          bgElem.gameObject.SetActive(false);
        }
        //progressely make hard stuff impossible to see at first.
        buyImageElem.gameObject.SetActive(false);
        buyElem.gameObject.SetActive(false);
        if (Purchasing.isFreeVersion && Purchasing.purchasingModeAddedFeatures
          && packsToShow[i] != "daisy" && packsToShow[i] != "tutorial"
        ) {
          textElem.text = levels.ToString(); // just show us some dang numbers
          buyImageElem.gameObject.SetActive(true);
          buyElem.gameObject.SetActive(true);
        }
        titleElem.text = Utility.Capitalize(Settings.GetTranslation(packsToShow[i]));
      }
    }

    foreach (GameUI gui in packSelectMenu.GetComponentsInChildren<GameUI>()) {
      if (gui.name == "GoBack") {
        BuildMenuNavigation(packGrid.constraintCount, existingButtons, gui);
        break;
      }
    }

    // Align to current
    LayoutRebuilder.ForceRebuildLayoutImmediate(packGrid.transform as RectTransform);
    // hasInteracted is reset so the auto-scroll is allowed to run.
    hasInteracted = false;


    AutoScrollButtonGrid();
  }

  /// <summary>
  /// Builds the level grid for a pack, unlocking levels in order. Every level with glyph text stays
  /// selectable, the first level without glyphs is selectable and tinted magenta, and later levels
  /// are grey and locked. For levels with glyphs A and B and none for C and D, buttons A, B and C
  /// work and D does not. In the tutorial every level stays open, and levels after the first appear
  /// only once the tutorial has started.
  /// </summary>
  public void BuildLevelSelectMenu(string packName) {
    bool canSelect = true;
    bool hasAssignedOne = false;
    if (activeMenuObject == null)
      return;

    GridLayoutGroup levelGrid = levelSelectMenu.GetComponentInChildren<GridLayoutGroup>();
    GameUI[] buttonPoolWithGrid = levelGrid.GetComponentsInChildren<GameUI>();
    // GetComponentsInChildren returns the grid's own GameUI first, so it is dropped from the pool.
    GameUI[] buttonPool = new GameUI[buttonPoolWithGrid.Length - 1];  // less the grid
    for (int i = 1; i < buttonPoolWithGrid.Length; i++) {
      buttonPool[i-1] = buttonPoolWithGrid[i];
    }
    RectTransform scrollContent = levelGrid.transform.parent.parent.parent.GetComponent<RectTransform>();
    levelGrid.constraintCount = Mathf.FloorToInt(480 * (scrollContent.rect.height/scrollContent.rect.width) / 120);
    if (levelGrid.constraintCount < 4)
      levelGrid.constraintCount = 4;
    // The column count kept is floor(480 * width / height / 120), at least 4; a ratio of 1.5 gives
    // 6.
    levelGrid.constraintCount = Mathf.FloorToInt(480 * (scrollContent.rect.width/scrollContent.rect.height) / 120);
    if (levelGrid.constraintCount < 4)
      levelGrid.constraintCount = 4;

    string[] levelsToShow = Editor.ListPackLevels(packName);
    int levelCount = levelsToShow.Length;
    
    // Pool buttons are hidden and stripped of icons, badges and text before reuse.
    for (int i = 0; i < buttonPool.Length; i++) {
      buttonPool[i].gameObject.SetActive(false);
      foreach (Transform iteratorTransform in buttonPool[i].gameObject.GetComponentInChildren<Transform>()) {
        if (iteratorTransform.gameObject.name == "iconImage") {
          iteratorTransform.gameObject.GetComponentInChildren<Image>().gameObject.SetActive(false);
        }
        if (iteratorTransform.gameObject.name == "badges") {
          iteratorTransform.gameObject.SetActive(false);
        }
        foreach (TMPro.TextMeshProUGUI tmp in iteratorTransform.gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>()) {
          tmp.text = "";
        }
      }
    }
    GameUI lastCreatedButton;

    for (int i = 1; i < buttonPool.Length; i++) {
      buttonPool[i].gameObject.SetActive(false);
    }
    for (int i = 0; i < levelCount; i++) {  // all valid selectable levels
      if (packName == "tutorial" && i != 0) {
        if (!Level.IsTutorialStarted()) {
          break;
        }
      }


      if (i > buttonPool.Length - 1) {
        lastCreatedButton = Instantiate(buttonPool[0]);
        lastCreatedButton.name = "levelButton";
        lastCreatedButton.transform.SetParent(levelGrid.transform, false);
        lastCreatedButton.transform.localScale = Vector3.one;
      } else {
        lastCreatedButton = buttonPool[i];
      }

      lastCreatedButton.gameObject.SetActive(true);
      // Interactable state comes from canSelect before this level's glyphs are checked, so the
      // first unfinished level is still clickable. Outside the tutorial, focus ends on the last
      // selectable button.
      Button buttonComponent = lastCreatedButton.GetComponent<Button>();
      if (packName == "tutorial" && i == 0) {
        nextItemToSelect = buttonComponent.gameObject;
      }
      lastCreatedButton.currentActivateCountdown = -1;
      lastCreatedButton.activateCountdown = -1;
      buttonComponent.interactable = canSelect;
      int delegateLevel = i;
      buttonComponent.onClick.RemoveAllListeners();
      if (canSelect) {
        if (packName != "tutorial") {
          nextItemToSelect = buttonComponent.gameObject;
        }
        buttonComponent.onClick.RemoveAllListeners();
        // delegateLevel is a per-iteration copy, so each button starts its own level.
        buttonComponent.onClick.AddListener (() => { singleton.StartPlayingFromLevel (delegateLevel); } );
      }

      GameObject badgeParent = lastCreatedButton.transform.Find("badges").gameObject;
      badgeParent.SetActive(false);
      // Text children are read by order: 0 is the centre label, 1 the level number and 2 the
      // glyphs for this level.
      TMPro.TextMeshProUGUI[] scrubButtonText = lastCreatedButton.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
      scrubButtonText[2].text = Level.GetLevelGlyphs(packName, levelsToShow[i]);
      if (scrubButtonText[2].text.Length == 0) {
        if (canSelect) {
          scrubButtonText[0].color = Utility.ParseHTMLColor("#FF00FF");
          if (packName == "tutorial" && !hasAssignedOne) {
            nextItemToSelect = buttonComponent.gameObject;
            hasAssignedOne = true;
          }
        } else {
          scrubButtonText[0].color = Utility.ParseHTMLColor("#999999");
        }
        canSelect = false;
        if (packName != "tutorial") {
          scrubButtonText[0].text = "" + (i+1);
        }
        scrubButtonText[1].text = "";
        if (packName == "tutorial") {
          canSelect = true;
        }

      } else {
        // Four glyphs, or one in the tutorial, get a gold badge; other counts get a grey badge
        // with cyan text. Each goal badge shows its empty or full image depending on whether that
        // goal was met.
        if (scrubButtonText[2].text.Length == 4
          || (packName == "tutorial" && scrubButtonText[2].text.Length == 1)
        ) {
          badgeParent.gameObject.SetActive(true);
          badgeParent.GetComponent<Image>().color = Utility.ParseHTMLColor("#aa9c00");
          scrubButtonText[1].color = Utility.ParseHTMLColor("#ffea00");
          scrubButtonText[2].color = Utility.ParseHTMLColor("#ffea00");
        } else {
          Debug.Log("Got some glyphs! [" + scrubButtonText[2].text + "]");
          badgeParent.gameObject.SetActive(true);
          badgeParent.GetComponent<Image>().color = Utility.ParseHTMLColor("#888888");
          if (packName == "tutorial") {
            canSelect = true;
          }
          scrubButtonText[1].color = Utility.ParseHTMLColor("#66ffff");
          scrubButtonText[2].color = Utility.ParseHTMLColor("#66ffff");
        }
        foreach (Image badgeImage in badgeParent.GetComponentsInChildren<Image>(true)) {
          switch (badgeImage.gameObject.name) {
            case "timeEmpty":
              badgeImage.gameObject.SetActive(Level.GetLevelTimeGoalMet(packName, levelsToShow[i])   == 0);
              break;
            case "timeFull":
              badgeImage.gameObject.SetActive(Level.GetLevelTimeGoalMet(packName, levelsToShow[i])   != 0);
              break;
            case "livesEmpty":
              badgeImage.gameObject.SetActive(Level.GetLevelLivesGoalMet(packName, levelsToShow[i])  == 0);
              break;
            case "livesFull":
              badgeImage.gameObject.SetActive(Level.GetLevelLivesGoalMet(packName, levelsToShow[i])  != 0);
              break;
            case "pointsEmpty":
              badgeImage.gameObject.SetActive(Level.GetLevelCashGoalMet(packName, levelsToShow[i])   == 0);
              break;
            case "pointsFull":
              Debug.Log("cash goal: " + Level.GetLevelCashGoalMet(packName, levelsToShow[i]));
              badgeImage.gameObject.SetActive(Level.GetLevelCashGoalMet(packName, levelsToShow[i])   != 0);
              break;
          }
        }

        // Completed non-tutorial levels show only the number; tutorial levels keep the glyphs,
        // with the badge hidden.
        if (packName != "tutorial") {
          scrubButtonText[1].text = "" + (i+1);
        } else {
          scrubButtonText[1].text = "";
        }
        scrubButtonText[0].text = "";

        if (packName != "tutorial") {
          scrubButtonText[2].text = "";
        } else //clear out all overlay on the brick until level is complete
          badgeParent.SetActive(false);
      }
      // A level icon, when one exists, replaces the number text.
      foreach (Transform iteratorTransform in buttonComponent.gameObject.GetComponentInChildren<Transform>()) {
        if (iteratorTransform.gameObject.name == "iconImage") {
          Sprite attemptIcon = Editor.LoadLevelIcon(packName, levelsToShow[i]);
          if (attemptIcon != null) {
            iteratorTransform.gameObject.GetComponentInChildren<Image>(true).sprite = attemptIcon;
            iteratorTransform.gameObject.SetActive(true);
            scrubButtonText[0].text = "";
            scrubButtonText[1].text = "";
          }
        }
      }
      // Tutorial levels named after a powerup, compared in lower case, show that powerup's sprite.
      if (packName == "tutorial")
        foreach (Powerup pwrup in Powerup.templates) {
          if (levelsToShow[i] == pwrup.powerupName.ToLower()) {
            foreach (Transform iteratorTransform in buttonComponent.gameObject.GetComponentInChildren<Transform>()) {
              if (iteratorTransform.gameObject.name == "iconImage") {
                iteratorTransform.gameObject.SetActive(true);
                iteratorTransform.gameObject.GetComponentInChildren<Image>().sprite = pwrup.GetComponent<SpriteRenderer>().sprite;
              }
            }
            scrubButtonText[0].text = "";
            scrubButtonText[1].text = "";
          }
        }
    }

    foreach (GameUI gui in levelSelectMenu.GetComponentsInChildren<GameUI>()) {
      if (gui.name == "GoBackPack") {
        // Navigation is built from a fresh child list, since new buttons may have been cloned
        // above.
        buttonPoolWithGrid = levelGrid.GetComponentsInChildren<GameUI>();
        BuildMenuNavigation(levelGrid.constraintCount, buttonPoolWithGrid, gui);
        break;
      }
    }
    hasInteracted = false;

    // Align to current level
    LayoutRebuilder.ForceRebuildLayoutImmediate(levelGrid.transform as RectTransform);
    AutoScrollButtonGrid();
  }

  public void StartPlayingFromLevel(int levelToStartFrom) {
    Level.currentLevelIndex = levelToStartFrom;
  }

  /// <summary>
  /// True when any slot of the history equals the name.
  /// </summary>
  public bool BreadcrumbsContain(string menuToCheckFor) {
    for (int b = 0; b < breadcrumbs.Length; b++) {
      if (menuToCheckFor == breadcrumbs[b]) {
        return true;
      }
    }
    return false;
  }

  /* Given some trigger action, eat all the menu steps up to and including that point. */
  public bool EatBreadcrumbsIncluding(string lastCrumbToEat) {
    // Clears the history from the top down through the highest slot holding the name, so eating b
    // from [a, b, c, d] leaves [a, '', '', '']. Returns false and changes nothing when the name is
    // absent.
    bool contains = false;
    for (int b = 0; b < breadcrumbs.Length; b++) {
      if (lastCrumbToEat == breadcrumbs[b]) {
        contains = true;
      }
    }
    if (!contains) {
      return false;
    }
    for (int b = breadcrumbs.Length - 1; b >= 0; b--) {
      if (lastCrumbToEat == breadcrumbs[b]) {
        breadcrumbs[b] = "";
        return true;
      } else if (breadcrumbs[b] != "") {
        breadcrumbs[b] = "";
      }
    }
    return true;
  }

  /// <summary>
  /// Clears up to crumbsToEat non-empty slots, starting from the top; 0 or less clears nothing.
  /// </summary>
  public void EatBreadcrumbs(int crumbsToEat) {
    for (int b = breadcrumbs.Length - 1; b >= 0; b--) {
      if (crumbsToEat <= 0)
        return;
      if (breadcrumbs[b] != "") {
        breadcrumbs[b] = "";
        crumbsToEat--;
      }
    }
  }

  /// <summary>
  /// Rewrites the modal's title and message from the stored strings and re-arms its post-click
  /// action.
  /// </summary>
  public void RestoreModalMessage() {
    postClickAction = modalCurrentPostClickAction;
    foreach (TMPro.TextMeshProUGUI tmpr in modalMessageMenu.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)) {
      if (tmpr.gameObject.name == "titleText") {
        tmpr.text = Settings.GetTranslation(modalTitleCurrentString);
      }
      if (tmpr.gameObject.name == "messageText") {
        tmpr.text = Settings.GetTranslation(modalMessageCurrentString);
      }
    }
  }
  public void ShowModalMessage(string messageTitle, string messageText) {
    ShowModalMessage(messageTitle, messageText, "");
  }
  /// <summary>
  /// When input is blocked, the message is queued for CheckRemainingLerps. Otherwise the queue is
  /// cleared, the modal menu is opened, and the translated title and text are written.
  /// postClickAction is set after SwitchToMenu, so it runs on the switch that leaves the modal.
  /// </summary>
  public void ShowModalMessage(string messageTitle, string messageText, string newPostClickAction) {
    if (!canInteract) {
      nextMenu = "modal";
      nextModalMessage = messageText;
      nextModalTitle = messageTitle;
      nextModalPostClickAction = newPostClickAction;
      return;
    }
    nextMenu = "";
    nextModalMessage = "";
    nextModalTitle = "";
    nextModalPostClickAction = "";

    SwitchToMenu("modalMessageMenu");
    postClickAction = newPostClickAction;
    modalMessageCurrentString = messageText;
    modalTitleCurrentString = messageTitle;
    modalCurrentPostClickAction = newPostClickAction;
    foreach (TMPro.TextMeshProUGUI tmpr in modalMessageMenu.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)) {
      if (tmpr.gameObject.name == "titleText") {
        tmpr.text = Settings.GetTranslation(messageTitle);
      }
      if (tmpr.gameObject.name == "messageText") {
        tmpr.text = Settings.GetTranslation(messageText);
      }
    }
  }

  /// <summary>
  /// Handles game actions from menu buttons, ignored while input is blocked. With no energy left in
  /// a free energy build, actions 1, 4, 5 and 10 outside the tutorial open the out-of-energy menu.
  /// Several actions act at once and return. The rest play a sound, stop menu music and are handed
  /// to the transition, which sets status to the action number when the sweep finishes.
  /// </summary>
  public void ButtonClicked(int action) {
    if (!canInteract) {
      Debug.Log("STILL LERPING: DO NOTHING! (button action: " + action + ")");
      return;
    }

    if (nameForNeverClicked != "") {
      SecurePrefs.SetInt("buttonClicked_" + nameForNeverClicked, 1);
      SecurePrefs.Save();
    }

    if (Purchasing.isFreeVersion && Purchasing.purchasingModeLevelEnergy && Main.levelEnergyRemaining <= 0) {
      switch(action) {
        case 1: // next pack
        case 4: // next level
        case 5: // next level (old)
        case 10: // continue
          if (Level.GetLevelPackName() != "tutorial") {  // momentary level dev hack
            singleton.SwitchToMenu("outOfEnergyMenu", "nainRrgh1");
            return;
          }
          break;
        default:
          break;
      }
    }

    // invasive surgery
    if (action == 3) {
      // Resume (3) and skip (10) empty the history, hide the menu at once, restore level colours
      // and set status directly without a sweep.
      for (int b = 0; b < breadcrumbs.Length; b++) {
        breadcrumbs[b] = "";
      }
      ClearGUI();
      Foreground.ReturnToLevelColors();
      Level.tutorial = "";
      status = 3;
      return;
    } else if (action == 10) {
      for (int b = 0; b < breadcrumbs.Length; b++) {
        breadcrumbs[b] = "";
      }
      ClearGUI();
      Foreground.ReturnToLevelColors();
      status = 10;
      AudioManager.PlayUI("woohoo");
      return;
    } else if (action == 9) {
      // Action 9 sets status 6 at once and still goes on to queue 9 for the sweep.
      status = 6;
      AudioManager.PlayUI("heehee");
    } else if (action == 11) {
      AudioManager.PlayUI("heehee");
    } else if (action == 13) {  // accessibility
      // Difficulty reset: writes the three defaults, reloads every slider in the menu and bursts
      // particles over each one.
      AudioManager.PlayUI("goodPowerup");
      Settings.SetParameter("difficultyLevel", "1");
      Settings.SetParameter("gameSpeed", "1");
      Settings.SetParameter("extraLives", "3");
      foreach (GameUI slider in activeMenuObject.GetComponentsInChildren<GameUI>()) {
        if (slider.activeSlider != null) {
          slider.activeSlider.value = Settings.GetParameterFloat(slider.linkedPreference);
          ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.confettiUI, slider.uiTransform, 100, 0.75f);
          ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smokeUI, slider.uiTransform, 20, 0.75f);
        }
      }
      return;
    } else if (action == 14) {
      AudioManager.PlayUI("woohoo");
      singleton.SwitchToMenu("purchasingMenu");
      Purchasing.BeginPurchase();
      return;
    } else if (action == 15) {
      // Action 15 goes back when the root is mainMenu; otherwise it continues as action 4.
      if (rootMenu == "mainMenu") {
        singleton.SwitchToMenu("back", "nainRrgh9");
        return;
      } else
        action = 4;
    } else if (action == 4 && Level.currentLevelPackName == "tutorial") {  // invasive surgery
      // Next level inside the tutorial becomes action 18.
      AudioManager.PlayUI("buttonClick");
      action = 18;
    } else if (action == 16)  { //validate
      // A key accepted by NewLicenseKey opens the purchasing menu and requests a token; otherwise
      // a modal explains that the code is invalid.
      if (Purchasing.workingIAPManager.currentToken.NewLicenseKey(licenseMenuKeyTextbox.text)) {
        singleton.SwitchToMenu("purchasingMenu");
        Purchasing.workingIAPManager.RequestToken("purchasingMenu");
      } else {
        ShowModalMessage("Bad License Code", "This is not a valid license code. Please double-check your code and try again.");
      }
      return;
    } else if (action == 17) { //restore
      singleton.SwitchToMenu("purchasingMenu");
      Purchasing.workingIAPManager.RestorePurchases();
      return;
    } else if (action == 19) {  // rate google
      // Goes back and opens this app's store page by its application identifier.
      singleton.SwitchToMenu("back");
      Application.OpenURL("market://details?id=" + Application.identifier);
      SecurePrefs.SetInt("storePromptCount", 8675309);
      return;
    } else if (action == 20) {  // doNotBuyFullEnergy
      // Actions 20 and 21 go back while energy remains; with none left, they set status 6
      // directly.
      if (Main.levelEnergyRemaining > 0) {
        singleton.SwitchToMenu("back");
        return;
      } else {
        status = 6; //quit to level select
        AudioManager.PlayUI("nainRrgh9");
        return;
      }
    } else if (action == 21) {  // showOutOfEnergyMenu
      if (Main.levelEnergyRemaining > 0) {
        singleton.SwitchToMenu("back");
        return;
      } else {
        status = 6; //quit to level select
        AudioManager.PlayUI("nainRrgh9");
        return;
      }
    } else if (action == 22) {
      // Opens the external help page in the browser.
      Application.OpenURL("https://game.example/help/");
      AudioManager.PlayUI("woohoo");
      return;
    } else if (action == 1) {
      AudioManager.PlayUI("woohoo");
    } else {
      AudioManager.PlayUI("buttonClick");
    }
    
    AudioManager.StopAllMusic();
    currentMenuMusic = "";
    
    // Only the first action reaches the sweep; later clicks before it finishes are dropped.
    if (statusAfterTransition == 0) {
      statusAfterTransition = action;
      BeginTransition();
    }
  }

  /// <summary>
  /// Makes mainMenu the root with an empty history, records packSelectMenu in slot 0 and draws the
  /// level select menu. DrawGUI shows it only if no menu is active at that moment.
  /// </summary>
  public static void BackToLevelSelect() {
    SetRootMenu("mainMenu");
    breadcrumbs[0] = "packSelectMenu";
    DrawGUI("levelSelectMenu");
  }
  /// <summary>
  /// Sets the root menu and empties every history slot, including slot 0.
  /// </summary>
  public static void SetRootMenu(string newRoot) {
    rootMenu = newRoot;
    for (int b = 0; b < breadcrumbs.Length; b++) {
      breadcrumbs[b] = "";
    }
  }

  /// <summary>
  /// Routes resume through the first element of the active menu, so it obeys the same input block
  /// as a click.
  /// </summary>
  public static void UnpauseGame() {
    if (activeMenuObject != null && activeMenuObject.GetComponentInChildren<GameUI>() != null) {
      activeMenuObject.GetComponentInChildren<GameUI>().ButtonClicked(3); // resume
    }
  }

  public void EditorButtonClick(string action) {
  }

  /// <summary>
  /// Starts the title easter egg on every titleImage element of the active menu; Update then plays
  /// it.
  /// </summary>
  public void Egg() {
    foreach (GameUI gui in activeMenuObject.GetComponentsInChildren<GameUI>()) {
      if (gui.name == "titleImage") {
        gui.eggProgress = 5;
      }
    }
  }

  /// <summary>
  /// eggTimer counts down the current egg step; an eggProgress above 0 means the sequence is
  /// running.
  /// </summary>
  private float eggTimer = -1.0f;
  private int eggProgress = -1;
}
