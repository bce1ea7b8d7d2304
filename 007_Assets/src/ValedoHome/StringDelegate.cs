/*
 * Callback signature that receives a single string and returns nothing.
 */
namespace ValedoHome
{
	public delegate void StringDelegate(string value);
}
