/*
 * Keeps view counts per stretch and in total; InitialiseOrUpgrade passes EnsureArraySize the
 * number of StretchType values.
 */
namespace ValedoHome
{

[SerializeAll()]
public class PersistentStretchState
{
    public int[] m_viewCountPerStretch;
    public int m_viewCountTotal;

    public PersistentStretchState()
    {
    }

    public void InitialiseOrUpgrade()
    {
	    int numTypes = System.Enum.GetValues(typeof(StretchManager.StretchType)).Length;

	    HelperFunctions.EnsureArraySize(ref m_viewCountPerStretch, numTypes, 0);
    }
}
}
