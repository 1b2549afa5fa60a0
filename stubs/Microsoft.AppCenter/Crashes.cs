// Stands in for Microsoft.AppCenter.Crashes' Crashes service: named in AppCenter.Start only.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
