// Stands in for Microsoft.AppCenter.Analytics' Analytics service: named in AppCenter.Start only.
namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}
