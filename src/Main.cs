using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;


public class Main : MonoBehaviour
{
    private readonly float leftGamebound = -5f * gameScaleFactor;
    private readonly float rightGamebound = 5f * gameScaleFactor;
    private readonly float bottomGamebound = -7f * gameScaleFactor;
    public readonly float bottomNainGamebound = -37f * gameScaleFactor;
    private readonly float topGamebound = 5f * gameScaleFactor;
    

    private readonly float screenShakeDecay = 1.0f;

    public static readonly string versionNumber = "rc2b";
    public static readonly bool resetDataOnInstall = false;
    public static readonly bool copyLevelsOnInstall = true;
    public static bool lastFullscreenStatus = true;
    private static readonly DateTime expirationDate = new DateTime(2021, 5, 1);
    private static readonly bool prereleaseVersion = false;
    private static string debugNotice = "";
    public static readonly int levelEnergyMax = 10;
    public static readonly int levelEnergyRefreshRate=300; //in seconds
    public static int levelEnergyRemaining;
    public static DateTime levelEnergyNextRefreshTime;

    public static float timeSinceStartup=0f;
    private LoadingScreen activeLoadingScreen;
    private static bool displayedRatingScreenThisSession=false;


    public static float gameScaleFactor = 1f;
    
    public static readonly Vector3 audioListenerPosition = new Vector3(0,-4.5f,0);
    public static readonly float mobileFingerMotionModifier = 0.5f;
    public static float cameraMaxBound = 5.0f*gameScaleFactor;
    public static float cameraHeight = 0;
    public static float cameraWidth = 0;
    public static float aspectRatio = 1;

    public static bool clicking = false;
    public static float lastTouch = -100f;
    public static bool isDoubleTapLock=false;

    public static float bottomGameboundRecoveryZone = -50f * gameScaleFactor;

    public static int paddlesRemaining = 3;
    public static float paddleActive = -1;
    public static float newBallHasClicked = -1;
    public static readonly float particleCutoff = -5.0f*gameScaleFactor;

    public static bool mouseExists=false;
    public static bool touchExists=false;
    public static bool keyboardExists=false;
    public static bool joystickExists=false;

    public static bool gameRunning = false;
    
    float fpsSlownessTrigger;
    

    public static Main globalMain;

    private float startupDelay;

    private Camera workingCamera;
    private Vector3 cameraOffset;
    private TextMeshProUGUI debugTextObject;
    private Camera[] workingCameras;

    public static GameObject mouseTrackingObject;

    public static Material[] allMaterials;
    public static Sprite[] allSprites;

    public static AudioClip[] allAudioClips;
    public static AudioClip[] allMusic;

    private Resolution screenResolution;
    private float lastScreenWidth, lastScreenHeight;
    private float fpsTime, totalTicks;

    public static bool inputIsActive = false, inputHasMoved, inputTapHappened;
    private bool trackingMouse;
    public static float inputLastPosition;
    public static int inputMovingFingerID;
    public static bool ignoreMouseInputAfterPause;


    private float screenShakeAmplitude,screenShakeDuration;
    private Vector3 originalCameraPosition;

    public static float timeForeverLost=0;
    public static long allTimeScore=0;
    public static int nainsPopped=0;
    public static int totalLevels=0;
    public static int paddlesLost=0;
    
    private GameObject shieldObject;
    private ParticleSystem shieldParticles;
    private int shieldStrength = 0;

    public static long currentScore;

    private string[] brickTemplateNames;

    private float powerupTotalOdds = 0f;

    private float powerupPostTotalOdds = 0f;

    private int nainIndex;
    private int projectileIndex;
    private int powerupIndex;
    private int paddleMax, nainMax, projectileMax, powerupMax,weaponMax;
    
    
    public static int ballMax;
    public static int brickMax;
    private float nainChance = 0.05f;
    
    public static GameStat activeGameStat;
    private float levelWon = 0;
    private bool fullyLoaded = false;
    
    private float startLevelZoom;
    private bool isPaused;
    private float targetTimeScale, targetTimeScaleRate, unpauseTimeScale, targetTimeDuration;
    public static float gameTimeScale;

    public static class GameStates { public const int playing = 0, levelTimerOver = 6; }
    public int gameState = 0;
    private float ttGameOver = 0;

    public static void PauseGame() { PauseGame(!globalMain.isPaused);}
    public static void PauseGame(bool stateToSet)
    {
        if (!gameRunning)
        {
            return;
        }
        
        globalMain.targetTimeScaleRate = 0.18f;
        if (globalMain.isPaused && !stateToSet)
        {
            globalMain.targetTimeScale = globalMain.unpauseTimeScale;
            GameUI.UnpauseGame();
            globalMain.isPaused = false;
        } 
        else if(!globalMain.isPaused & stateToSet)
        {
            globalMain.unpauseTimeScale = globalMain.targetTimeScale;
            globalMain.targetTimeScale = 0.0f;
            globalMain.gameState = 5;
            globalMain.isPaused = true;
        }
    }

    public static void PromptForRating(bool ignoreCounter)
    {
        int storePromptCount = SecurePrefs.GetInt("storePromptCount", 70);
        storePromptCount--;
        SecurePrefs.SetInt("storePromptCount", storePromptCount);
        Debug.Log("user feedback request! "+storePromptCount);
        if (displayedRatingScreenThisSession)
        {
            return;
        }
        
        if (storePromptCount <= 1000)
        {
            if (storePromptCount <= 0 || ignoreCounter)
            {
                Debug.Log("Show feedback request!");
                displayedRatingScreenThisSession = true;
            }
        }
    }

    void Start()
    {
        QualitySettings.vSyncCount = 1;
        lastFullscreenStatus = Screen.fullScreen;
        Application.lowMemory += OnLowMemory;

        SecurePrefs.Load();

        //check and see if this is the first run of this version, then manage all the prefs
        if (resetDataOnInstall)
        {
            if (SecurePrefs.GetString("lastResetVersion", "") != versionNumber)
            {
                PlayerPrefs.DeleteAll();
                SecurePrefs.SetString("lastResetVersion", versionNumber);
            }
        }

        if (copyLevelsOnInstall)
        {
            if (SecurePrefs.GetString("lastLevelCopyVersion", "") != versionNumber)
            {
                SecurePrefs.SetString("lastLevelCopyVersion", "NOW");
            }
        }
        
        allTimeScore = (long) Convert.ToDouble(SecurePrefs.GetString("allTimeScore", "0"), System.Globalization.CultureInfo.InvariantCulture);
        timeForeverLost=SecurePrefs.GetFloat("timeForeverLost",0);
        nainsPopped = SecurePrefs.GetInt("nainsPopped", 0);
        totalLevels = SecurePrefs.GetInt("totalLevels", 0);
        paddlesLost = SecurePrefs.GetInt("paddlesLost", 0);
        levelEnergyRemaining = SecurePrefs.GetInt("levelEnergyRemaining", levelEnergyMax);
        levelEnergyNextRefreshTime = DateTime.Parse(SecurePrefs.GetString("lastRefresh", (DateTime.Now + TimeSpan.FromSeconds(levelEnergyRefreshRate)).ToString()));

#if !UNITY_EDITOR
        Debug.unityLogger.logEnabled = false; //turn off all logging in normal play mode
#endif
        gameRunning = false;
        
        globalMain = this;
        Cursor.SetCursor(Resources.Load<Sprite>("cursor").texture, Vector2.zero, CursorMode.Auto);
        mouseExists = false;
        touchExists = false;
        joystickExists = false;
        keyboardExists = false;

        mouseExists = Input.mousePresent;
        touchExists = Input.touchSupported;
        if(Input.GetJoystickNames().Length > 0)
        {
            joystickExists = true;
        }
        keyboardExists = true;

        Purchasing.Initialize();
        
        Physics.autoSimulation = false; //handle this in code, otherwise there's an automatic clock that is not dependent on timeScale

        Application.targetFrameRate = 60;
        cameraOffset = Camera.main.transform.position;
        debugTextObject = GameObject.Find("debugText").GetComponentInChildren<TextMeshProUGUI>();
        activeLoadingScreen = GameObject.Find("loadingScreen").GetComponent<LoadingScreen>();

        Settings.Initialize();
        

        mouseTrackingObject = new GameObject();
        mouseTrackingObject.SetActive(true);
        
        ignoreMouseInputAfterPause = false;

        workingCameras = Camera.allCameras;

        Time.timeScale = 1;

//happens in background
        AssetBundleManager.LoadAssetBundles("corehelpdesktop,corefonts,coreimages,corematerials,coreimagesnain,coreimagesbrick,coremusic,coresfx,coreui,coreuidesktop,coreuidesktopvertical,coreprefabs");
        AssetBundleManager.BeginLoadingAssets();
    }



    public static TimeSpan TimeUntilLevelEnergyRefresh()
    {
        return DateTime.Now - levelEnergyNextRefreshTime;
    }
    
    public static void LevelEnergyRefresh()
    {
        if (levelEnergyRemaining >= levelEnergyMax)
        {
            return;
        }
        
        TimeSpan tse = TimeSpan.FromSeconds(levelEnergyRefreshRate);
        while (TimeUntilLevelEnergyRefresh().TotalSeconds > 0)
        {
            levelEnergyNextRefreshTime += tse;
            levelEnergyRemaining++;
            SecurePrefs.SetInt("levelEnergyRemaining", levelEnergyRemaining);
            SecurePrefs.SetString("lastRefresh", levelEnergyNextRefreshTime.ToString());

            if (levelEnergyRemaining >= levelEnergyMax)
            {
                if (levelEnergyRemaining > levelEnergyMax)
                {
                    Debug.Log("set level energy to MAX");
                    levelEnergyRemaining = levelEnergyMax;
                    SecurePrefs.SetInt("levelEnergyRemaining", levelEnergyRemaining);
                }
                break;
            }
        }
    }
    
    public static void LevelEnergySpend()
    {
        LevelEnergySpend(1);
    }
    private static void LevelEnergySpend(int amountToSpend)
    {
        if (levelEnergyRemaining >= levelEnergyMax)
        {
            levelEnergyRemaining = levelEnergyMax-amountToSpend;
            Debug.Log("GTE max: set levelEnergyRemaining to "+levelEnergyRemaining);
            if (levelEnergyRemaining < levelEnergyMax)
            {
                levelEnergyNextRefreshTime = DateTime.Now + TimeSpan.FromSeconds(levelEnergyRefreshRate);
                SecurePrefs.SetString("lastRefresh", levelEnergyNextRefreshTime.ToString());
            }
        }
        else
        {
            levelEnergyRemaining -= amountToSpend;
            Debug.Log("less than max: set levelEnergyRemaining to "+levelEnergyRemaining);
        }
        
        SecurePrefs.SetInt("levelEnergyRemaining", levelEnergyRemaining);
    }
    
    
    private void OnLowMemory()
    {
        Debug.Log("Low memory warning!");
        Resources.UnloadUnusedAssets();
    }

    public static void ShowCursor()
    {
        ShowCursor(true, false);
    }
    
    private void OnApplicationFocus(bool focus)
    {
        PauseGame(true);
    }
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            PauseGame(true);
        }
    }

    public static void ShowCursor(bool newCursorVisibility, bool shouldLockCursor)
    {
        if (Cursor.lockState == CursorLockMode.None & shouldLockCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;    
        } 
        else if (Cursor.lockState == CursorLockMode.Locked && ! shouldLockCursor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = false;
            return;
        }
        
        if (Cursor.visible != newCursorVisibility)
        {
            Cursor.visible = newCursorVisibility;
        }
    }

    void PostLoadActions()
    {
        AudioManager.Initialize(32);
        Projectile.projectileTopSprites = PopulateSpriteArray("projectileTop");
        Projectile.projectileLinkSprites = PopulateSpriteArray("projectileLink");
        Projectile.projectileBaseSprites = PopulateSpriteArray("projectileBase");

        workingCamera = this.GetComponent<Camera>();

        foreach (Camera c in this.GetComponents<Camera>())
        {
        }
        
        LoadFromConfigFile("powerup");
        LoadFromConfigFile("ball");
        LoadFromConfigFile("brick");
        LoadFromConfigFile("projectile");
        LoadFromConfigFile("nain");
        LoadFromConfigFile("weapon");
        
        Editor.Startup();
        GameUI.Initialize();
        ParticleBurst.Initialize(8);
        Chonker.Initialize();
        
        SetCameraOrthographicSize(Main.cameraMaxBound);
        inputIsActive = false;
        inputHasMoved = false;
        inputMovingFingerID = -1;
        inputLastPosition = -1000f;
        inputTapHappened = false;
        shieldObject = Instantiate(PrefabManager.GetPrefab("ShieldEffect"), Vector3.zero, Quaternion.identity);
        shieldObject.SetActive(false);
        shieldParticles = shieldObject.GetComponent<ParticleSystem>();

        ResizeScreen();
        
        Instantiate(PrefabManager.GetPrefab("Foreground"));
        Foreground.SetForeground(new Color32(0,0,0,255),new Color32(0,0,0,255),"1","0",false);

        startupDelay = 0.1f;
        gameState = 4; //jump straight to main menu
        
        AssetBundleManager.isProcessed = true;
    }

    // Update is called once per frame
    void Update()
    {
        SecurePrefs.Save();
        if (lastFullscreenStatus != Screen.fullScreen)
        {
            lastFullscreenStatus = Screen.fullScreen;
            ResizeScreen();
        }
        
        timeSinceStartup += Time.unscaledDeltaTime;

        if (AssetBundleManager.isReady && !AssetBundleManager.isProcessed)
        {
            PostLoadActions();
            return;
        }
        else if (!AssetBundleManager.isReady)
        {
           float progress = AssetBundleManager.GetProgress();
           activeLoadingScreen.UpdateProgress(progress/2f);
           if (progress > 2.5f && !activeLoadingScreen.gameObject.activeSelf)
           {
               AssetBundleManager.isReady = true;
           }

           return;
        }
        if(debugTextObject != null)
        {
        	debugTextObject.text = debugNotice;
        }
        
        if (this.gameState == GameStates.playing)
        {
            ShowCursor(false, true);
        }
        else
        {
            ShowCursor(true, false);
            PerformEditorActions();
        }
        
        if (startupDelay > 0)
        {
            startupDelay -= Time.deltaTime;
            if (startupDelay <= 0)
            {
                startupDelay = -10f;
            }
            return;
        }

        if (shieldStrength > 0)
        {
            shieldParticles.Emit(Mathf.CeilToInt(shieldStrength*shieldStrength*20f*Time.deltaTime));
        }


        clicking = false;

        if (Input.GetButton("Fire"))
        {
            if (!ignoreMouseInputAfterPause)
            {
                clicking = true;
            }
            else
            {
                clicking = false;
            }
        }
        else
        {
            clicking = false;
        }
        
        GameUI.UpdateTransition();

        if (Camera.current != null)
        {
            mouseTrackingObject.transform.position = mouseTrackingObject.transform.position.SetVectorXY(
                Camera.current.ScreenToWorldPoint(Input.mousePosition).x,
                Camera.current.ScreenToWorldPoint(Input.mousePosition).y);
        }

        if (lastScreenWidth != Screen.safeArea.width || lastScreenHeight != Screen.safeArea.height)
        {
            ResizeScreen();
        }

        
        switch (GameUI.status)
        {
            case 1: //new game
                GameUI.ClearGUI();

                gameState = GameStates.playing;
                GameUI.SetRootMenu("pauseMenu");
                activeGameStat.gameObject.SetActive(true);

                SetCameraPosition(cameraOffset);
                StartNewGame();
                StartNextLevel();
                break;
            case 2: //from options from menu
                GameUI.ClearGUI();
                GameUI.EndTransition();
                gameState = 8;
                Editor.firstVectorScroll = Vector2.zero;
                Editor.secondVectorScroll = Vector2.zero;
                break;
            case 3: //from options from pause
                gameState = 2;
                GameUI.status = 0;
                break;
            case 4: //to main menu (no level running)
                GameUI.ClearGUI();
                GameUI.EndTransition();
                StartNextLevel();
                gameState = GameStates.playing;
                break;
            case 5: //replay the current level from the start
                GameUI.ClearGUI();
                GameUI.EndTransition();
                currentScore = 0;
                paddlesRemaining = Settings.extraLives;
                if (Settings.extraLives == 6)
                {
                    paddlesRemaining = 1000000000;
                }
                activeGameStat.SetScore(0, true);
                activeGameStat.ResetLives(false);
                GameUI.SetRootMenu("pauseMenu");
                StartNextLevel(true);
                gameState = GameStates.playing;
                isPaused = false;
                break;
            case 6: //try to play next level in level pack; or go to main menu
                GameUI.status = 0;
                GameUI.SetRootMenu("mainMenu");
                EndLevel(3.15576e+7f);
                targetTimeScale = 1f;
                Time.timeScale = 1;

                SecurePrefs.SetFloat("timeForeverLost", timeForeverLost);
                break;
            case 7: //dead, but can still move around for a few moments before gameover
                ttGameOver -= Time.deltaTime;
                if (ttGameOver <= 0)
                {
                    GameUI.status = 8;
                    gameState = 3;
                }
                break;
            case 8: //game over to main menu
                GameUI.SetRootMenu("gameOverMenu");
                GameUI.DrawGUI("gameOverMenu");
                break;
            case 9:
                GameUI.status = 0;
                gameState = 4;
                activeGameStat.gameObject.SetActive(false);

                SetCameraPosition(Vector2.zero);
                Level.ResetAll();

                GameUI.ClearGUI();
                GameUI.EndTransition();
                break;
            case 10:
                gameState = 2;
                GameUI.status = 0;
                Brick.activeCount = 0;
                break;
            case 12: //first play initial confirm
                Settings.SetParameter("hasAcceptedTerms",versionNumber);
                GameUI.status = 0;
	            gameState = 4;
                GameUI.ClearGUI();
                GameUI.EndTransition();
                break;
            case 18:
                GameUI.status = 0;
                gameState = 12;
                activeGameStat.gameObject.SetActive(false);

                SetCameraPosition(Vector2.zero);
                Level.ResetAll();

                GameUI.ClearGUI();
                GameUI.EndTransition();
                break;
            case 11:
                #if UNITY_EDITOR
                    UnityEditor.EditorApplication.isPlaying = false;
                #else
                    Application.Quit();
                #endif
                break;
        }

        if (gameState == 4)
        {
            SetCameraPosition(new Vector3(0f,0f,-10f));
            if (prereleaseVersion) {
                if (expirationDate < DateTime.Now)
                {
                    debugTextObject.text = "";
                    GameUI.DrawGUI("versionExpiredMenu");
                    return;
                }
                
                if (Settings.GetParameterString("hasAcceptedTerms") != versionNumber)
                {
                    debugTextObject.text = "";
                    GameUI.DrawGUI("testingNoticeMenu");
                    return;
                }
            } else if (Settings.GetParameterString("hasAcceptedTerms") != versionNumber) {
                Settings.SetParameter("hasAcceptedTerms",versionNumber);
            }
            
            GameUI.DrawGUI("mainMenu");
        }
        

        if (gameState == 12)
        {
            SetCameraPosition(new Vector3(0f,0f,-10f));
            GameUI.BackToLevelSelect();
            gameState = 4;
        }
	    else if (gameState == 5)
        {
           
            ignoreMouseInputAfterPause = true;
            if (Level.tutorial == "")
            {
                GameUI.DrawGUI("pauseMenu");
            }
        }


        else if (gameState == 2)
        {
            GameUI.ClearGUI();
            gameState = GameStates.playing;
            
            targetTimeScale = unpauseTimeScale;
            isPaused = false;
            
        }


        if (Editor.updateTick >= 0)
        {
            Editor.updateTick -= Time.deltaTime;
            if (Editor.updateTick <= 0)
            {
                Editor.updateTick = -1;
            }
        }


        Level.ClassUpdate();


        totalTicks++;
        fpsTime += Time.deltaTime;

        if (!fullyLoaded)
        {
            return;
        }


        if (!Utility.FloatEqual(startLevelZoom, 0f))
        {
            Time.timeScale = 0;

            
            if (startLevelZoom > 0f)
            {
                SetCameraOrthographicSize(gameScaleFactor*(workingCameras[0].orthographicSize + (Main.cameraMaxBound - workingCameras[0].orthographicSize)*0.07f));
            }
            else
            {
                SetCameraOrthographicSize(gameScaleFactor*(workingCameras[0].orthographicSize - (workingCameras[0].orthographicSize -0.01f)*0.07f));
            }

            if (workingCameras[0].orthographicSize > Main.cameraMaxBound-0.01f && startLevelZoom > 0)
            {
                SetCameraOrthographicSize(Main.cameraMaxBound);
                startLevelZoom = 0;
                Time.timeScale = 1;
            }
        }

        CameraShakeUpdate();

        if (gameState == GameStates.playing || gameState == 5)
        {
            if (Level.ReadyToPlay())
            {
                GameInputUpdate();
                GameObjectUpdate();
                timeForeverLost += Time.deltaTime;
            }
            
            GameBoundsUpdate();
            if (Utility.FloatEqual(paddleActive, -1f))
            {
                WeaponUpdate();
            }
            

            if (startLevelZoom > 0f)
            {
                Ball.pool[0].isStuck = true;
            }
        }
    }

    void SetCameraOrthographicSize(float newSize)
    {
        for (int i = 0; i < workingCameras.Length; i++)
        {
            workingCameras[i].orthographicSize = newSize;
        }
    }
    
    public Vector3 GetCameraPosition()
    {
        return workingCameras[0].transform.position;
    }

    void SetCameraPosition(Vector3 newPosition)
    {
        for (int i = 0; i < workingCameras.Length; i++)
        {
            workingCameras[i].transform.position=newPosition;
        }
    }

    public static void ForceScreenResize()
    {
        Debug.Log("Forcing screen resize on next update.");
        globalMain.lastScreenWidth++;
    }

    void ResizeScreen()
    {
        bool wasVisible = false;
        aspectRatio = (Screen.width+0f)/(Screen.height+0f);
        
        cameraOffset.x = 0;
        cameraOffset.y = 0;

        if (activeGameStat != null)
        {
            wasVisible = activeGameStat.gameObject.activeSelf;
            Destroy(activeGameStat.gameObject);
            activeGameStat = null;
        }

        
        //portrait orientation
        if (Main.aspectRatio < 1)
        {
            Main.cameraMaxBound = Main.gameScaleFactor*5f / Main.aspectRatio;
        }
        else //landscape
        {
            Main.cameraMaxBound = Main.gameScaleFactor*5f;
        }

        if (Main.aspectRatio >= 1.65)
        {
            activeGameStat = Instantiate(PrefabManager.GetPrefab<GameStat>("GameStatsSide"), Vector3.zero, Quaternion.identity);
            activeGameStat.Initialize();
            activeGameStat.SetBurstPositions(7.85f);
        }
        else if (Main.aspectRatio > 1.3)
        {
            activeGameStat = Instantiate(PrefabManager.GetPrefab<GameStat>("GameStatsSide"), Vector3.zero, Quaternion.identity);
            activeGameStat.Initialize();
            cameraOffset.x += 4.9f - 2.5f*aspectRatio;
            activeGameStat.SetBurstPositions(7.85f);
        }
        else if (Main.aspectRatio > 0.75)
        {
            activeGameStat = Instantiate(PrefabManager.GetPrefab<GameStat>("GameStats"), Vector3.zero, Quaternion.identity);
            activeGameStat.Initialize();
        }
        else
        {
            activeGameStat = Instantiate(PrefabManager.GetPrefab<GameStat>("GameStatsTop"), Vector3.zero, Quaternion.identity);
            activeGameStat.Initialize();
            cameraOffset.y += 6f-Main.cameraMaxBound;
        }

        float yAspectCompensation = (Screen.height+0f)/(Screen.safeArea.height+0f);
        float xAspectCompensation = (Screen.width+0f)/(Screen.safeArea.width+0f);
        
        //camera offset X and Y measured at 5units per screen full size
        float shiftAmountX = (((Screen.safeArea.width-Screen.safeArea.x)/2f - Screen.width/2)/Screen.width)*5;
        float shiftAmountY = (((Screen.safeArea.height-Screen.safeArea.y)/2f - Screen.height/2)/Screen.width)*5;
        
        cameraOffset.x -= shiftAmountX;
        cameraOffset.y -= shiftAmountY;
        
        if (yAspectCompensation > xAspectCompensation)
        {
            cameraMaxBound*=yAspectCompensation;
        }
        else
        {
            cameraMaxBound*=xAspectCompensation;
        }
        
        activeGameStat.gameObject.SetActive(wasVisible);
        
		
        screenResolution = Screen.currentResolution;

        lastScreenWidth = Screen.safeArea.width;
        lastScreenHeight = Screen.safeArea.height;
        
        Main.cameraHeight = Camera.main.orthographicSize*2;
        Main.cameraWidth = Camera.main.aspect * Main.cameraHeight;
        
        activeGameStat.SetScore(Main.currentScore, true);
        activeGameStat.ResetLives(false);

        string oldMenuName = "";
        if (GameUI.activeMenuObject != null)
        {
            oldMenuName = GameUI.activeMenuObject.name;
        }
        
        GameUI.ClearGUI(true);

        GameUI.DisableAllMenuItems();
        GameUI.activeMenuObject = null;
        if (Main.aspectRatio > 1)
        {
            GameUI.menuObjectGameObjects = GameUI.bundleCoreUIDesktopHorizontal.LoadAllAssets<GameObject>();
        }
        else
        {
            GameUI.menuObjectGameObjects = GameUI.bundleCoreUIDesktopVertical.LoadAllAssets<GameObject>();
        }
        GameUI.Initialize(true);

        if (oldMenuName == "modalMessageMenu")
        {
            GameUI.singleton.RestoreModalMessage();
        }
        
        if (oldMenuName != "")
        {
            GameUI.DrawGUI(oldMenuName);
        }

        
        
        originalCameraPosition = cameraOffset;
        SetCameraPosition(cameraOffset);
        SetCameraOrthographicSize(cameraMaxBound);
    }
    
    void StartNewGame()
    {
        currentScore = 0;
        paddlesRemaining = Settings.extraLives;
        if (Settings.extraLives == 6)
        {
	        paddlesRemaining = 1000000000;
        }

        
        activeGameStat.SetScore(currentScore, true);
        BeginLevel();
    }

    public static void ModifyScore(long scoreDelta)
    {
        if (scoreDelta+Main.currentScore < 0)
        {
            Main.currentScore = 0;
        }
        else
        {
            Main.currentScore += scoreDelta;
        }

        activeGameStat.SetScore(Main.currentScore);

        allTimeScore += scoreDelta;
        if (allTimeScore < 0)
        {
            allTimeScore=0;
        }
        SecurePrefs.SetString("allTimeScore", allTimeScore.ToString());
        SecurePrefs.SetFloat("timeForeverLost",timeForeverLost);
    }

    void BeginLevel()
    {
        trackingMouse = false;
        
        fullyLoaded = false;

        startLevelZoom = 0;
        isPaused = false;
        targetTimeScale = 1;
        targetTimeScaleRate = 1f;
        gameTimeScale = 1;
        Time.timeScale = 1;
        targetTimeDuration = -1;

        originalCameraPosition = transform.position;
        GameObject nullObject = new GameObject();
        nullObject.transform.position = nullObject.transform.position.SetVectorY(-30f*gameScaleFactor);


        nainChance = 0.05f;
        nainIndex = 0;
        projectileIndex = 0;
        powerupIndex = 0;
        paddleMax = 1;
        ballMax = 1;
        brickMax = 0;
        nainMax = 0;
        projectileMax = 0;
        powerupMax = 0;
        weaponMax = 0;

        levelWon = -8675309f;
        Main.currentScore = 0;
        ModifyScore(0);
        Weapon.pool = new Weapon[2];

        powerupTotalOdds = 0;
        powerupPostTotalOdds = 0;
        LoadFromConfigFile("musicInfo");
        LoadFromConfigFile("powerup");
        LoadFromConfigFile("ball");
        LoadFromConfigFile("brick");
        LoadFromConfigFile("projectile");
        LoadFromConfigFile("nain");
        LoadFromConfigFile("weapon");

        Brick.Initialize(512);
        
        ProceduralLevel.Initialize();
        
        Ball.Initialize(64);
        Paddle.Initialize(1);
        Nain.Initialize(64);
        Projectile.Initialize(64);
        Powerup.Initialize(16);
        Explosion.Initialize(64);
        ParticleBurst.Initialize(8);
        Weapon.Initialize(2);
        NumberCounter.Initialize(32);
        ShowCursor(false, true);
        
        fpsTime = 0;
        totalTicks = 0;
    }

    Sprite[] PopulateSpriteArray(string nameOfObject)
    {
        int spriteCountForArray = 0;

        for (int i = 0; i < allSprites.Length; i++)
        {
            if (allSprites[i].name.Length >= nameOfObject.Length)
            {
                if (allSprites[i].name.Substring(0, nameOfObject.Length) == nameOfObject)
                {
                    spriteCountForArray++;
                }
            }
        }

        Sprite[] newSprites = new Sprite[spriteCountForArray];

        int spriteIndex = 0;
        for (int i = 0; i < allSprites.Length; i++)
        {
            if (allSprites[i].name.Length >= nameOfObject.Length)
            {
                if (allSprites[i].name.Substring(0, nameOfObject.Length) == nameOfObject)
                {
                    newSprites[spriteIndex] = allSprites[i];
                    spriteIndex++;
                }
            }
        }

        return newSprites;
    }

    void StartNextLevel()
    {
        StartNextLevel(false);
    }
    void StartNextLevel(bool replayLevel)
    {
        SetCameraOrthographicSize(0.01f);

        if (replayLevel)
        {
            Level.ReplayLevel();
        }
        else
        {
            Level.LoadNextLevel();
        }

        ballMax = 1;
        paddleMax = 1;
        weaponMax = 0;
        nainMax = 0;
        projectileMax = 0;
        powerupMax = 0;
        levelWon = -8675309f;

        AdjustGameSpeed(1,0.48f,-1);
        shieldStrength = 0;
        
        activeGameStat.gameObject.SetActive(true);
        activeGameStat.Initialize();
        if (aspectRatio > 1.3f)
        {
            activeGameStat.SetBurstPositions(7.85f);
        }

        startLevelZoom = 1f;

        fullyLoaded = true;
        gameRunning = true;
    }

    void LoadFromConfigFile(string thingToLoad)
    {
        GameObject newGameObject;

        TextAsset fileAsset =
            Resources.Load("config/" + thingToLoad+"s", typeof(TextAsset)) as TextAsset;
        if (fileAsset == null)
        {
            fileAsset =
                Resources.Load("config/" + thingToLoad, typeof(TextAsset)) as TextAsset;
        }

        string[] stringsSplitByTilde = fileAsset.text.Split("~"[0]);

        switch (thingToLoad)
        {
            case "musicInfo":
                MusicInfo.templates = new MusicInfo[stringsSplitByTilde.Length];
                break;
            case "powerup":
                Utility.DestroyPool(Powerup.templates);
                Powerup.templates = new Powerup[stringsSplitByTilde.Length];
                break;
            case "weapon":
                Utility.DestroyPool(Weapon.templates);
                Weapon.templates = new Weapon[stringsSplitByTilde.Length];
                break;
            case "ball":
                Utility.DestroyPool(Ball.templates);
                Ball.templates = new Ball[stringsSplitByTilde.Length];
                break;
            case "nain":
                Utility.DestroyPool(Nain.templates);
                Nain.templates = new Nain[stringsSplitByTilde.Length];
                break;
            case "projectile":
                Utility.DestroyPool(Projectile.templates);
                Projectile.templates = new Projectile[stringsSplitByTilde.Length];
                break;
            case "brick":
                Utility.DestroyPool(Brick.templates);
                Brick.templates = new Brick[stringsSplitByTilde.Length];
                brickTemplateNames = new string[stringsSplitByTilde.Length];
                break;
        }


        for (int i = 0; i < stringsSplitByTilde.Length; i++)
        {
            switch (thingToLoad)
            {
                case "powerup":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Powerup"), Vector3.zero,
                        Quaternion.identity);
                    Powerup.templates[i] = newGameObject.GetComponent<Powerup>();
                    Powerup.templates[i].SetFromJson(stringsSplitByTilde[i]);

                    Powerup.templates[i].powerupOdds = Powerup.templates[i].powerupOdds +
                                                       -Powerup.templates[i].difficultyModifier *
                                                       (1f - Settings.difficultyLevel);
                    if (Purchasing.isFreeVersion && Powerup.templates[i].fullVersionOnly && Purchasing.purchasingModeAddedFeatures)
                    {
                        Powerup.templates[i].powerupOdds = 0f;
                    }

                    if (Powerup.templates[i].powerupOdds < 0f)
                    {
                        Powerup.templates[i].powerupOdds = 0f;
                    }

                    powerupTotalOdds += Powerup.templates[i].powerupOdds;
                    powerupPostTotalOdds += Powerup.templates[i].postPlayOdds;
                    break;

                case "musicInfo": 
                    MusicInfo.templates[i] = new MusicInfo();
                    JsonUtility.FromJsonOverwrite(stringsSplitByTilde[i], MusicInfo.templates[i]);
                    break;
                
                case "weapon":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Weapon"), Vector3.zero,
                        Quaternion.identity);
                    Weapon.templates[i] = newGameObject.GetComponent<Weapon>();
                    Weapon.templates[i].SetFromJson(stringsSplitByTilde[i]);
                    break;

                case "ball":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Ball"), Vector3.zero,
                        Quaternion.identity);
                    Ball.templates[i] = newGameObject.GetComponent<Ball>();
                    Ball.templates[i].SetFromJson(stringsSplitByTilde[i]);
                    break;
                case "projectile":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Projectile"), Vector3.zero,
                        Quaternion.identity);
                    Projectile.templates[i] = newGameObject.GetComponent<Projectile>();
                    Projectile.templates[i].SetFromJson(stringsSplitByTilde[i]);
                    break;
                case "nain":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Nain"), Vector3.zero,
                        Quaternion.identity);
                    Nain.templates[i] = newGameObject.GetComponent<Nain>();
                    Nain.templates[i].SetFromJson(stringsSplitByTilde[i]);
                    break;

                case "brick":
                    newGameObject = Instantiate(PrefabManager.GetPrefab("Brick2D"), Vector3.zero,
                        Quaternion.identity);
                    Brick.templates[i] = newGameObject.GetComponent<Brick>();
                    Brick.templates[i].SetFromJson(stringsSplitByTilde[i]);
                    brickTemplateNames[i] = Brick.templates[i].brickName;
                    Brick.templates[i].EndBrick();
                    break;
            }
        }
    }


    private void WeaponUpdate()
    {
        
        
        if (Input.GetMouseButtonUp(0) || Input.GetButtonUp("Fire"))
        {
            ignoreMouseInputAfterPause = false;
        }

        if (newBallHasClicked > 0)
        {
            newBallHasClicked -= Time.deltaTime;
            Ball.pool[0].isStuck = true;
            clicking = false;
        }
        else
        {
            if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire"))
            {
                if (!ignoreMouseInputAfterPause)
                {
                    newBallHasClicked = -1;

                }
            }

        }

        
        
        if (clicking)
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].isStuck)
                {
                    Ball.pool[i].isStuck = false;
                }
            }
        }
        
        
        
        for (int i = 0; i < weaponMax; i++)
        {
            if (Weapon.pool[i].gameObject.activeSelf)
            {
                Weapon.pool[i].gameObject.transform.position = Weapon.pool[i].gameObject.transform.position.SetVector
                (Paddle.pool[0].gameObject.transform.position.x+Weapon.pool[i].paddleOffsetX*Paddle.pool[0].gameObject.transform.localScale.x,
                    Paddle.pool[0].gameObject.transform.position.y+Weapon.pool[i].paddleOffsetY,
                    Paddle.pool[0].gameObject.transform.position.z+Weapon.pool[i].paddleOffsetZ);
                if (Weapon.pool[i].firingWeapon)
                {
                    Weapon.pool[i].cooldown -= Time.deltaTime;
                    if (Weapon.pool[i].cooldown <= 0)
                    {
                        Weapon.pool[i].cooldown = 0f;
                        if (clicking || isDoubleTapLock)
                        {
                            if (levelWon < -10000f)
                            {
                            Weapon.pool[i].FireWeapon();
                            int balls = Weapon.pool[i].ballsPerShot;
                            for (int j = 0; j < Ball.pool.Length; j++)
                            {
                                if (!Ball.pool[j].gameObject.activeSelf)
                                {
                                    Ball.pool[j].CloneFromTemplate(Weapon.pool[i].ballTemplate);

                                    Ball.pool[j].SetBallSpeeds(
                                        Random.Range(Weapon.pool[i].ballTemplate.minSpeed, Weapon.pool[i].ballTemplate.maxSpeed),
                                         Weapon.pool[i].ballTemplate.minSpeed,Weapon.pool[i].ballTemplate.maxSpeed+Weapon.pool[i].spread,true);

                                    Ball.pool[j].Reposition(
                                        Weapon.pool[i].gameObject.transform.position.x,
                                        Weapon.pool[i].gameObject.transform.position.y + 0.15f);
                                        
                                    Ball.pool[j].wiggleFactor = -200f;
                                    
                                    if (Ball.pool[j].workingBounds.min.x < leftGamebound)
                                    {
                                        Ball.pool[j].Reposition(
                                            leftGamebound + Ball.pool[j].workingBounds.extents.x+0.015f,
                                            Weapon.pool[i].gameObject.transform.position.y + 0.15f);
                                    }
                                    if (Ball.pool[j].workingBounds.max.x > rightGamebound)
                                    {
                                        Ball.pool[j].Reposition(
                                            rightGamebound - Ball.pool[j].workingBounds.extents.x-0.015f,
                                            Weapon.pool[i].gameObject.transform.position.y + 0.15f);
                                    }

                                    Ball.pool[j].SetBallAngle(Weapon.pool[i].fireAngle+Random.value*Weapon.pool[i].spread*2f-Weapon.pool[i].spread);

                                    Ball.pool[j].MakeLive();
                                    if (ballMax < j + 1)
                                    {
                                        ballMax = j + 1;
                                    }

                                    balls--;
                                    if (balls <= 0)
                                    {
                                        break;
                                    }
                                }
                            }

                            int altWeapon;
                            if (i == weaponMax - 1)
                            {
                                altWeapon = 0;
                            }
                            else
                            {
                                altWeapon = i+1;
                            }

                            Weapon.pool[i].cooldown = Weapon.pool[i].rateOfFire;
                            Weapon.pool[altWeapon].cooldown = Weapon.pool[altWeapon].rateOfFire;
                            Weapon.pool[i].firingWeapon = false;
                            Weapon.pool[altWeapon].firingWeapon = true;
                            return;
                            }
                        }
                    }
                }
            }
        }
    }

    public void AddShake(float amplitudeToAdd, float durationToAdd)
    {
        screenShakeAmplitude = amplitudeToAdd*Main.gameScaleFactor*Settings.screenshake;
        screenShakeDuration = durationToAdd;
    }

    private void CameraShakeUpdate()
    {
        if (screenShakeAmplitude > 0.001)
        {
            Vector3 goalPos = UnityEngine.Random.insideUnitSphere * screenShakeAmplitude * Time.timeScale;
            for (int i = 0; i < workingCameras.Length; i++)
            {
                workingCameras[i].transform.position = originalCameraPosition+goalPos;
            }
            
            screenShakeDuration -= Time.deltaTime*screenShakeDecay*Time.timeScale;
            if (screenShakeDuration < 1f)
            {
                if (screenShakeAmplitude > 1f*Main.gameScaleFactor)
                {
                    screenShakeAmplitude *= 0.82f;
                }
                else if (Time.timeScale <= 1)
                {
                    screenShakeAmplitude *= 0.82f * Time.timeScale;
                }
                else
                {
                    screenShakeAmplitude *= 0.82f;
                }
            }
        }
        else
        {
            screenShakeDuration = 0.0f;
            screenShakeAmplitude = 0f;
            for (int i = 0; i < workingCameras.Length; i++)
            {
                workingCameras[i].transform.position=originalCameraPosition;
            }
        }
    }

    void GameInputUpdate()
    {
        int i;




        //movement increment of paddle
        float gameInput = 0f;
        float chordInput = 0f;
        int chord = 0;
        gameInput = 0;


        gameInput += Input.GetAxis("Horizontal") * Main.gameScaleFactor * Settings.sensitivity;

        if (!trackingMouse && !Utility.FloatEqual(gameInput, 0f))
        {
            gameInput = 0f;
            trackingMouse = true;
        }

        if (Paddle.pool[0] != null)
        {
            Paddle.pool[0].lastX = Paddle.pool[0].gameObject.transform.position.x;
            if (!isPaused)
            {
                if (Paddle.pool[0].jitterLevel > 0f)
                {
                    for (i = 0; i < ballMax; i++)
                    {
                        if (Ball.pool[i].isStuck)
                        {
                            Ball.pool[i].isStuck = false;
                            Ball.pool[i].velocity = Vector2.down * Ball.pool[i].velocity.magnitude;
                        }
                    }
                    if (Paddle.pool[0].jitterLevel < 30f)
                    {
                        float shakyWeirdWeight = (50f-Paddle.pool[0].jitterLevel*Settings.difficultyLevel)/50f;
                        
                        shakyWeirdWeight = Mathf.Clamp01(shakyWeirdWeight*(Settings.difficultyLevel - 0.25f));
                        
                        Paddle.pool[0].gameObject.transform.position = Paddle.pool[0].gameObject.transform.position.ShiftVectorX(
                            gameInput * Level.mouseControlFactor*shakyWeirdWeight);
                        AddShake(0.05f, 0.1f);
                    }
                     
                }
                else
                {
                    Paddle.pool[0].gameObject.transform.position = Paddle.pool[0].gameObject.transform.position.ShiftVectorX(
                        gameInput * Level.mouseControlFactor);
                }
            }
        }

        


        if (Input.GetButtonDown("Chord0")) { chord = chord + 1; }
        if (Input.GetButtonDown("Chord1")) { chord = chord + 1; chordInput += 0.111111f; }
        if (Input.GetButtonDown("Chord2")) { chord = chord + 1; chordInput += 0.222222f; }
        if (Input.GetButtonDown("Chord3")) { chord = chord + 1; chordInput += 0.333333f; }
        if (Input.GetButtonDown("Chord4")) { chord = chord + 1; chordInput += 0.444444f; }
        if (Input.GetButtonDown("Chord5")) { chord = chord + 1; chordInput += 0.555555f; }
        if (Input.GetButtonDown("Chord6")) { chord = chord + 1; chordInput += 0.666666f; }
        if (Input.GetButtonDown("Chord7")) { chord = chord + 1; chordInput += 0.777777f; }
        if (Input.GetButtonDown("Chord8")) { chord = chord + 1; chordInput += 0.888888f; }
        if (Input.GetButtonDown("Chord9")) { chord = chord + 1; chordInput += 1; }

        if(chord > 0)
        {
            Paddle.pool[0].gameObject.transform.position = Paddle.pool[0].gameObject.transform.position.SetVectorX(
                -Main.cameraMaxBound + 2 * Main.cameraMaxBound * (chordInput / chord));
        }

        if (Input.GetButtonDown("Pause"))
        {
            PauseGame();
        }
        

        if (!Utility.FloatEqual(targetTimeDuration, -1f))
        {
            targetTimeDuration -= Time.deltaTime;
            if (targetTimeDuration <= 0f)
            {
                targetTimeDuration = -1f;
                targetTimeScale = 1f;
                unpauseTimeScale = 1f;
            }
        }
        
        if (!Utility.FloatEqual(targetTimeScale, Time.timeScale))
        {
            Time.timeScale += (targetTimeScale - Time.timeScale) * targetTimeScaleRate;
            if (Mathf.Abs(targetTimeScale - Time.timeScale) < 0.005f)
            {
                Time.timeScale = targetTimeScale;
            }
        }
    }

    public void AdjustGameSpeed(float newTargetSpeed)
    {
        AdjustGameSpeed(newTargetSpeed, 0.02f, 10f* newTargetSpeed);
    }
    public void AdjustGameSpeed(float newTargetSpeed, float newTargetRate, float newSpeedDuration)
    {
        targetTimeScaleRate = newTargetRate;
        targetTimeScale = newTargetSpeed;
        targetTimeDuration = newSpeedDuration;
    }

    void GameBoundsUpdate()
    {
        for (int i = 0; i < paddleMax; i++)
        {
            //paddle bounds
            if (Paddle.pool[i].gameObject.transform.position.x - Paddle.pool[i].workingBounds.extents.x < leftGamebound)
            {
                Paddle.pool[i].gameObject.transform.position = Paddle.pool[i].gameObject.transform.position.SetVectorX(leftGamebound+ Paddle.pool[i].workingBounds.extents.x);
            }
            else if (Paddle.pool[i].gameObject.transform.position.x + Paddle.pool[i].workingBounds.extents.x > rightGamebound)
            {
                Paddle.pool[i].gameObject.transform.position = Paddle.pool[i].gameObject.transform.position.SetVectorX(rightGamebound- Paddle.pool[i].workingBounds.extents.x);
            }
        }

        for (int i = 0; i < nainMax; i++)
        {

            if (Nain.pool[i].gameObject.activeSelf)
            {
                if (Nain.pool[i].gameObject.transform.position.x - Nain.pool[i].workingBounds.extents.x < leftGamebound)
                {
                    Nain.pool[i].gameObject.transform.position = Nain.pool[i].gameObject.transform.position.SetVectorX(leftGamebound+ Nain.pool[i].workingBounds.extents.x);
                    Nain.pool[i].velocity = Nain.pool[i].velocity.SetVectorX(Mathf.Abs(Nain.pool[i].velocity.x));
                }
                else if (Nain.pool[i].gameObject.transform.position.x + Nain.pool[i].workingBounds.extents.x > rightGamebound)
                {
                    Nain.pool[i].gameObject.transform.position = Nain.pool[i].gameObject.transform.position.SetVectorX(rightGamebound- Nain.pool[i].workingBounds.extents.x);
                    Nain.pool[i].velocity = Nain.pool[i].velocity.SetVectorX(-Mathf.Abs(Nain.pool[i].velocity.x));
                }

                if (Nain.pool[i].gameObject.transform.position.y - Nain.pool[i].workingBounds.extents.y < bottomNainGamebound)
                {
                    Nain.pool[i].gameObject.transform.position = Nain.pool[i].gameObject.transform.position.SetVectorY(Main.bottomGameboundRecoveryZone);
                    Nain.pool[i].EndNain();
                }

            }
        }

        
        for (int i = 0; i < projectileMax; i++)
        {

            if (Projectile.pool[i].gameObject.activeSelf)
            {
                if (Projectile.pool[i].gameObject.transform.position.y - Projectile.pool[i].workingCollider.bounds.extents.y < bottomGamebound)
                {
                    Projectile.pool[i].DestroyProjectile(true);
                }
            }
        }


        for (int i=0;i<powerupMax;i++)
        {
            if (Powerup.pool[i].workingCollider != null)
            {
                if (Powerup.pool[i].gameObject.transform.position.x - Powerup.pool[i].workingCollider.bounds.extents.x <
                    leftGamebound)
                {
                    Powerup.pool[i].velocity = Powerup.pool[i].velocity.SetVectorX(
                        Mathf.Abs(Powerup.pool[i].velocity.x));
                }
                else if (Powerup.pool[i].gameObject.transform.position.x + Powerup.pool[i].workingCollider.bounds.extents.x >
                         rightGamebound)
                {
                    Powerup.pool[i].transform.position = Powerup.pool[i].transform.position.SetVectorX(
                        rightGamebound - Powerup.pool[i].workingCollider.bounds.extents.x);
                    Powerup.pool[i].velocity = Powerup.pool[i].velocity.SetVectorX(
                        -Mathf.Abs(Powerup.pool[i].velocity.x));
                }

                if (Powerup.pool[i].gameObject.transform.position.y - Powerup.pool[i].workingCollider.bounds.extents.y <
                    bottomGamebound)
                {
                    Powerup.pool[i].gameObject.SetActive(false);
                }
            }
        }

        
        for (int i = 0; i < ballMax; i++)
        {
            if (Ball.pool[i].isLive)
            {
                
                //ball bounds
                if (Ball.pool[i].isStuck)
                {
                    Ball.pool[i].gameObject.transform.position = Ball.pool[i].gameObject.transform.position.SetVectorXY
                        (Paddle.pool[0].transform.position.x - Ball.pool[i].stuckXOffset,
                            Paddle.pool[0].transform.position.y + Ball.pool[i].scale / 4);
                }

                if (Ball.pool[i].explodeNow)
                {
                    Ball.pool[i].explodeNow = false;
                    for (int j = 0; j < Explosion.firePool.Length; j++)
                    {
                    
                        if (!Explosion.firePool[j].gameObject.activeSelf)
                        {
                            Explosion.firePool[j].StartExplosion(Ball.pool[i].gameObject.transform,80);
                            AddShake(0.2f, 1);
                            break;
                        }
                    }
                }

                if (Ball.pool[i].workingBounds.min.x < leftGamebound)
                {
                    Ball.pool[i].gameObject.transform.position = Ball.pool[i].gameObject.transform.position.SetVectorX
                        (leftGamebound +Ball.pool[i].workingBounds.extents.x);
                    Ball.pool[i].velocity = Utility.SetVectorX(Ball.pool[i].velocity,
                        Mathf.Abs(Ball.pool[i].velocity.x));
                    Ball.pool[i].BallHasStruckSomething(0f);
                    
                }
                else if (Ball.pool[i].gameObject.transform.position.x + Ball.pool[i].workingBounds.extents.x >
                         rightGamebound)
                {
                    Ball.pool[i].gameObject.transform.position = Ball.pool[i].gameObject.transform.position.SetVectorX
                        (rightGamebound -Ball.pool[i].workingBounds.extents.x);
                    Ball.pool[i].velocity = Utility.SetVectorX(Ball.pool[i].velocity,
                        -Mathf.Abs(Ball.pool[i].velocity.x));
                    Ball.pool[i].BallHasStruckSomething(0f);
                }

                if (Ball.pool[i].gameObject.transform.position.y + Ball.pool[i].workingBounds.extents.y >
                    topGamebound)
                {
                    Ball.pool[i].BallHasStruckSomething(0f);
                    if (Ball.pool[i].survivalCount != 0)
                    {
                        Ball.pool[i].transform.position = Ball.pool[i].transform.position.SetVectorY
                            (topGamebound - Ball.pool[i].workingBounds.extents.y);
                        Ball.pool[i].velocity = Utility.SetVectorY(Ball.pool[i].velocity,
                            -Mathf.Abs(Ball.pool[i].velocity.y));
                    }
                }
                
                //shield
                else if (Ball.pool[i].gameObject.transform.position.y - Ball.pool[i].workingBounds.extents.y <
                         shieldObject.transform.position.y && shieldStrength > 0 && Ball.pool[i].velocity.y < 0)
                {
                    shieldStrength = Mathf.Clamp(shieldStrength-1,0,3);
                    if (Ball.pool[i].isBrickplow == 0)
                    {
                        Ball.pool[i].velocity =
                            Utility.SetVectorY(Ball.pool[i].velocity, Mathf.Abs(Ball.pool[i].velocity.y));
                    }
                    else
                    {
                        ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke, Ball.pool[i].gameObject.transform, 60,1f);
                    }
                    ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.warp, Ball.pool[i].gameObject.transform, 60,1f);
                }

                else if (Ball.pool[i].gameObject.transform.position.y - Ball.pool[i].workingBounds.extents.y <
                         bottomGamebound)
                {
                    Ball.pool[i].EndBall(false);
                }
            }
        }
    }


    private void EndLevel(float levelWonDelay)
    {
        for (int i = 0; i < Ball.pool.Length; i++)
        {
            if (Ball.pool[i].isLive)
            {
                Ball.pool[i].EndBall(false);
            }
        }

        levelWon = levelWonDelay;
        gameRunning = false;
        
        AudioManager.StopAllMusic();
    }


    void GameObjectUpdate()
    {
        if (Random.value * 5 < nainChance * Time.timeScale)
        {
            AddNainAttempt();
        }

        if (levelWon > -100)
        {
            levelWon -= Time.deltaTime;

            if (levelWon <= 0)
            {
                levelWon = 0;
                if (!Nain.NainsFalling() && !Powerup.PowerupsFalling())
                {
                    gameState = GameStates.levelTimerOver;

                    if (Purchasing.isFreeVersion && Purchasing.purchasingModeAddedFeatures)
                    {
                        if (Level.levelsUntilBuyPrompt == 0 && Purchasing.purchasingReady)
                        {
                            GameUI.DrawGUI("buyFullVersionMenu");
                            AudioManager.StopAllMusic();

                            if (!Level.HasLevelBeenCleared)
                            {
                                AudioManager.Play("levelEndHit");
                            }
                        }
                        else
                        {
                            if (Level.currentLevelPackName == "procedural" || Level.currentLevelPackName == "tutorial")
                            {
                                GameUI.DrawGUI("levelClearNoStatsMenu");
                            }
                            else
                            {
                                GameUI.DrawGUI("levelClearMenu");
                            }
                            AudioManager.StopAllMusic();

                            if (!Level.HasLevelBeenCleared)
                            {
                                AudioManager.Play("levelEndHit");
                            }

                            Level.FinishLevel();
                            PromptForRating(false);
                        }
                    }
                    else
                    {
                        if (Level.currentLevelPackName == "procedural" || Level.currentLevelPackName == "tutorial")
                        {
                            GameUI.singleton.SwitchToMenu("levelClearNoStatsMenu", "");
                        }
                        else
                        {
                            GameUI.singleton.SwitchToMenu("levelClearMenu", "");
                        }

                        AudioManager.StopAllMusic();

                        if (!Level.HasLevelBeenCleared)
                        {
                            AudioManager.Play("levelEndHit");
                        }

                        Level.FinishLevel();
                        PromptForRating(false);
                    }
                }
            }
        }
        else
        {
            Level.elapsedTime += Time.deltaTime;
        }
        
        

        //nothing left? release the nains and end the level
        if (!Brick.BricksLiving() && levelWon < -100000)
        {
            foreach (Nain n in Nain.pool)
            {
                if (n.gameObject.activeSelf && !n.isFalling)
                {
                    n.SmackedByObject();
                }
            }

            
	        for (int i = 0; i < Weapon.pool.Length; i++)
	        {
	            if (Weapon.pool[i].gameObject.activeSelf)
	            {
		            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke,Weapon.pool[i].gameObject.transform,20,Weapon.pool[i].gameObject.transform.localScale.x);
		            Weapon.pool[i].gameObject.SetActive(false);
	            }
	        }

        
	        //increment level plays
	        totalLevels ++;
	        SecurePrefs.SetInt("totalLevels", totalLevels);

	        EndLevel(3f);
 
            AudioManager.PlayMusic("levelEndMusic1");

	       
        }


        //no more balls? lose a life; no lives left? Observe the work of a master, bow down before him.
        if (Ball.activeCount == 0 && levelWon < -100000 && paddleActive < 0)
        {
            AdjustGameSpeed(1, 0.22f, -1);
            for (int i = 0; i < Ball.pool.Length; i++)
            {
                if (Ball.pool[i].isLive)
                {
                    Ball.pool[i].EndBall(false);
                }
            }

            for (int i = 0; i < Paddle.pool.Length; i++)
            {
                if (Paddle.pool[i].gameObject.activeSelf && Level.ReadyToPlay()) //do not play explosion noises while the level is opening or closing up shop
                {
                    AddShake(1.5f, 1.2f);
                    Paddle.pool[i].EndPaddle();
                    Level.lostLives++;
                    AudioManager.ChangeSpeedAllMusic(0f, 0.007f);
                    Nain.AllNainsDoSomething("laugh", 1f, 1.5f);

                    paddlesLost++;
                    SecurePrefs.SetInt("paddlesLost", paddlesLost);
                }
            }

            for (int i = 0; i < Weapon.pool.Length; i++)
            {
                Weapon.pool[i].gameObject.SetActive(false);
            }

            if (paddlesRemaining > 0)
            {
                if (Level.currentLevelPackName == "procedural")
                {
                    SecurePrefs.SetString("proceduralScore", currentScore.ToString());
                    SecurePrefs.SetInt("proceduralLives", paddlesRemaining - 1);
                    SecurePrefs.SetInt("proceduralTime",SecurePrefs.GetInt("proceduralTime", 0)+(int)Level.elapsedTime);
                }
                AdjustGameSpeed(1, 0.22f, -1);
                paddleActive = 1f;
                AdjustGameSpeed(1, 0.48f, -1);

                Level.StartNewPaddle(-1, 4.5f);
            }
            else if (GameUI.status != 7 && GameUI.status != 8)
            {
                if (Level.currentLevelPackName == "procedural")
                {
                    SecurePrefs.SetString("proceduralScore", currentScore.ToString());
                    SecurePrefs.DeleteKey("proceduralLives");
                    SecurePrefs.SetInt("proceduralTime",SecurePrefs.GetInt("proceduralTime", 0)+(int)Level.elapsedTime);
                }
                
                GameUI.status = 7;
                ttGameOver = 3f;
                return;
            }
        }


        if (paddleActive > 0)
        {
            newBallHasClicked = 0.2f;
            paddleActive -= Time.deltaTime;
            if (paddleActive <= 0)
            {
                paddleActive = -1;
                if (targetTimeDuration > 0)
                {
                    targetTimeDuration=0.001f;
                }
            }
        }

        Paddle.pool[0].workingBounds.center = Paddle.pool[0].gameObject.transform.position;
        for (int i = 0; i < Ball.pool.Length; i++)
        {
            if (Ball.pool[i].isLive)
            {
                Paddle.pool[0].TestSpeedyBallCollision(Ball.pool[i]);
            }
        }
        
        for (int i = 0; i < Brick.pool.Length; i++)
        {
            if (Brick.pool[i].hp == 0 && Brick.pool[i].gameObject.activeSelf)
            {
                
                ModifyScore(Brick.pool[i].pointValue);
                if (Brick.pool[i].isExplosive)
                {
                    for (int j = 0; j < Explosion.firePool.Length; j++)
                    {
                        
                        if (!Explosion.firePool[j].gameObject.activeSelf)
                        {
                            Explosion.firePool[j].StartExplosion(Brick.pool[i].gameObject.transform, 40);
                            AddShake(0.5f, 1);
                            break;
                        }
                    }
                }

                if (UnityEngine.Random.value < Brick.pool[i].powerupOdds + Brick.pool[i].powerupOdds * (1f - Settings.difficultyLevel))
                {
                    if (Settings.difficultyLevel < 0.5f)
                    {
                        if (Brick.pool[i].powerupOdds >= 0.999f)
                        {
                            //always generate powerups that have extremely high odds early on
                            GeneratePowerup(Brick.pool[i].gameObject.transform);
                        }
                        else
                        {
                            if (!Powerup.PowerupsFalling() && UnityEngine.Random.value*0.5f < Settings.difficultyLevel)
                            {
                                GeneratePowerup(Brick.pool[i].gameObject.transform);
                            }
                        }
                        
                    }
                    else
                    {
                        GeneratePowerup(Brick.pool[i].gameObject.transform);
                    }
                }
                
                ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.star,Brick.pool[i].gameObject.transform,10,Brick.pool[i].gameObject.transform.localScale.x/1.600f,Brick.pool[i].gameObject.transform.localScale.x/1.600f);
                ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke,Brick.pool[i].gameObject.transform,30,Brick.pool[i].gameObject.transform.localScale.x/1.600f,Brick.pool[i].gameObject.transform.localScale.x/1.600f);
                Brick.pool[i].EndBrick();

            }
        }


        for (int i = 0; i < nainMax; i++)
        {
            if (Nain.pool[i].gameObject.activeSelf)
            {
                if (Nain.pool[i].workingBounds.min.x < leftGamebound)
                {
                    Nain.pool[i].velocity = Nain.pool[i].velocity.SetVectorX(Mathf.Abs(Nain.pool[i].velocity.x));
                }
                else if (Nain.pool[i].workingBounds.max.x > rightGamebound)
                {
                    Nain.pool[i].velocity = Nain.pool[i].velocity.SetVectorX(-Mathf.Abs(Nain.pool[i].velocity.x));
                }

                if (Nain.pool[i].bounceCount >= Nain.pool[i].bounceCountMax || Nain.pool[i].popNow)
                {
                    if ((Nain.pool[i].velocity.y <= 0 && Nain.pool[i].isLive) || Nain.pool[i].popNow)
                    {
                        nainIndex = i;
                        PopNain();
                    }
                }

                
                if (Nain.pool[i].activeProjectile == null)
                {
                    if (UnityEngine.Random.value < Nain.pool[i].projectileCreateChance * Time.timeScale)
                    {
                        if (!Nain.pool[i].isFalling)
                        {
                            if (Nain.pool[i].ttEmerge < 0)
                            {
                                nainIndex = i;
                                AddProjectileAttempt();
                            }
                        }
                    }
                }
            }
        }


        if (gameState != GameStates.levelTimerOver)
        {
            for (int i = 0; i < projectileMax; i++)
            {
                if (Projectile.pool[i].gameObject.activeSelf)
                {
                    if (Projectile.pool[i].activeNain != null)
                    {
                        Projectile.pool[i].ConsiderThrow(Paddle.pool[0]);
                    }
                }
            }
        }
        for (int i = 0; i < powerupMax; i++)
        {
            if (Powerup.pool[i].gameObject.activeSelf)
            {
                if (Powerup.pool[i].workingBounds.Intersects(Paddle.pool[0].workingBounds) && Paddle.pool[0].gameObject.activeSelf)
                {
                    Powerup.pool[i].awardPowerup = true;
                }

                if (Powerup.pool[i].awardPowerup)
                {
                    powerupIndex = i;
                    AwardPowerup();
                    Powerup.pool[i].EndPowerup();
                }
            }
        }
    }

    void AwardPowerup()
    {
        AudioManager.Play(Powerup.pool[powerupIndex].awardSound);
        
        
        if (Powerup.pool[powerupIndex].splitBalls > 0 && levelWon < -100)
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].gameObject.activeSelf)
                {
                    if (Ball.pool[i].survivalCount == -1)
                    {
                        Ball.pool[i].toBeSplit = true;
                    }
                }
            }

            
            for (int i = 0; i < ballMax; i++)
            {

                int ballsToCreate = Powerup.pool[powerupIndex].splitBalls;
                if (Ball.pool[i].toBeSplit)
                {
                    for (int j = i; j < Ball.pool.Length; j++)
                    {
                        if (!Ball.pool[j].gameObject.activeSelf)
                        {
                            Ball.pool[j].CloneFromTemplate(Ball.pool[i]);

                            Ball.pool[j]
                                .Reposition(Ball.pool[i].gameObject.transform.position.x,
                                    Ball.pool[i].gameObject.transform.position.y);
                            switch (ballsToCreate)
                            {
                                case 2:
                                    Ball.pool[j].velocity = Utility.SetVectorXY(Ball.pool[j].velocity, -Ball.pool[i].velocity.x,            Ball.pool[i].velocity.y);
                                    break;
                                case 3:
                                    Ball.pool[j].velocity = Utility.SetVectorXY(Ball.pool[j].velocity, Ball.pool[i].velocity.x,           -Ball.pool[i].velocity.y);
                                    break;
                                default:
                                    Ball.pool[j].velocity = Utility.SetVectorXY(Ball.pool[j].velocity, -Ball.pool[i].velocity.x,         -Ball.pool[i].velocity.y);
                                    break;
                                    
                            }

                            Ball.pool[j].wiggleFactor = 60f;
                            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.smoke,Ball.pool[i].gameObject.transform,60,1f);
                            Ball.pool[j].MakeLive();
                            Ball.pool[j].toBeSplit = false;

                            if (ballMax < j + 1)
                            {
                                ballMax = j + 1;
                            }

                            ballsToCreate--;
                            if (ballsToCreate <= 0)
                            {
                                break;
                            }
                        }
                    }

                    Ball.pool[i].toBeSplit = false;
                }
            }
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].mouseControl, 1f))
        {
            Level.mouseControlFactor *= Powerup.pool[powerupIndex].mouseControl;
            if (Level.mouseControlFactor < 0f)
            {
                Paddle.SetColor(new Color(1f,0.22f,0f));
            }
            else
            {
                Paddle.SetColor(new Color(1f,1f,1f));
            }
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].timescale, 1f))
        {
            AdjustGameSpeed(Powerup.pool[powerupIndex].timescale, 0.010f, Powerup.pool[powerupIndex].timescaleDuration);
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].ballSpeedDelta, 0f))
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].gameObject.activeSelf)
                {
                    Ball.pool[i].Accelerate(Powerup.pool[powerupIndex].ballSpeedDelta);
                }
            }
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].ballWiggleDelta, 0f))
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].gameObject.activeSelf)
                {
                    Ball.pool[i].ballWiggle += Powerup.pool[powerupIndex].ballWiggleDelta;
                }
            }
        }
        
        if (Powerup.pool[powerupIndex].knockNains)
        {
            for (int i = 0; i < nainMax; i++)
            {
                
                if (Nain.pool[i].isLive && !Nain.pool[i].isFalling)
                {
                    Nain.pool[i].SmackedByObject("fall");
                }

                AddShake(1.5f, 0.5f);
            }

            for (int i = 0; i < Brick.pool.Length; i++)
            {
                Brick.pool[i].nainDelay = 2f;
                Brick.pool[i].activeNain = null;
            }
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].resizePaddle, 0f))
        {
            
            for (int i = 0; i < paddleMax; i++)
            {
                if (Paddle.pool[i].gameObject.activeSelf)
                {
                    Paddle.pool[i].ResizePaddle(Powerup.pool[powerupIndex].resizePaddle);
                }
            }
        }

        if (Powerup.pool[powerupIndex].ballType != "" && levelWon < -100)
        {
            string[] ballTypes = Powerup.pool[powerupIndex].ballType.Split(","[0]);
            string selectedBallType = Utility.ChooseRandomFromArray(ballTypes);
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].isLive && Ball.pool[i].survivalCount == -1)
                {
                    for (int j = 0; j < Ball.templates.Length; j++)
                    {
                        if (Ball.templates[j].ballName == selectedBallType)
                        {
                            Ball.pool[i].CloneFromTemplate(Ball.templates[j],true);
                            Ball.pool[i].MakeLive();
                            Ball.activeCount--;
                        }
                    }

                    selectedBallType = Utility.ChooseRandomFromArray(ballTypes);
                }
            }
        }

        if (Powerup.pool[powerupIndex].stickyPaddle != 0)
        {
            Paddle.pool[0].isSticky = true;

        }

        if (Powerup.pool[powerupIndex].unleashTheChonker != 0)
        {
            if (Chonker.CanWeSummonTheChonkerNow())
            {
                Chonker.SummonTheChonkerNowPlease();
            }

        }

        if (Powerup.pool[powerupIndex].extraLife != 0)
        {
            paddlesRemaining += Powerup.pool[powerupIndex].extraLife;
        }
        if (Powerup.pool[powerupIndex].shield != 0)
        {
            if (!shieldObject.activeSelf)
            {
                shieldObject.SetActive(true);
                shieldObject.transform.position = shieldObject.transform.position.SetVectorY(Paddle.pool[0].transform.position.y-0.15f);
            }
            shieldParticles.Emit(200);
            shieldStrength = Mathf.Clamp(shieldStrength+1,0,3);
        }

        if (Powerup.pool[powerupIndex].skipLevel)
        {
            Brick.BurstAllBricks();
        }

        if (!Utility.FloatEqual(Powerup.pool[powerupIndex].awardPoints, 0f))
        {
            for (int i = 0; i < NumberCounter.pool.Length; i++)
            {
                if (!NumberCounter.pool[i].gameObject.activeSelf)
                {
                    NumberCounter.pool[i].SetText(Powerup.pool[powerupIndex].gameObject.transform,Powerup.pool[powerupIndex].awardPoints,"bounce",new Color(1f,1f,0f),new Color(1f,0f,1f));
                    ModifyScore((long)Powerup.pool[powerupIndex].awardPoints);
                    break;
                }
            }
        }
        
        if (Powerup.pool[powerupIndex].isBrickplow != 0)
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].gameObject.activeSelf)
                {
                    if (Powerup.pool[powerupIndex].isBrickplow == 1)
                    {
                        Ball.pool[i].isBrickplow = 1;
                        Ball.pool[i].ActivateRenderers();
                    }
                    else
                    {
                        Ball.pool[i].isBrickplow = 0;
                    }
                }
            }
        }

        if (Powerup.pool[powerupIndex].isExplosive != 0)
        {
            for (int i = 0; i < ballMax; i++)
            {
                if (Ball.pool[i].gameObject.activeSelf)
                {
                    if (Powerup.pool[powerupIndex].isExplosive == 1)
                    {
                        Ball.pool[i].isExplosive = 1;
                    }
                    else
                    {
                        Ball.pool[i].isExplosive = 0;
                    }
                }
            }
        }

        if (Powerup.pool[powerupIndex].createWeapon != "")
        {
            for (int i = 0; i < Weapon.pool.Length; i++)
            {
                Weapon.pool[i].gameObject.SetActive(false);
            }

            if (levelWon < -100000)
            {
                for (int j = 0; j < Weapon.templates.Length; j++)
                {
                    if (Weapon.templates[j].weaponName == Powerup.pool[powerupIndex].createWeapon)
                    {

                        Weapon.pool[0].CloneFromTemplate(Weapon.templates[j], 1f);
                        Weapon.pool[0].gameObject.SetActive(true);
                        Weapon.pool[0].gameObject.transform.rotation =
                            Quaternion.Euler(new Vector3(0f, 0f, Weapon.pool[0].spriteAngle));
                        Weapon.pool[0].StartWeapon(true);
                        Weapon.pool[0].cooldown = 0f;
                        weaponMax = 1;

                        if (Powerup.pool[powerupIndex].pairedWeapon)
                        {

                            Weapon.pool[1].CloneFromTemplate(Weapon.templates[j], -1f);
                            Weapon.pool[1].fireAngle = -Weapon.pool[1].fireAngle;
                            Weapon.pool[1].gameObject.SetActive(true);
                            Weapon.pool[1].StartWeapon(false);
                            Weapon.pool[1].gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -Weapon.pool[1].spriteAngle));
                            weaponMax = 2;
                        }
                        else
                        {
                            Weapon.pool[1].gameObject.SetActive(false);
                        }
                    }
                }

            }
            else
            {
                AddShake(0.5f,0.5f);
            }
        }
    }

    void AddProjectileAttempt()
    {
        projectileIndex = -1;
        for (int i = 0; i < Projectile.pool.Length; i++)
        {
            if (!Projectile.pool[i].gameObject.activeSelf)
            {
                projectileIndex = i;
                break;
            }
        }

        if (projectileIndex == -1)
        {
            return;
        }

        if (projectileMax < projectileIndex + 1)
        {
            projectileMax = projectileIndex + 1;
        }
        Projectile.pool[projectileIndex].AssignToNain(Nain.pool[nainIndex]);
    }

    void AddNainAttempt()
    {
        Brick drabBrick=null;
        for (int i = 0; i < 20; i++) //attempt to find a brick to lurk under 20 times
        {
            int tryIndex = Random.Range(0, brickMax);
            if (tryIndex < Brick.pool.Length && Brick.pool[tryIndex].gameObject.activeSelf && Brick.pool[tryIndex].ttl <= -0.9f &&
                Brick.pool[tryIndex].ttHit <= -0.9f && Brick.pool[tryIndex].activeNain == null && Brick.pool[tryIndex].nainDelay <= 0f)
            {
                drabBrick = Brick.pool[tryIndex];
                break;
            }
        }

        if (drabBrick == null)
        {
            return;
        }

        Nain nain = null;


        for (int i = 0; i < Nain.pool.Length; i++)
        {
            if (!Nain.pool[i].gameObject.activeSelf)
            {
                if (Nain.pool[i].shouldRecycle)
                {
                    Destroy(Nain.pool[i].gameObject);
                    Nain.pool[i] = null;
                    Nain.pool[i] = Instantiate(PrefabManager.GetPrefab<Nain>("Nain"),
                        new Vector3(0f,-20f,0f), Quaternion.identity);
                    Nain.pool[i].InstantiateGameObject();
                }
                nain = Nain.pool[i];
                if (nainMax < i + 1)
                {
                    nainMax = i + 1;
                }

                break;
            }
        }

        if (nain == null)
        {
            return;
        }

        if (!nain.CloneFromTemplate())
        {
            return;
        }

        nain.gameObject.SetActive(true);
        
        
        
        nain.PutOnTopOf(drabBrick.gameObject.transform, drabBrick.workingBounds);
        nain.gameObject.transform.position =
            nain.gameObject.transform.position.ShiftVectorY(-drabBrick.workingBounds.extents.y);
        nain.workingBounds.center = nain.transform.position;
        nain.workingBounds.Expand(-0.2f);
        for (int i = 0; i <= brickMax; i++)
        {
            if (Brick.pool[i] != drabBrick && Brick.pool[i].gameObject.activeSelf)
            {
                if (Brick.pool[i].workingBounds.Intersects(nain.workingBounds))
                {
					nain.workingBounds.Expand(0.2f);
                    nain.isLive = false;
                    nain.gameObject.SetActive(false);
                    return;
                }
            }
        }
        nain.workingBounds.Expand(0.2f);
        nain.gameObject.transform.position =
            nain.gameObject.transform.position.ShiftVectorY(drabBrick.workingBounds.extents.y);

        nain.workingBounds.center = nain.transform.position;
        nain.StartNain();
        drabBrick.activeNain = nain;
        nain.activeBrick = drabBrick;
    }

    void PopNain()
    {
        if (Nain.pool[nainIndex].gameObject.transform.position.y >
            Paddle.pool[0].gameObject.transform.position.y)
        {
            ParticleBurst.FireNextParticleBurst(ParticleBurst.BurstTypes.confetti,Nain.pool[nainIndex].gameObject.transform,100,1f);
        }
        GeneratePowerup(Nain.pool[nainIndex].gameObject.transform, Nain.pool[nainIndex]);
        Nain.pool[nainIndex].gameObject.transform.position = Nain.pool[nainIndex].gameObject.transform.position.SetVectorY(Main.bottomGameboundRecoveryZone);

        Nain.pool[nainIndex].EndNain();

        nainsPopped++;
        SecurePrefs.SetInt("nainsPopped", nainsPopped);

    }

    bool GeneratePowerup(Transform positioningTransform)
    {
        return GeneratePowerup(positioningTransform, null);
    }
    bool GeneratePowerup(Transform positioningTransform, Nain sourceNain)
    {
        for (int i = 0; i < Powerup.pool.Length; i++)
        {
            if (!Powerup.pool[i].gameObject.activeSelf)
            {
                if (Level.tutorialForcePowerup != "")
                {
                    for (int j = 0; j < Powerup.templates.Length; j++)
                    {
                        if (Level.tutorialForcePowerup == Powerup.templates[j].powerupName.ToLower())
                        {
                            Powerup.pool[i].CloneFromTemplate(Powerup.templates[j]);
                            break;
                        }
                    }
                }
                else 
                {
                    float powerupRoll;
                    if (Brick.activeCount > 0 && (sourceNain == null || sourceNain.powerupOverrideNames == ""))
                    {
                        powerupRoll = UnityEngine.Random.value * powerupTotalOdds;
                        for(int j = 0; j < Powerup.templates.Length; j++)
                        {
                            if (powerupRoll <= Powerup.templates[j].powerupOdds)
                            {
                                Powerup.pool[i].CloneFromTemplate(Powerup.templates[j]);
                                break;
                            }
                            else
                            {
                                powerupRoll -= Powerup.templates[j].powerupOdds;
                            }                        
                        }  
                    }
                    else if (Brick.activeCount <= 0)
                    {
                        powerupRoll = UnityEngine.Random.value * powerupPostTotalOdds;
                        for (int j = 0; j < Powerup.templates.Length; j++)
                        {
                            if (powerupRoll <= Powerup.templates[j].postPlayOdds)
                            {
                                Powerup.pool[i].CloneFromTemplate(Powerup.templates[j]);
                                break;
                            }
                            else
                            {
                                powerupRoll -= Powerup.templates[j].postPlayOdds;
                            }
                        }
                    }
                    else
                    {
                        powerupRoll = UnityEngine.Random.value * sourceNain.powerupOverrideOddsArray[sourceNain.powerupOverrideOddsArray.Length-1];
                        for (int j = 0; j < sourceNain.powerupOverrideOddsArray.Length; j++)
                        {
                            if (powerupRoll <= sourceNain.powerupOverrideOddsArray[j])
                            {
                                Powerup.pool[i].CloneFromName(sourceNain.powerupOverrideNamesArray[j]);
                                break;
                            }
                        }
                    }
                }

                Powerup.pool[i].gameObject.SetActive(true);
                AudioManager.Play(Powerup.pool[i].appearSound);

                Powerup.pool[i].gameObject.transform.rotation =
                    Quaternion.Euler(0f,0f,UnityEngine.Random.value*30f-15f);
                Powerup.pool[i].angularVelocity = UnityEngine.Random.value*150f-75f;
                Powerup.pool[i].targetAngle = UnityEngine.Random.value*30f-15f;
                Powerup.pool[i].currentAngle = -360f+UnityEngine.Random.value*720f;

                Powerup.pool[i].velocity.x = UnityEngine.Random.value*0.5f-0.25f;
                Powerup.pool[i].velocity.y = UnityEngine.Random.value;

                Powerup.pool[i].gameObject.transform.position =
                    Powerup.pool[i].gameObject.transform.position.SetVectorXY
                    (positioningTransform.position.x, positioningTransform.position.y + 20f);

                Powerup.pool[i].positionToMoveTo = Powerup.pool[i].gameObject.transform.position.SetVector
                    (positioningTransform.position.x, positioningTransform.position.y, 0f);


                if (powerupMax < i + 1)
                {
                    powerupMax = i + 1;
                }

                return true;
            }
        }

        return false;
    }
    
    void PerformEditorActions()
    {
        switch (gameState)
        {
            default:
                return;
            case 1: //Level Editor Prompt PackSelect
                Editor.selectedPackIndex = Editor.CreateScrollableSelectionGrid(
                    new Rect(Screen.safeArea.width / 2 - 200, Screen.safeArea.height / 2 - 200, 400, 400),
                    Editor.selectedPackIndex, Editor.ListLevelPacks(), 1, "first");
                if (GUI.Button(new Rect(Screen.safeArea.width / 2 + 100, Screen.safeArea.height / 2 + 220, 50, 50),
                    "Cancel"))
                {
                    gameState = 4;
                }

                if (Editor.selectedPackIndex < 0)
                {
                    GUI.enabled = false;
                }

                if (GUI.Button(new Rect(Screen.safeArea.width / 2 + 150, Screen.safeArea.height / 2 + 220, 50, 50), "OK"))
                {
                    if (Editor.selectedPackIndex >= 0)
                    {
                        if (Editor.ListLevelPacks()[Editor.selectedPackIndex] == "[Create new...]")
                        {
                            Editor.activeTextEntry = "";
                            gameState = 7;
                        }
                        else
                        {
                            Editor.workingPackName = Editor.ListLevelPacks()[Editor.selectedPackIndex];
                            gameState = 8;
                        }
                    }
                }

                GUI.enabled = true;
                break;
            case 7:
                switch (Editor.GetTextEntry("Create New Pack:"))
                {
                    case "CANCEL":
                        Editor.activeTextEntry = "";
                        gameState = 1;
                        break;
                    case "OK":
                        Editor.CreateNewLevelPack(Editor.activeTextEntry);
                        Editor.workingPackName = Editor.activeTextEntry;
                        Editor.activeTextEntry = "";
                        gameState = 8;
                        break;
                }

                break;
            case 8:
                BeginLevel();
                SetCameraOrthographicSize(cameraMaxBound);
                startLevelZoom = 0;
                fullyLoaded = true;
                Time.timeScale = 1f;
                gameState = 10;
                break;
            case 9: //Level Editor from Main Menu
                BeginLevel();
                SetCameraOrthographicSize(0.010f);
                startLevelZoom = 0;
                fullyLoaded = true;
                Time.timeScale = 1f;
                Foreground.activeForeground.EnableGameWindow(true);
                gameState = 1;
                break;
            case 10:
                Foreground.activeForeground.EnableGameWindow(true);
                GameUI.DrawGUI("mainEditor");
                Editor.DrawLevelEditor(brickTemplateNames, workingCameras[0]);
                break;
            case 11:
                switch (Editor.GetTextEntry("Create New Level:"))
                {
                    case "CANCEL":
                        Editor.activeTextEntry = "";
                        gameState = 1;
                        break;
                    case "OK":
                        Editor.workingLevelName = Editor.activeTextEntry;
                        Editor.CreateNewLevel();
                        Editor.activeTextEntry = "";
                        gameState = 10;
                        break;
                }

                break;
        }
    }
}
