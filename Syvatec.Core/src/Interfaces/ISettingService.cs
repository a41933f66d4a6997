/*
 * Declares typed reads of settings by key, and updates that store a string value.
 */
namespace Syvatec.Core.Interfaces
{
    public interface ISettingService
    {
        T GetValue<T>(string key);
        void Update(string key, string value);
    }
}
