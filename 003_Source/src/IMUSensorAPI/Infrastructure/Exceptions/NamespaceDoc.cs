namespace Belletro.IMUSensorAPI.Infrastructure.Exceptions
{
    /// <summary>
    /// JavaLibrarySettings imports this namespace; it holds no types yet.
    /// </summary>
    class NamespaceDoc
    { }
}
