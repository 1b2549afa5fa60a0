/*
 * Chooses which credential an API call uses: none, user or device.
 */
namespace BrivoNex.Services
{
    public enum CredType
    {
        NONE = 0,
        USER = 1,
        DEVICE = 2
    }
}
