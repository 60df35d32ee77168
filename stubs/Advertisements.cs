// Stand-in for Unity's ads service: keeps the metadata it is handed; no ads are shown.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public class MetaData
    {
        public string category;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public MetaData(string category) => this.category = category;
        public void Set(string key, object value) => values[key] = value;
        public object Get(string key) => values.GetValueOrDefault(key);
    }

    public static class Advertisement
    {
        // The metadata handed on, by category.
        public static readonly Dictionary<string, MetaData> metaData = new Dictionary<string, MetaData>();
        public static void SetMetaData(MetaData data) => metaData[data.category] = data;
    }
}
