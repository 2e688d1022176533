using UnityEngine;
/// <summary>
/// Holds the downloaded background and logo. A plain class, so its one instance outlives scenes.
/// </summary>
public class ConfigImageHolder
{
    private static ConfigImageHolder m_instance;

    public Sprite bkgSprite;
    public Sprite logo;

    public static ConfigImageHolder getInstance()
    {
        if (m_instance == null)
        {
            m_instance = new ConfigImageHolder();
        }
        return m_instance;
    }
}
