using UnityEngine;

namespace ValedoHome
{

/// <summary>
/// The stretches shown to the player. Only the list of stretch types (the profile counts views per type) and the village's testing switch are built so far.
/// </summary>
[AddComponentMenu("ValedoHome/Singletons/StretchManager")]
public class StretchManager : MonoBehaviour
{
    /// <summary>
    /// No stretch types are defined yet, so a per-type count has nothing to index.
    /// </summary>
    public enum StretchType
    {
    }

    private static StretchManager ms_instance;
    private bool m_allowTesting;

    /// <summary>
    /// Singleton class.
    /// </summary>
    public static StretchManager Instance
    {
        get { return ms_instance; }
    }

    /// <summary>
    /// Whether the stretch reminders may be tested for (off while an overlay covers the village)
    /// </summary>
    public bool AllowTesting
    {
        get { return m_allowTesting; }
        set { m_allowTesting = value; }
    }

    protected virtual void Awake()
    {
        // The last instance to wake becomes the singleton, with no check for an existing one.
        ms_instance = this;
    }

    protected virtual void OnDestroy()
    {
        // Only clear the static while it still points here, so destroying a replaced instance
        // leaves the newer one registered.
        if (ms_instance == this)
        {
            ms_instance = null;
        }
    }
}
}
