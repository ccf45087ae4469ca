/*
 * Serializes objects to JSON with settings that skip reference loops and mark every member error
 * as handled. DeepCopy.Clone round-trips an object through JSON, so the copy holds only what
 * serializes. Members that fail are left at their defaults without any error. Each Settings read
 * builds a fresh settings object.
 */
using Newtonsoft.Json;

namespace Ixviro.Common
{
    public static class JsonSerializeClass
    {
        private static JsonSerializerSettings Settings
        {
            get
            {
                return new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Error = (sender, args) => args.ErrorContext.Handled = true
                };
            }
        }

        public static string JsonSerialize(object p_Object)
        {
            return JsonConvert.SerializeObject(p_Object, Settings);
        }

        public static class DeepCopy
        {
            public static T Clone<T>(T p_Source)
            {
                return JsonConvert.DeserializeObject<T>(JsonSerialize(p_Source), Settings);
            }
        }
    }
}
