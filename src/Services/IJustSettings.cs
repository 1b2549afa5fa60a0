/*
 * Contract for a string key-value settings store with removal, clearing and session saving.
 */
namespace BrivoNex.Services
{
    public interface IJustSettings
    {
        void ClearAll();

        string GetValueByKey(string key);

        void Remove(string key);

        void SaveSession();

        void SetStringValueByKey(string key, string value);
    }
}
