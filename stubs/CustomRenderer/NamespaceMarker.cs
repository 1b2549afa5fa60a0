// Stands in for the CustomRenderer assembly that ChoicePage and PINSetupPage name in an xmlns
// (clr-namespace:CustomRenderer) but never use: it only makes that namespace and assembly exist.
namespace CustomRenderer
{
    internal static class NamespaceMarker
    {
    }
}
