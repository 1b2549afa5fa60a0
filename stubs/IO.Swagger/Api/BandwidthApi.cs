// Stands in for BandwidthApi of the generated client of the cloud API (IO.Swagger.Api).
// The app only names this type (using static); it calls none of its members.
namespace IO.Swagger.Api
{
    /// <summary>
    /// Named by the app only; it has no members, so that nothing comes into scope through it.
    /// </summary>
    public class BandwidthApi
    {
    }
}
