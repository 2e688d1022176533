/*
 * Drives a flock of butterfly objects around one parent animator. Awake gives each butterfly's
 * child animator its own random playback speed. EndJumpingAnimation switches the parent into its
 * Fly state and starts a coroutine that turns inactive butterflies on in timed batches. OnDisable
 * resets the parent and child animators, stops that coroutine and hides every butterfly, so the
 * next enable starts from an empty flock. m_activationCoroutine acts as the shared flag: spawning
 * starts only while it is null, and only OnDisable clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ButterflyBehaviour : MonoBehaviour
{
    [Header("General Settigns")]
    [SerializeField] private AppManagerScriptable m_appManager;
    [SerializeField] private TrackableSettings m_trackableSetting;
    private Animator m_animator;

    private bool m_isActive;
    private IEnumerator m_deactivationCoroutine;
    private IEnumerator m_activationCoroutine;
    private bool m_stopping;
    [Header("List of Butterfleies")]
    [SerializeField]private List<GameObject> m_butterflies = new List<GameObject>();
    [Header("Flying Setting")]
    [SerializeField] private float m_animatorSpeed = 1;

    /// <summary>
    /// Bounds for each butterfly's animator speed, picked once in Awake; with (0.5, 1) each one
    /// gets a speed from 0.5 to 1.
    /// </summary>
    [SerializeField] [MinMaxRange(0.3f, 1f)] [Space(10)] private Vector2 m_subSpeed = new Vector2(0.5f, 1f);
    [SerializeField] [Range(0.1f, 3f)] [Space(10)] private float m_delay = 2f;
    private List<Animator> m_childAnimator = new List<Animator>();
    private void Awake()
    {
        m_animator = GetComponent<Animator>();
        m_animator.speed = m_animatorSpeed;
        // Replaces any reference set in the inspector with the first TrackableSettings found in
        // the scene.
        m_trackableSetting = FindObjectOfType<TrackableSettings>();

        if (m_butterflies != null && m_butterflies.Count > 0)
        {
            Animator _animator = null;
            for (int i = 0; i < m_butterflies.Count; i++)
            {
                _animator = m_butterflies[i].GetComponentInChildren<Animator>();
                // Butterflies without an animator stay in m_butterflies but are left out of
                // m_childAnimator, so the two lists can differ in length.
                if (_animator == null) continue;
                
                _animator.speed = Random.Range(m_subSpeed.x, m_subSpeed.y);
                m_childAnimator.Add(_animator);
                _animator = null;
            }
        }
    }
    private void OnEnable()
    {
        m_stopping = false;
    }
    private void OnDisable()
    {
        m_animator.SetBool("Fly", false);
        // Rebind returns the animator to its default pose and state, so a re-enabled object starts
        // from the beginning instead of mid-flight.
        m_animator.Rebind();

        m_stopping = true;
        m_deactivationCoroutine = null;

        StopAllCoroutines();
        if (m_butterflies.Count > 0)
        {
            for(int i=0;i < m_childAnimator.Count; i++)
                m_childAnimator[i].Rebind();
            
            for (int i = 0; i < m_butterflies.Count; i++)
            {
                m_butterflies[i].SetActive(false);
            }
        }
        m_activationCoroutine = null;
        m_deactivationCoroutine = null;
    }
    private void EndJumpingAnimation()
    {
        m_animator.SetBool("Fly", true);
        m_stopping = false;

        // The field is not cleared when the coroutine finishes, so later calls before the next
        // OnDisable only set Fly and spawn nothing more.
        if (m_butterflies != null && m_butterflies.Count > 0 && m_activationCoroutine == null)
        {
            m_activationCoroutine = SpawnWithDelay(m_delay, 2);
            StartCoroutine(m_activationCoroutine);
        }
    }
    /// <summary>
    /// Walks m_butterflies in order and skips those already active. It places each one at its
    /// parent's origin and activates it, half a second apart, and after every quantity activations
    /// it waits _delay longer. With four inactive butterflies, quantity 2 and a 2 s delay: A, 0.5
    /// s, B, 0.5 s, 2 s pause, C, 0.5 s, D, 0.5 s, 2 s pause.
    /// </summary>
    private IEnumerator SpawnWithDelay(float _delay, int quantity)
    {
        WaitForSeconds delay = new WaitForSeconds(_delay);

        int counter = 0;

        for (int i = 0; i < m_butterflies.Count; i++)
        {
            if (m_butterflies[i].activeSelf)
                continue;
            // Resetting the local position puts a butterfly back at the start even if it had flown
            // off before OnDisable hid it.
            m_butterflies[i].transform.localPosition = new Vector3(0,0,0);
            m_butterflies[i].SetActive(true);
            // m_childAnimator skips butterflies without an animator, so it can't be indexed by i.
            Animator _animator = m_butterflies[i].GetComponentInChildren<Animator>();
            Debug.Log(m_butterflies[i].name + " - " + (_animator != null ? _animator.runtimeAnimatorController.name : "no animator") + " - " + m_butterflies[i].activeInHierarchy);

            counter++;
            yield return new WaitForSeconds(0.5f);

            if (counter == quantity)
            {
                counter = 0;
                yield return delay;
            }
        }
    }
}
