/// <summary>
/// Something that raises an event others can listen to.
/// </summary>
public interface IEventTrigger
{
	/// <summary>
	/// The listener receives no event data.
	/// </summary>
	void AddListener(System.Action listener);
}
