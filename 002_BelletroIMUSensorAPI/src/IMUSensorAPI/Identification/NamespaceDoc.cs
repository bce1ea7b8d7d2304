namespace Belletro.IMUSensorAPI.Identification
{
    /// <summary>
    /// Left internal and empty so it never shows in the public API.
    /// </summary>
    class NamespaceDoc
    {
        // dummy class for doxygen namespace documentation
    }
}
