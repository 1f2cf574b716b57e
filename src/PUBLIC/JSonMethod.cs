using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Services.PUBLIC
{
    public static class JSonMethod
    {
        public static string Serialize<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string Serialize<T>(T obj, string dateTimeFormat)
        {
            return JsonConvert.SerializeObject(obj, new IsoDateTimeConverter { DateTimeFormat = dateTimeFormat });
        }

        /// <summary>
        /// 反序列化，json 为空或格式不对时返回 default(T)
        /// </summary>
        public static T Deserialize<T>(this string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
