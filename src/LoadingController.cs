/*
 * Shows a loading screen that outlives the scene switch through DontDestroyOnLoad. SetLoadingScene
 * starts a coroutine that waits one second, loads the scene in single mode and then runs the
 * finishing sequence, which Hide can also run alone. If a NetManager exists, that sequence first
 * waits for the client's handshake response, then fades the screen and audio and destroys the
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingController : MonoBehaviour
{
    public Image blackImage;

    public float alpha;

    [SerializeField]
    private List<Sprite> loadingArts;
    [SerializeField]
    private Image loadingScreen;

    private string sceneName;
    private Animation thisAnimation;

    private bool async;
    private bool m_OnlyBlack;
    private MappingController m_MappingController;
    private NetManager m_NetManager;
    private bool m_wait;

    /// <summary>
    /// Start reads m_OnlyBlack, so this call must come before the object's first Start for the
    /// black-only look to apply.
    /// </summary>
    public void SetLoadingScene(string sceneName, bool onlyBlack = false)
    {
        Debug.Log($"Loading scene {sceneName}");
        this.sceneName = sceneName;

        m_OnlyBlack = onlyBlack;

        StartLoading2();
    }
    
    public void Hide()
    {
        StartCoroutine(LoadSuccessCoroutine());
    }

    void Start()
    {
        // The integer Random.Range excludes its maximum, so the index lies in 0 to Count - 1. With
        // an empty list and onlyBlack false, this lookup fails.
        loadingScreen.sprite = m_OnlyBlack ? null : loadingArts[Mathf.RoundToInt(UnityEngine.Random.Range(0, loadingArts.Count))];
        loadingScreen.color = m_OnlyBlack ? Color.black : Color.white;

        m_MappingController = FindObjectOfType<MappingController>();

        GetComponent<LoadingTips>().Init(m_OnlyBlack, m_MappingController);
        thisAnimation = GetComponent<Animation>();
        
        StartCoroutine(BlackTransparent());

        DontDestroyOnLoad(gameObject);
    }

    private void StartLoading2()
    {
        StartCoroutine(AsyncLevelLoad(sceneName));
    }

    IEnumerator BlackTransparent()
    {
        Color blackColor = blackImage.color;

        while(enabled)
        {
            // Copies the public alpha field into the black image every frame while enabled, so
            // whatever changes alpha drives the overlay.
            blackColor.a = alpha;
            blackImage.color = blackColor;
            yield return null;
        }
    }

    IEnumerator AsyncLevelLoad(string levelName)
    {
        yield return new WaitForSeconds(1);
        var async = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Single);

        while(!async.isDone)
        {
            yield return null;
        }

        yield return LoadSuccessCoroutine();
    }

    IEnumerator LoadSuccessCoroutine()
    {
        if (m_NetManager == null)
        {
            m_NetManager = FindObjectOfType<NetManager>();
        }

        if (m_NetManager != null)
        {
            m_NetManager.Client.HandshakeResponse += OnClientHandshakeResponse;

            m_wait = true;
            
            // The wait ends when the handshake handler clears m_wait or when the NetManager is
            // destroyed.
            while (m_NetManager != null && m_wait) { yield return null; }
        }

        yield return new WaitForSeconds(1);

        thisAnimation.Play("LoadingEndAnimation");

        AudioSource audio = GetComponent<AudioSource>();
        // Volume drops by the frame time each frame, so a volume of 1 fades out in about one
        // second before the object is destroyed.
        while (audio.volume > 0f)
        {
            audio.volume = Mathf.Clamp01(audio.volume - Time.deltaTime);
            yield return null;
        }

        Destroy(this.gameObject);
    }

    private void OnClientHandshakeResponse(Transport.ClientId arg1, KeyValueStorage.KVSGameInfo arg2)
    {
        // Unsubscribing here makes the handler fire once per wait.
        m_NetManager.Client.HandshakeResponse -= OnClientHandshakeResponse;

        m_wait = false;
    }
}
