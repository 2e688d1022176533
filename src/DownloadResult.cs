/*
 * On start, raises OnDownloadCompleted when the shared app state says the download was not
 * skipped, or OnDownloadSkipped when it was, so exactly one of the two fires. GoToDownload loads
 * the download scene asynchronously.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
public class DownloadResult : MonoBehaviour
{
    [SerializeField] private AppManagerScriptable m_appManager;
    [SerializeField] private string m_downloadingScene;
    public UnityEvent OnDownloadSkipped;
    public UnityEvent OnDownloadCompleted;

    private void Start()
    {
        if (m_appManager.downloadSkipped == false && OnDownloadCompleted != null)
            OnDownloadCompleted.Invoke();
        
        if (m_appManager.downloadSkipped == true && OnDownloadSkipped != null)
            OnDownloadSkipped.Invoke();
    }
    public void GoToDownload()
    {
        SceneManager.LoadSceneAsync(m_downloadingScene);
    }
}
