/*
 * Applies one customised colour or sprite to a Text or Image when the object wakes. In COLOR mode
 * it looks up m_stringToSearch by name in the CustomizeScriptable colour list and paints either
 * m_text or m_image. In IMAGE mode it copies the background or logo sprite from ConfigImageHolder
 * into m_image.
 */
using UnityEngine;
using UnityEngine.UI;
public class CustomizeField : MonoBehaviour
{
    public CustomizeScriptable CustomizeScriptable;

    public PropertySelector m_propertySelector;
    public PropertyType m_propertyType;
    public Image m_image;
    public Text m_text;

    [HideInInspector]
    public string m_stringToSearch;

    [HideInInspector]
    public int indexSelection;
    /// <summary>
    /// Chooses what Awake applies; PropertyType chooses which component receives a colour.
    /// </summary>
    public enum PropertySelector
    {
        COLOR,
        IMAGE
    }
    public enum PropertyType
    {
        TEXT,
        IMAGE
    }

    private void Awake()
    {
        if (m_propertySelector == PropertySelector.COLOR) {
            if (m_stringToSearch != null)
            {
                if (this.CustomizeScriptable.ColorInfo != null)
                {
                    int _index = -1;
                    // FindIndex returns the first entry with that name; when nothing matches, the
                    // component keeps its own colour.
                    _index = this.CustomizeScriptable.ColorInfo.FindIndex(x => x.name == m_stringToSearch);
                    if (_index < 0)
                    {
                        return;
                    }
                    if (m_propertyType == PropertyType.TEXT)
                    {
                        m_text.color = this.CustomizeScriptable.ColorInfo[_index].color;
                    }
                    else if (m_propertyType == PropertyType.IMAGE)
                    {
                        m_image.color = this.CustomizeScriptable.ColorInfo[_index].color;
                    }
                }
            }
        } else if(m_propertySelector == PropertySelector.IMAGE)
        {
            if(m_stringToSearch != null)
            {
                if(this.CustomizeScriptable.SpriteInfo != null)
                {
                    // "BkgSprite" selects the background and any other string selects the logo;
                    // values set in ConfigImageHolder after this Awake are not picked up.
                    if(m_stringToSearch == "BkgSprite")
                    {
                        m_image.sprite = ConfigImageHolder.getInstance().bkgSprite;
                    } else
                    {
                        m_image.sprite = ConfigImageHolder.getInstance().logo;
                    }
                }
            }
        }
    }
}
