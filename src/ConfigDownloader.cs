/*
 * Fetches a JSON config file into a folder under the persistent data path and hands its text to
 * listeners of OnJsonLoadedEvent. Start prepares a WebClient and the folder, then runs
 * DownloadOrLoadFile. That coroutine asks the server for the file and downloads it asynchronously
 * only when no local copy exists or the server's copy is newer. It then waits for the completion
 * handler to clear m_isDownloading and reads whatever file is on disk. Connection problems are
 * reported through OnConnectionError, which other classes can also raise through the static
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
[Serializable]
public class CustomizeLink
{
    [SerializeField] private string m_DeployUrl;
    [SerializeField] private string m_DebugUrl;

    /// <summary>
    /// Trimmed so stray whitespace typed into the inspector does not end up in the request URI.
    /// </summary>
    public string DeployUrl { get { return m_DeployUrl.Trim(); } }
    public string DebugUrl { get { return m_DebugUrl.Trim(); } }
}
public class ConfigDownloader : MonoBehaviour
{
    public static ConfigDownloader instance;

    public CustomizeLink CustomizeLinks = new CustomizeLink();
    public bool IsDebug = false;
    public string FileName = "config.json";
    public string DestinationPath;

    public UnityEvent OnConnectionError;

    [SerializeField] private Text erorrResults;

    public float DownloadProgress { get { return m_downloadProgress; } }

    public delegate void OnJsonLoadedHandler(string data);
    public static event OnJsonLoadedHandler OnJsonLoadedEvent;

    private WebClient webClient;
    private string m_fullDestinationPath;

    private bool m_isDownloading = false;
    private float m_downloadProgress = 0f;
    private string m_jsonData;
    private void Awake()
    {
        // Only one instance is kept: a later copy destroys its whole GameObject, and static
        // callers such as ThrowErrorsHandler reach the first one.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
            Destroy(this.gameObject);
    }

    private void Start()
    {
        // Having no connectivity is reported but does not stop the attempt; DownloadOrLoadFile can
        // still fall back to a cached file.
        if (Application.internetReachability == NetworkReachability.NotReachable)
            if (OnConnectionError != null)
                OnConnectionError.Invoke();

        webClient = new WebClient();
        webClient.DownloadProgressChanged += OnDownloadProgress;
        webClient.DownloadFileCompleted += OnDownloadCompleted;
        // DestinationPath is relative to Application.persistentDataPath; an empty value puts the
        // file directly in that folder.
        m_fullDestinationPath = Path.Combine(Application.persistentDataPath, DestinationPath);
        
        if (Directory.Exists(m_fullDestinationPath) == false) 
        {
            Directory.CreateDirectory(m_fullDestinationPath);
        }

        StartCoroutine("DownloadOrLoadFile");
    }
    private void OnDestroy()
    {
        if (m_isDownloading && m_fullDestinationPath != null)
        {
            // ProgressPercentage runs from 0 to 100, so a value short of 100 marks a partial file,
            // which is removed so that a later run does not read it as a valid config.
            if (m_downloadProgress != 100)
            {
                File.Delete(Path.Combine(m_fullDestinationPath, FileName));
            }
        }
        // Start never ran on a duplicate destroyed in Awake.
        if (webClient != null)
        {
            webClient.DownloadFileCompleted -= OnDownloadCompleted;
            webClient.DownloadProgressChanged -= OnDownloadProgress;
        }
    }
    private IEnumerator DownloadOrLoadFile()
    {
        bool forceDownload = false;

        string fullPath = Path.Combine(m_fullDestinationPath, FileName);
        string url = GetCorrectLink(CustomizeLinks);

        forceDownload = false;
        // The response is used only for its Last-Modified header; it is closed and the request
        // aborted before the actual download goes through the WebClient.
        HttpWebRequest assetFile = (HttpWebRequest)HttpWebRequest.Create(url);
        HttpWebResponse assetFileResponse = null;
        try
        {
            assetFileResponse = (HttpWebResponse)assetFile.GetResponse();
        }
        catch (WebException e)
        {
            // Unreachable or an error status: reported, and the cached config, if any, is loaded.
            Debug.LogWarning(e.Message);
            if (OnConnectionError != null)
                OnConnectionError.Invoke();
        }
        Debug.Log(fullPath);

        if (assetFileResponse == null)
        {
            forceDownload = false;
        }
        else if (File.Exists(fullPath))
        {
            // A download happens only when the local file's last write time is earlier than the
            // server's Last-Modified; a local copy written an hour after the server's timestamp is
            // reused.
            forceDownload = File.GetLastWriteTime(fullPath) >= assetFileResponse.LastModified ? false : true;
        }
        else
        {
            forceDownload = true;
        }

        if (assetFileResponse != null)
            assetFileResponse.Close();
        assetFile.Abort();
        
        if (forceDownload)
        {
            Debug.Log("Download Config");

            webClient.DownloadFileAsync(new Uri(url), fullPath);
            Debug.Log("Downloading from url: " + url);
            m_isDownloading = true;
            m_downloadProgress = 0f;
            // Yields one frame at a time until OnDownloadCompleted clears the flag, whether the
            // download succeeded or failed.
            while (m_isDownloading)
            {
                yield return null;
            }
        }
        // Reached after a download, a skipped download or a failed request; if no file has ever
        // been saved, nothing is raised and listeners keep waiting.
        if (File.Exists(fullPath))
        {
            m_jsonData = File.ReadAllText(fullPath);
            // Listeners must subscribe before this point, as ConfigJSONReader does in Awake.
            if (OnJsonLoadedEvent != null)
            {
                OnJsonLoadedEvent(m_jsonData);
            }
        }
    }
    private void OnDownloadCompleted(object sender, AsyncCompletedEventArgs e)
    {
        m_isDownloading = false;
        if (e.Error != null)
        {
            if (OnConnectionError != null)
                OnConnectionError.Invoke();

            // On failure the target file is deleted whenever progress is not 1, so a later run
            // does not compare dates against a partial copy.
            if (m_fullDestinationPath != null && m_downloadProgress != 1)
            {
                File.Delete(Path.Combine(m_fullDestinationPath, FileName));
            }
            m_isDownloading = false;
        }
        else
        {
            m_isDownloading = false;
        }
    }
    private void OnDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
    {
        m_downloadProgress = e.ProgressPercentage;
        Debug.Log(m_downloadProgress);
    }
    public string GetCorrectLink(CustomizeLink link)
    {
        return IsDebug ? link.DebugUrl : link.DeployUrl;
    }
    /// <summary>
    /// Requires instance to refer to a live ConfigDownloader.
    /// </summary>
    public static void ThrowErrorsHandler()
    {
        if (instance.OnConnectionError != null)
        {
            instance.OnConnectionError.Invoke();
        }
    }
    public void ReloadPage()
    {
        // Reloading the active scene restarts the whole flow, including a fresh Start here if this
        // object belongs to that scene.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
