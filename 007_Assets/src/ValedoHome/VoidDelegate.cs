/*
 * Callback signature with no arguments and no result, for simple notifications.
 */
namespace ValedoHome
{
	public delegate void VoidDelegate();
}
