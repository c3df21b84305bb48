/*
 * Loads a comma-separated set of asset bundles from the streaming assets folder in dependency
 * order, and hands their assets to static fields of other game classes. LoadAssetBundles must run
 * first, to size the per-bundle arrays and fill the dependency matrix from the build manifest.
 * BeginLoadingAssets then starts the file loads whose dependencies are met. GetProgress must be
 * polled repeatedly, since each call moves every bundle one step: it starts the file load once
 * dependencies are done, then the typed asset load once the file is open, then copies the assets
 * out and marks the bundle complete, which unblocks bundles waiting on it.
 */
using UnityEngine;

public class AssetBundleManager : MonoBehaviour
{
    /// <summary>
    /// Bundle names in the order given to LoadAssetBundles; every per-bundle array below is indexed
    /// the same way.
    /// </summary>
    private static string[] bundleNames;
    /// <summary>
    /// dependencies[i,j] is true when bundle i must not start its file load until bundle j has been
    /// processed; only pairs where both names are in bundleNames are recorded.
    /// </summary>
    private static bool[,] dependencies;
    /// <summary>
    /// Per-bundle typed asset loads, null until the bundle file has finished opening and
    /// LoadAllAssetsFromBundle has run for it.
    /// </summary>
    private static AssetBundleRequest[] assetBundleRequests;
    /// <summary>
    /// Per-bundle file loads, null until LoadAssetBundleFromDisk finds all of that bundle's
    /// dependencies complete.
    /// </summary>
    private static AssetBundleCreateRequest[] assetBundleCreateRequests;
    /// <summary>
    /// Set by ProcessLoadedAssetBundle once a bundle's assets have been copied out; dependent
    /// bundles wait on this flag.
    /// </summary>
    private static bool[] loadComplete;

    public static bool isReady = false;
    public static bool isProcessed = false;
    private static int loadProgress = 0;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Reallocates all per-bundle state, so calling it again discards any earlier requests and
    /// starts over with the new set.
    /// </summary>
    public static void LoadAssetBundles (string bundlesToLoad)
    {
        // Names are split on commas with no trimming, so "coreui, corefonts" yields " corefonts",
        // which matches neither a manifest entry nor any case in the switches; names must be
        // passed without spaces.
        bundleNames = bundlesToLoad.Split( new char[]{','} );

        assetBundleRequests = new AssetBundleRequest[bundleNames.Length];
        assetBundleCreateRequests = new AssetBundleCreateRequest[bundleNames.Length];
        dependencies = new bool[bundleNames.Length, bundleNames.Length];
        loadComplete = new bool[bundleNames.Length];

        for (int i = 0 ; i < bundleNames.Length ; i++)
        {
            loadComplete[i] = false;
            for (int j = 0 ; j < bundleNames.Length ; j++)
            {
                dependencies[i,j] = false;
            }
        }
        // Must follow the allocation above, because SetDependency writes into the freshly cleared
        // matrix and searches the new bundleNames.
        BuildAllDependencies ();
    }

    // build all dependencies based on the gameassets asset bundle manifest
    private static void BuildAllDependencies( )
    {
        // Opens the manifest bundle gameassets/gameassets synchronously; the AssetBundleManifest
        // inside it lists every bundle's dependencies.
        AssetBundle manifestBundle = AssetBundle.LoadFromFile (Application.streamingAssetsPath + "/gameassets/gameassets");
        AssetBundleManifest manifest = manifestBundle.LoadAsset<AssetBundleManifest> ("assetbundlemanifest");

        foreach (string loadedBundleName in bundleNames)
        {
            // GetAllDependencies returns indirect dependencies as well as direct ones, so a bundle
            // waits on every ancestor that is also in the requested list.
            string[] bundleDependencies = manifest.GetAllDependencies (loadedBundleName);
            foreach (string dependency in bundleDependencies)
            {
                SetDependency (loadedBundleName, dependency);
            }
        }
    }

	/// <summary>
	/// Matches both names against bundleNames; if either name was not requested, nothing is
	/// recorded, so a dependency outside the requested set never blocks. Example: with bundleNames
	/// {"corefonts","coreui"} and coreui depending on corefonts, this sets dependencies[1,0].
	/// </summary>
	public static void SetDependency(string beforeLoadingMe, string waitForMe)
	{
        for (int i = 0 ; i < bundleNames.Length ; i++)
        {
            if (bundleNames[i] == beforeLoadingMe)
            {
                for (int j = 0 ; j < bundleNames.Length ; j++)
                {
                    if (bundleNames[j] == waitForMe)
                    {
                        dependencies[i,j] = true;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Tries every bundle once; those with unfinished dependencies keep a null create request and
    /// are retried by GetProgress.
    /// </summary>
    public static void BeginLoadingAssets()
    {
        for (int i = 0 ; i < bundleNames.Length ; i++)
        {
            LoadAssetBundleFromDisk(i);
        }
    }

    /// <summary>
    /// Advances loading and reports it: progress sums each bundle's file-load and asset-load
    /// progress and divides by the bundle count. Example: with two bundles, the first fully opened
    /// (1.0) with its assets half loaded (0.5) and the second not yet started, the result is 1.5 /
    /// 2 = 0.75. It returns 3 when no bundle in this pass reported an unfinished file load, asset
    /// load or processing step.
    /// </summary>
    public static float GetProgress()
    {
        float progress = 0;
        float progressMax = 0;
        bool loadCompleteAllBundles = true;

        for (int i = 0 ; i < assetBundleCreateRequests.Length ; i++)
        {
            progressMax++;
            if (assetBundleCreateRequests[i] == null)
            {
                // A bundle still blocked by dependencies adds nothing to progress in this pass;
                // the call only retries the start.
                LoadAssetBundleFromDisk(i);
            }
            else
            {
                if (assetBundleCreateRequests[i] != null)
                {
                    progress += assetBundleCreateRequests[i].progress;
                    if (assetBundleCreateRequests[i].isDone == false)
                    {
                        loadCompleteAllBundles = false;
                    }
                    else
                    {
                        // Once the file is open, the typed asset load is started the first time
                        // this sees a null request, and the check below picks up the new request
                        // in this same pass.
                        if (assetBundleRequests[i] == null)
                        {
                            LoadAllAssetsFromBundle(i);
                        }
                    }
                }

                if (assetBundleRequests[i] != null)
                {
                    progress += assetBundleRequests[i].progress;
                    if (assetBundleRequests[i].isDone == false)
                    {
                        loadCompleteAllBundles = false;
                    }
                    else
                    {
                        // loadComplete makes processing happen once per bundle, so later polls do
                        // not copy the assets again.
                        if (loadComplete[i] == false)
                        {
                            ProcessLoadedAssetBundle(i);
                            if (loadComplete[i] == false)
                            {
                                loadCompleteAllBundles = false;
                            }
                        }
                    }
                }
            }
        }

        if (loadCompleteAllBundles == true)
        {
            return 3;
        }

        if (progressMax < 0.5f)
        {
            return -1;
        }

        return progress / progressMax;
    }

    /// <summary>
    /// Starts an asynchronous load of every asset of the type each bundle holds; the type filter is
    /// what lets the casts in ProcessLoadedAssetBundle succeed. A name with no case leaves the
    /// request null, so GetProgress calls this again on each poll and that bundle never reaches
    /// processing.
    /// </summary>
    private static void LoadAllAssetsFromBundle (int indexToProcess)
    {
        switch (bundleNames[indexToProcess])
        {
            case "coreimages" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Sprite>();
                break;
            case "corematerials" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Material>();
                break;
            case "coreimagesnain" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Sprite>();
                break;
            case "coreimagesbrick" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Sprite>();
                break;
            case "coremusic" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<AudioClip>();
				break;
            case "coresfx" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<AudioClip>();
                break;
            case "coretutorial" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            // For coreui, ProcessLoadedAssetBundle keeps only the bundle itself and not these
            // objects, though their load still gates completion.
            case "coreui" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "coreuidesktop" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "coreuimobile" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "coreuidesktopvertical" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "coreuimobilevertical" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "coreprefabs" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<GameObject>();
                break;
            case "corefonts" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<TMPro.TMP_FontAsset>();
                break;
            case "corehelpdesktop" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Sprite>();
                break;
            case "corehelpmobile" :
                assetBundleRequests[indexToProcess] = assetBundleCreateRequests[indexToProcess].assetBundle.LoadAllAssetsAsync<Sprite>();
                break;
                }
    }

    /// <summary>
    /// Copies a finished bundle's assets into static arrays sized to the loaded asset count, then
    /// marks the bundle complete. That lets bundles depending on it start on the next poll, or
    /// later in the same pass if they have a higher index.
    /// </summary>
    private static void ProcessLoadedAssetBundle(int indexToProcess)
    {
        switch (bundleNames[indexToProcess])
        {
            case "coreimages" :
                Main.allSprites = new Sprite[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Main.allSprites.Length; i++)
                {
                    Main.allSprites[i] = (Sprite)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "corematerials"  :
                Main.allMaterials = new Material[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Main.allMaterials.Length; i++)
                {
                    Main.allMaterials[i] = (Material)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreimagesnain" :
                Nain.nainSprites = new Sprite[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Nain.nainSprites.Length; i++)
                {
                    Nain.nainSprites[i] = (Sprite)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreimagesbrick" :
                Brick.brickSprites = new Sprite[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Brick.brickSprites.Length; i++)
                {
                    Brick.brickSprites[i] = (Sprite)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coremusic" :
                Main.allMusic = new AudioClip[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Main.allMusic.Length; i++)
                {
                    Main.allMusic[i] = (AudioClip)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coresfx" :
                Main.allAudioClips = new AudioClip[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Main.allAudioClips.Length; i++)
                {
                    Main.allAudioClips[i] = (AudioClip)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coretutorial" :
                Tutorial.tutorialBundle = assetBundleCreateRequests[indexToProcess].assetBundle;
                Tutorial.tutorialObjects = new GameObject[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < Tutorial.tutorialObjects.Length; i++)
                {
                    Tutorial.tutorialObjects[i] = (GameObject)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreui" :
                GameUI.bundleCoreUI = assetBundleCreateRequests[indexToProcess].assetBundle;
                break;
            // Each of the four layout bundles stores its own bundle reference but writes the same
            // GameUI.menuObjectGameObjects array, so if more than one is requested, the one
            // processed last supplies the menu objects.
            case "coreuidesktop" :
                GameUI.bundleCoreUIDesktopHorizontal = assetBundleCreateRequests[indexToProcess].assetBundle;
                GameUI.menuObjectGameObjects = new GameObject[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.menuObjectGameObjects.Length; i++)
                {
                    GameUI.menuObjectGameObjects[i] = (GameObject)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreuimobile" :
                GameUI.bundleCoreUIMobileHorizontal = assetBundleCreateRequests[indexToProcess].assetBundle;
                GameUI.menuObjectGameObjects = new GameObject[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.menuObjectGameObjects.Length; i++)
                {
                    GameUI.menuObjectGameObjects[i] = (GameObject)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreuidesktopvertical" :
                GameUI.bundleCoreUIDesktopVertical = assetBundleCreateRequests[indexToProcess].assetBundle;
                GameUI.menuObjectGameObjects = new GameObject[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.menuObjectGameObjects.Length; i++)
                {
                    GameUI.menuObjectGameObjects[i] = (GameObject)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreuimobilevertical" :
                GameUI.bundleCoreUIMobileVertical = assetBundleCreateRequests[indexToProcess].assetBundle;
                GameUI.menuObjectGameObjects = new GameObject[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.menuObjectGameObjects.Length; i++)
                {
                    GameUI.menuObjectGameObjects[i] = (GameObject)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "coreprefabs" :
                // The prefab assets are passed whole to PrefabManager.Initialize instead of being
                // copied here.
                PrefabManager.Initialize (assetBundleRequests[indexToProcess].allAssets);
                break;
            case "corefonts" :
                Settings.allFonts = new TMPro.TMP_FontAsset[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < assetBundleRequests[indexToProcess].allAssets.Length; i++)
                {
                    Settings.allFonts[i] = (TMPro.TMP_FontAsset)assetBundleRequests[indexToProcess].allAssets[i];
                    // Fonts are picked out by exact asset name; if neither name is present,
                    // mainFont and emojiFont keep whatever they held before.
                    if (assetBundleRequests[indexToProcess].allAssets[i].name == "Jardinains2 SDF")
                    {
                        GameUI.mainFont = (TMPro.TMP_FontAsset)assetBundleRequests[indexToProcess].allAssets[i];
                    }
                    if (assetBundleRequests[indexToProcess].allAssets[i].name == "NotoEmoji-Regular SDF")
                    {
                        GameUI.emojiFont = (TMPro.TMP_FontAsset)assetBundleRequests[indexToProcess].allAssets[i];
                    }
                }
                break;
            // Desktop and mobile help both fill GameUI.helpSprites, so if both are requested, the
            // one processed later wins.
            case "corehelpdesktop" :
                GameUI.helpSprites = new Sprite[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.helpSprites.Length ; i++)
                {
                    GameUI.helpSprites[i] = (Sprite)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            case "corehelpmobile" :
                GameUI.helpSprites = new Sprite[assetBundleRequests[indexToProcess].allAssets.Length];
                for (int i = 0; i < GameUI.helpSprites.Length; i++)
                {
                    GameUI.helpSprites[i] = (Sprite)assetBundleRequests[indexToProcess].allAssets[i];
                }
                break;
            }

        loadProgress = indexToProcess + 1;
        // Setting this unblocks dependents in LoadAssetBundleFromDisk and stops GetProgress from
        // processing this bundle again.
        loadComplete[indexToProcess] = true;
    }

    /// <summary>
    /// Starts an asynchronous open of the bundle file only when every recorded dependency is
    /// complete; otherwise it returns without touching the request, leaving it null. GetProgress
    /// calls it only while the request is still null.
    /// </summary>
    public static void LoadAssetBundleFromDisk (int bundleIndex)
    {
        for (int i = 0 ; i < bundleNames.Length ; i++)
        {
            if (dependencies[bundleIndex,i] == true)
            {
                if (loadComplete[i] == false)
                {
                    return; // do not start loading if all dependencies are not loaded
                }
            }
        }

        // The bundle file is read from gameassets/<name> under the streaming assets path, beside
        // the manifest bundle.
        assetBundleCreateRequests[bundleIndex] = AssetBundle.LoadFromFileAsync (Application.streamingAssetsPath + "/gameassets/" + bundleNames[bundleIndex]);
    }
}
