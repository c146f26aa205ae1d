using System.Linq;
using Newtonsoft.Json.Linq;

namespace SeltaVo.Utils
{
    public static class JArrayExtensions
    {
        /// <summary>
        /// The array's elements as plain objects: the value of each primitive element (null for a
        /// JSON null), the token itself for nested arrays and objects.
        /// </summary>
        public static object[] ToObjArray(this JArray array)
        {
            return array.Select(token => token is JValue value ? value.Value : token).ToArray();
        }
    }
}
