/*
 * Contract for sending data to an endpoint named by a key, with URL parameters, and parsing the
 * reply into a new T. The new() constraint requires T to have a public parameterless constructor.
 */
using System.Collections.Generic;

namespace DallaTor.Common.Interfaces
{
    public interface IWebAssistant
    {
        T SubmitPost<T>(string endpointkey, IDictionary<string, string> urlparams, object syncData) where T : IWebResultParsable, new();
        T SubmitGetData<T>(string endpointkey, IDictionary<string, string> urlparams, object syncData) where T : IWebResultParsable, new();
    }
}
