/*
 * Adapts a Newtonsoft JsonSerializer to RestSharp's IDeserializer, so that RestClient.Execute<T>
 * in Client parses JSON responses with Newtonsoft. Client registers Default for its JSON content
 * types, and each instance reads response text and writes objects through the one serializer it
 * was given.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;
using System.IO;

namespace syrotor.api.filemanager
{
    public class NewtonsoftJsonSerializer : IDeserializer
    {
        private JsonSerializer serializer;

        public NewtonsoftJsonSerializer(JsonSerializer serializer)
        {
            this.serializer = serializer;
        }

        public string ContentType
        {
            get { return "application/json"; }
            // The setter ignores assignments, so ContentType always reads application/json.
            set { }
        }

        public string DateFormat { get; set; }

        public string Namespace { get; set; }

        public string RootElement { get; set; }

        /// <summary>
        /// Writes obj as JSON text through a JsonTextWriter and returns the accumulated string.
        /// </summary>
        public string Serialize(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                using (var jsonTextWriter = new JsonTextWriter(stringWriter))
                {
                    serializer.Serialize(jsonTextWriter, obj);
                    return stringWriter.ToString();
                }
            }
        }

        public T Deserialize<T>(IRestResponse response)
        {
            // Parses response.Content as a whole string.
            using (var stringReader = new StringReader(response.Content))
            {
                using (var jsonTextReader = new JsonTextReader(stringReader))
                {
                    return serializer.Deserialize<T>(jsonTextReader);
                }
            }
        }

        public static NewtonsoftJsonSerializer Default
        {
            get
            {
                // Each access creates a new instance whose serializer drops null values, so
                // handlers registered through Default share no state.
                return new NewtonsoftJsonSerializer(new JsonSerializer
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }
        }
    }
}
