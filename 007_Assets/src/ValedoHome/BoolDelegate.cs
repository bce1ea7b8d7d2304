/*
 * A callback that reports whether an operation succeeded.
 */
namespace ValedoHome
{
	public delegate void BoolDelegate(bool success);
}
