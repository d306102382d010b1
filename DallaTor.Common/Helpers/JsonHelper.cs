using DallaTor.Logging;
using System;
using System.Web.Script.Serialization;

namespace DallaTor.Common.Helpers
{
    public static class JsonHelper
    {
        private static object logger = Logger.GetLogger(typeof(JsonHelper));
        static JavaScriptSerializer javaScriptSerializer = null;

        private static JavaScriptSerializer ScriptSerializer
        {
            get
            {
                if (javaScriptSerializer == null)
                {
                    javaScriptSerializer = new JavaScriptSerializer();
                    javaScriptSerializer.MaxJsonLength = int.MaxValue;
                }
                return JsonHelper.javaScriptSerializer;
            }
        }

        public static T FromJson<T>(this string inputString) where T : class
        {
            try
            {
                return ScriptSerializer.Deserialize<T>(inputString);
            }
            catch (Exception ex)
            {
                Logger.Log(logger, string.Format("Failed to deserialize object from json string.  Expected : {0}, Message: {1}", typeof(T).Name, ex.Message), Logger.ELogLevel.Error);
                Logger.Log(ex.StackTrace, Logger.ELogLevel.Debug);
                Logger.Log(logger, string.Format("FAILED to deserialize json input[{0}]:{1}", typeof(T).Name, EncryptionHelper.ProtectString(inputString)), Logger.ELogLevel.Debug);
                throw;
            }
        }

        public static string ToJson(this object inputObject)
        {
            return ScriptSerializer.Serialize(inputObject);
        }
    }
}
