namespace Normetra.InspectionsApp.Helpers
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Normetra.InspectionsApp.Data;
    using Velvelin.Authentication;
    using Velvelin.Authentication.Data;

    /// <summary>
    /// The one JSON form the app writes and reads: the cache files, the API's answers and the
    /// report packages it uploads. Indented, as the information window measures it.
    /// </summary>
    public static class JsonSettings
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new InterfaceContractResolver(),
            Formatting = Formatting.Indented
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        /// <summary>
        /// Reads each interface the data classes hold as the class the app uses for it.
        /// </summary>
        private class InterfaceContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType == typeof(IFileContent))
                    return base.CreateContract(typeof(Document));
                if (objectType == typeof(IIdentity))
                    return base.CreateContract(typeof(Identity));
                if (objectType == typeof(IOrganisation))
                    return base.CreateContract(typeof(Organisation));
                if (objectType == typeof(IRole))
                    return base.CreateContract(typeof(Role));
                return base.CreateContract(objectType);
            }
        }
    }
}
