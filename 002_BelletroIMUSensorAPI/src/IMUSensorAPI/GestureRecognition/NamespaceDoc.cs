namespace Belletro.IMUSensorAPI.GestureRecognition
{
    /// <summary>
    /// Internal and empty, so it adds nothing to the public API.
    /// </summary>
    class NamespaceDoc
    {
        // dummy class for doxygen namespace documentation
    }
}
