/*
 * String key-value storage contract, used here for the biometrics flag.
 */
namespace App.Core.Features.Data.Interfaces;

public interface IStorageProvider
{
    string Get(string key);

    void Set(string key, string value);
}
