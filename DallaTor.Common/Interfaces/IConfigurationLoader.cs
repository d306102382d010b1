/*
 * Contract for reading and saving string settings by key, and for listing clinic keys as integers.
 */
using System.Collections.Generic;

namespace DallaTor.Common.Interfaces
{
    public interface IConfigurationLoader
    {
        string GetSetting(string key);
        void SaveSetting(string key, string value);
        List<int> GetClinicKeys();
    }
}
