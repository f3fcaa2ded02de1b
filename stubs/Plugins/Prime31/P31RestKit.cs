// Stand-in for Prime31's P31RestKit.Amazon namespace: PurchaseController imports it but uses nothing from it,
// so it holds only this empty marker type to exist.
namespace P31RestKit.Amazon
{
    internal static class NamespaceMarker
    {
    }
}
