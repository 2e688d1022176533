/*
 * Switches this object's children on and off together with itself. Start records every direct
 * child with its index as its id. OnEnable and OnDisable then activate or deactivate either all
 * recorded children or only those whose ids appear in m_disableChildID. Children are held by
 * reference, so they keep following this object even after being moved elsewhere in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
public class ChildInfos
{
    public int id = -1;
    public GameObject obj;
}
public class DetachChildStatus : MonoBehaviour
{
    private List<ChildInfos> m_child= new List<ChildInfos>();
    [SerializeField]
    private bool m_disableIDs;
    [SerializeField]
    private int[] m_disableChildID;

    private void Start()
    {
        // The first OnEnable runs before Start, while this list is still empty, so the first
        // enable switches nothing.
        for (int i = 0; i < transform.childCount; i++)
        {
            m_child.Add(new ChildInfos { id = i, obj = transform.GetChild(i).gameObject });
        }

        
        // In id mode, a null array disables the component; an empty array only logs, and both
        // toggles then do nothing.
        if (m_disableIDs && m_disableChildID == null)
        {
            Debug.LogError("[DetachChildStatus] ID en/disable checked, but array is null.");
            this.enabled = false;
            return;
        } 
        else if(m_disableIDs && m_disableChildID.Length == 0)
        {
            Debug.LogWarning("[DetachChildStatus] ID en/disable checked, but no ids founded.");
            return;
        }
        if (m_disableIDs)
            Debug.Log(m_disableIDs + " - " + m_disableChildID[0]);
        
    }
    private void OnEnable()
    {
        int _index = -1;
        for (int i = 0; i < m_child.Count; i++)
        {
            // The children whose ids are listed in m_disableChildID are switched; with ids {0, 2},
            // children 0 and 2.
            if (m_disableIDs)
            {
                // Ids are read only while i is below both the child count and the array length;
                // with three children and ids {0, 1, 2, 4}, the id 4 is never read.
                if (i < m_disableChildID.Length)
                {
                    _index = m_child.FindIndex(x => x.id == m_disableChildID[i]);
                    if (_index != -1)
                    {
                        m_child[_index].obj.SetActive(true);
                        Debug.Log(m_child[_index].obj.name + " - Activated");
                    }
                }
                else if (i >= m_disableChildID.Length)
                {
                    break;
                }
            }
            else
            {
                m_child[i].obj.SetActive(true);
            }
        }
    }
    private void OnDisable()
    {
        int _index = -1;
        // Mirrors OnEnable with the same id rule.
        for (int i = 0; i < m_child.Count; i++)
        {
            if (m_disableIDs)
            {
                if (i < m_disableChildID.Length)
                {
                    _index = m_child.FindIndex(x => x.id == m_disableChildID[i]);
                    if (_index != -1)
                    {
                        Debug.Log(m_child[_index].obj.name + " - Dectivated");
                        m_child[_index].obj.SetActive(false);
                    }
                }
                else if (i >= m_disableChildID.Length)
                {
                    break;
                }
            }
            else
            {
                m_child[i].obj.SetActive(false);
            }
        }
    }
}
