/*
 * Four plain counters for goals that succeeded, failed, were cancelled or were set.
 */
namespace ValedoHome
{

[SerializeAll()]
public class GoalHistory
{
	public int m_noofSuccessful;
	public int m_noofFailed;
	public int m_noofCancelled;
	public int m_noofSet;
};
}
