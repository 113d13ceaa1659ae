// Stand-in for the EGI platform service contract (remote service in the real product).

namespace Jalnovik.EGI.PlatformService.Contract.Dto.BaseInfo
{
    /// <summary>
    /// Keeps this namespace in existence: the first commit names it only in a using line.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
