/*
 * Turns the downloaded config text into app settings. When ConfigDownloader raises
 * OnJsonLoadedEvent, OnJsonLoaded parses the JSON into ConfigJsonData and starts
 * SetupConfiguration. That coroutine writes colours and marker definitions into the
 * CustomizeScriptable asset, then keeps a local copy of the background and logo images and stores
 * them as sprites in ConfigImageHolder. Each image is downloaded only when its cached file is
 * missing, has a different name or is older than the server's copy. If every image step succeeded
 * it loads StartingScene; otherwise it asks the downloader to raise its connection error.
 * m_currentFullPath and m_inDownload together let OnDestroy remove a half-written image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Net;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
/// <summary>
/// Field names must match the JSON keys, since JsonUtility maps public fields by name.
/// </summary>
[Serializable]
public class ConfigJsonData
{
    public string textColor;
    public string textColorAlt;
    public string buttonColor;
    public string buttonColorAlt;
    public string backgroundColor;
    public string backgroundURL;
    public string logoURL;
    public MarkerInfoString[] markerInfo;
}
[Serializable]
public class MarkerInfoString
{
    public string name;
    public string type;
}
public class ConfigJSONReader : MonoBehaviour
{
    public CustomizeScriptable CustomizeScriptable;
    public string StartingScene;

    private ConfigJsonData m_configJsonData;
    private bool m_inDownload = false;
    private string m_currentFullPath;
    private bool m_gettingErrors = false;
    private void Awake()
    {
        Debug.Log("KEK");
        // Subscribing in Awake comes before any Start, so the event raised from the downloader's
        // coroutine is not missed when both objects load together.
        ConfigDownloader.OnJsonLoadedEvent += OnJsonLoaded;
    }
    private void OnDestroy()
    {
        if (m_inDownload && m_currentFullPath != null)
        {
            File.Delete(m_currentFullPath);
        }
        ConfigDownloader.OnJsonLoadedEvent -= OnJsonLoaded;
    }
    private void OnJsonLoaded(string data)
    {
        m_configJsonData = null;
        JSONObject jsonRaw = new JSONObject(data);
        // The text goes through JSONObject first, and JsonUtility reads that object's string form;
        // keys with no matching field are dropped, and fields with no key stay null.
        m_configJsonData = JsonUtility.FromJson<ConfigJsonData>(jsonRaw.ToString());
        if (this.CustomizeScriptable != null)
        {
            StartCoroutine(SetupConfiguration());
        }
    }
    private IEnumerator SetupConfiguration()
    {
        CustomizeScriptable.TextColor = ConvertColorFromString(m_configJsonData.textColor);
        CustomizeScriptable.TextColorAlt = ConvertColorFromString(m_configJsonData.textColorAlt);
        CustomizeScriptable.ButtonColor = ConvertColorFromString(m_configJsonData.buttonColor);
        CustomizeScriptable.ButtonColorAlt = ConvertColorFromString(m_configJsonData.buttonColorAlt);
        CustomizeScriptable.Background = ConvertColorFromString(m_configJsonData.backgroundColor);

        // Existing markers are cleared rather than added to, so repeated loads do not duplicate
        // them.
        if (this.CustomizeScriptable.Markers == null)
        {
            CustomizeScriptable.Markers = new List<MarkerInfo>();
        }
        else
        {
            CustomizeScriptable.Markers.Clear();
        }
        foreach (var item in m_configJsonData.markerInfo)
        {
            CustomizeScriptable.Markers.Add(new MarkerInfo { MarkerName = item.name, MarkerType = ConvertMarkerTypeFromString(item.type) });
        }

        // Pass 0 handles the background image in images-ui/00 and pass 1 the logo in images-ui/01;
        // each has its own folder, so the file found there identifies the cached copy.
        for (int i = 0; i < 2;i++)
        {
            string _fullDestinationPath = Path.Combine(Application.persistentDataPath, "images-ui/0" + i);
            string url = i == 0 ? m_configJsonData.backgroundURL.Trim() : m_configJsonData.logoURL.Trim();
            bool forceDownload = false ;
            // An empty URL skips the image and leaves the matching ConfigImageHolder sprite as it
            // was.
            if (url == null || url == string.Empty)
                continue;

            if (Directory.Exists(_fullDestinationPath) == false)
            {
                Directory.CreateDirectory(_fullDestinationPath);
                // A newly created folder cannot hold a cached copy, so the image is fetched.
                forceDownload = true;
            }
            else
            {
                string onlineFile   = Path.GetFileName(url);
                string offlineFile  = string.Empty;
                if (Directory.GetFiles(_fullDestinationPath).Length > 0)
                {
                    // Only the first file in the folder is compared, and it must match the URL's
                    // last path segment exactly after trimming. A cached "bg.png" against
                    // ".../bg.png" goes on to the date check, while ".../bg2.png" replaces it.
                    offlineFile = Path.GetFileName(Directory.GetFiles(_fullDestinationPath)[0]);
                    Debug.Log(offlineFile);
                }
                m_currentFullPath = Path.Combine(_fullDestinationPath, offlineFile);
                
                Debug.Log("FILE INFO " +
                    "\nFileNameOffline: " + offlineFile +
                    "\nFileNameOnline: " + onlineFile +
                    "\nCurrentPathOffline: " + m_currentFullPath +
                    "\nFile is equal: " + (offlineFile.Trim() == onlineFile.Trim()));

                if (offlineFile.Trim() == onlineFile.Trim())
                {
                    HttpWebRequest asset = (HttpWebRequest)HttpWebRequest.Create(url);
                    HttpWebResponse assetResponse = null;
                    try
                    {
                        assetResponse = (HttpWebResponse)asset.GetResponse();
                    }
                    catch (WebException e)
                    {
                        // Unreachable or an error status: the cached copy is kept, as the config's is.
                        Debug.LogWarning(e.Message);
                    }

                    DateTime lastWriteTime = File.GetLastWriteTime(Path.Combine(_fullDestinationPath, offlineFile));

                    // When the server cannot be reached, MinValue makes any local write time count
                    // as newer, so the cached copy is kept.
                    DateTime assetLastModified = assetResponse != null ? assetResponse.LastModified : DateTime.MinValue;

                    if (lastWriteTime >= assetLastModified)
                    {
                        forceDownload = false;
                    }
                    else
                    {
                        Debug.Log("Deleting old file at " + Path.Combine(_fullDestinationPath, offlineFile));
                        // The outdated file is removed before fetching; the new one is saved under
                        // the same name.
                        File.Delete(m_currentFullPath);

                        forceDownload = true;
                    }

                    if (assetResponse != null)
                        assetResponse.Close();
                    asset.Abort();
                }
                else
                {
                    if (offlineFile == string.Empty || offlineFile == null)
                    {
                        Debug.Log("No file found, downloading another");
                    }
                    else if (File.Exists(m_currentFullPath) == false)
                    {
                        Debug.Log("File does not exists. Download Another one.");
                    }
                    else
                    {
                        Debug.Log("Deleting old file with different name at " + m_currentFullPath);
                        // The old file is removed so the folder again holds a single image for the
                        // next comparison.
                        File.Delete(m_currentFullPath);
                    }
                    forceDownload = true;
                }
            }

            if(forceDownload)
            {
                WWW www = new WWW(url);
                m_currentFullPath = Path.Combine(_fullDestinationPath, Path.GetFileName(url));
                // While set, OnDestroy removes m_currentFullPath, the download's target file.
                m_inDownload = true;

                // Yielding the WWW object resumes the coroutine once the request has finished,
                // whether it succeeded or not.
                yield return www;
                m_inDownload = false;
                if (string.IsNullOrEmpty(www.error))
                {
                    SaveImage(Path.Combine(_fullDestinationPath, Path.GetFileName(url)), www.bytes);
                }
                else
                {
                    Debug.Log("Error: " + www.error);
                    // Deleting the folder makes the next run treat the image as never cached, and
                    // m_gettingErrors keeps the starting scene from loading.
                    Directory.Delete(_fullDestinationPath);
                    m_gettingErrors = true;
                }
            }
            if(i == 0)
            {
                // The sprite is loaded by the URL's file name whether it was just downloaded or
                // kept from before; if that file is absent, the holder gets null.
                ConfigImageHolder.getInstance().bkgSprite = LoadImageFromPath(Path.Combine(_fullDestinationPath, Path.GetFileName(url)));
            } else
            {
                ConfigImageHolder.getInstance().logo = LoadImageFromPath(Path.Combine(_fullDestinationPath, Path.GetFileName(url)));
            }
        }

        if (m_gettingErrors == false)
        {
            Debug.Log("END!");
            // The next scene loads only after both images are in the holder, so Awake methods
            // there, such as CustomizeField's, can read them.
            SceneManager.LoadSceneAsync(StartingScene);
        } else
        {
            ConfigDownloader.ThrowErrorsHandler();
        }
    }
    /// <summary>
    /// Reads the file and builds a sprite that spans the whole texture, with a centred pivot and
    /// the file name without its extension as its name. Returns null when the file cannot be read
    /// or the bytes cannot be decoded as an image.
    /// </summary>
    private Sprite LoadImageFromPath(string path)
    {
        byte[] bytes = LoadArrayBytesFromPath(path);

        if (bytes == null)
        {
            Debug.Log("[ConfigJsonReader] LoadImageFromPath result is null!");
            return null;
        }

        Sprite sprite = null;
        // The 2x2 size is only a starting value; LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2);

        if (tex.LoadImage(bytes))
        {
            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = Path.GetFileNameWithoutExtension(path);
        }

        if (sprite == null)
        {
            Debug.LogWarning("[ConfigJsonReader] Sprite illeggilbile");
        }

        return sprite;
    }
    /// <summary>
    /// Returns null when the folder or the file is missing or reading throws, logging the reason
    /// instead of passing the exception on.
    /// </summary>
    private byte[] LoadArrayBytesFromPath(string path)
    {
        byte[] data = null;
        
        if (Directory.Exists(Path.GetDirectoryName(path)) == false)
        {
            Debug.LogWarning("[ConfigJSONReader] Directory does not exist");
            return null;
        }

        if (File.Exists(path) == false)
        {
            Debug.Log("[ConfigJsonReader] File does not exist");
            return null;
        }
        try
        {
            data = File.ReadAllBytes(path);
            Debug.Log("Loaded Data from: " + path.Replace("/", "\\"));
        }
        catch(Exception e)
        {
            Debug.LogWarning("Failed To Load Data from: " + path.Replace("/", "\\"));
            Debug.LogWarning("Error: " + e.Message);
        }
        return data;
    }
    private void SaveImage(string path, byte[] image)
    {
        Debug.Log("Save Image To: " + path);
        try
        {
            File.WriteAllBytes(path, image);
            // Clears only the ReadOnly attribute and leaves the others as they are, so the file
            // can later be deleted or replaced.
            File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            Debug.Log("Saved Data to: " + path.Replace("/", "\\"));
        }
        catch(Exception e)
        {
            Debug.LogWarning("Failed To Save Data to: " + path.Replace("/", "\\"));
            Debug.LogWarning("Error: " + e.Message);
        }
    }
    /// <summary>
    /// Accepts the forms ColorUtility.TryParseHtmlString understands, such as "#RRGGBB" or colour
    /// names; the success flag is not checked, and the out value is returned either way.
    /// </summary>
    private Color ConvertColorFromString(string colorString)
    {
        Color newCol;
        ColorUtility.TryParseHtmlString(colorString, out newCol);
        return newCol;
    }
    /// <summary>
    /// Matching ignores case, so "video" gives VIDEO, and any unknown name such as "banner" falls
    /// back to AUGMENTATION.
    /// </summary>
    private MarkerType ConvertMarkerTypeFromString(string markerType)
    {
        MarkerType ret = MarkerType.AUGMENTATION;

        switch(markerType.ToUpper())
        {
            case "GALLERY":
                ret =  MarkerType.GALLERY;
                break;
            case "VIDEO":
                ret = MarkerType.VIDEO;
                break;
            case "AUGMENTATION":
                ret = MarkerType.AUGMENTATION;
                break;
            case "SHOP":
                ret = MarkerType.SHOP;
                break;
            default:
                ret = MarkerType.AUGMENTATION;
                break;
        }
        return ret;
    }
}
