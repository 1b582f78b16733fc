/*
 * Runs scene changes behind an animated overlay that survives scene loads. DoLoad plays the
 * pre-load animation and starts a timer. When the timer expires, the server changes scene and
 * saves are flushed. On sceneLoaded the overlay is retargeted to the new camera and the client is
 * readied. The post-load timer counts down only while the client is ready, then the overlay plays
 * out.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : Manager<LevelManager>
{
    public GameObject OverlayPrefab;

    public string PreLoadAnimation = "PreLoad";
    public float PreLoadDelay = 0.4f;
    public string PostLoadAnimation = "PostLoad";
    public float PostLoadDelay = 0.1f;
    public float OverlayRotationMin;
    public float OverlayRotationMax;
    public float PauseDisableOnLoadTime = 1.5f;

    public float preLoadTime;
    public float postLoadTime;
    /// <summary>
    /// An already-loaded scene cannot be requested again until this many seconds of idle time have
    /// passed.
    /// </summary>
    private const float REJECT_SAME_SCENE_LOAD_TIME = 2;
    /// <summary>
    /// Grows only while neither timer is running.
    /// </summary>
    private float timeSinceLoaded;

    public bool IsLoading;

    private Animator overlayAnimator;
    private MatchTransform overlayMatchTransform;

    private string sceneToLoad;
    private string previousScene;

    private void Awake()
    {
        var overlay = Instantiate(OverlayPrefab);
        DontDestroyOnLoad(overlay);
        overlayAnimator = overlay.GetComponent<Animator>();
        overlayMatchTransform = overlay.GetComponent<MatchTransform>();
        // Camera.main is different in each scene, so the overlay is retargeted here and on every
        // load.
        SetToCamera();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            SetToCamera();
        };
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (BELTETRANetworkManager.Inst.ClientConnection != null && !ClientScene.ready)
                ClientScene.Ready(BELTETRANetworkManager.Inst.ClientConnection);

            // The first scene loaded after Awake starts no post-load timer, so no post-load
            // animation plays for it.
            if (previousScene != null)
                postLoadTime = PostLoadDelay;

            previousScene = scene.name;
            // The loading flag is cleared when the scene arrives, even though the post-load timer
            // may still be running.
            IsLoading = false;
        };
    }

    private void SetToCamera()
    {
        var autoScalingUI = Camera.main.GetComponentInChildren<AutoScalingUI>(true);
        overlayMatchTransform.Target = autoScalingUI != null ? autoScalingUI.transform : Camera.main.transform;
        overlayAnimator.transform.localPosition = new Vector3(0, 0, 0.5f);
        overlayAnimator.transform.localRotation = Quaternion.identity;
        overlayAnimator.transform.localScale = Vector3.one;
    }

    private void Update()
    {
        if (postLoadTime > 0 && ClientScene.ready)
        {
            postLoadTime -= Time.deltaTime;
            if (postLoadTime <= 0)
            {
                sceneToLoad = null;
                // Random.value lies in [0,1], so the overlay angle falls between
                // OverlayRotationMin and OverlayRotationMax.
                overlayAnimator.transform.rotation =
                    Quaternion.Euler(0, 0, Mathf.Lerp(OverlayRotationMin, OverlayRotationMax, UnityEngine.Random.value));
                overlayAnimator.PlayFromBeginning(PostLoadAnimation);
            }
        }

        if (preLoadTime > 0)
        {
            preLoadTime -= Time.deltaTime;
            if (preLoadTime <= 0)
            {
                // Only the server changes scene; clients follow through the network manager. Every
                // peer still flushes saves at this point.
                if (NetworkInfo.LocalInfo.isServer) BELTETRANetworkManager.Inst.ServerChangeScene(sceneToLoad);
                Manager<SaveManager>.Inst.Flush();
                GC.Collect();
            }
        }

        if (preLoadTime <= 0 && postLoadTime <= 0)
            timeSinceLoaded += Time.deltaTime;
    }

    public void DoLoad(string sceneName)
    {
        var same = false;
        // Checks every loaded scene, including additive ones, for the requested name.
        for (var i = 0; i < SceneManager.sceneCount && !same; i++)
            same = SceneManager.GetSceneAt(i).name == sceneName;

        if (same && timeSinceLoaded < REJECT_SAME_SCENE_LOAD_TIME)
            return;

        // A request made while a pre-load is running is ignored, so the first target wins.
        if (preLoadTime > 0)
            return;

        IsLoading = true;

        // Clearing the time-scale requests before the transition keeps any slowdown from the old
        // scene out of the loading animation.
        Manager<TimeManager>.Inst.TimescaleRequests.Clear();

        timeSinceLoaded = 0;
        preLoadTime = PreLoadDelay;
        // Cancels any post-load still counting down from an earlier load.
        postLoadTime = 0;
        sceneToLoad = sceneName;
        overlayAnimator.transform.rotation = Quaternion.Euler(0, 0, 0);
        overlayAnimator.PlayFromBeginning(PreLoadAnimation);
    }

    public void Load(string sceneName)
    {
        NetworkInfo.LocalInfo.LoadLevel(sceneName);
    }

    public void Load(int scene)
    {
        // Any scene in the build settings, loaded or not.
        Load(System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(scene)));
    }
}
