/*
 * Newtonsoft.Json converter for PopulationNeedData and its subtypes. ReadJson buffers the whole
 * object, picks the concrete class by whether a _resourceType key exists, then populates that
 * instance; writing is switched off.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixmezo.Data;

namespace Ixmezo
{
    public class PopulationNeedDataConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return typeof(PopulationNeedData).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            // You can access a specific property in the JSON object using standard dictionary syntax.
            if (jsonObject["_resourceType"] != null)
            {
                // A key that holds a JSON null value still counts, since the indexer then returns
                // a token rather than C# null.
                PopulationNeedData newConsumptionNeedData = new ConsumptionNeedData();
                // Populate fills the instance made here, instead of deserialising the base type
                // again, which would re-enter this converter.
                serializer.Populate(jsonObject.CreateReader(), newConsumptionNeedData);
                return newConsumptionNeedData;
            }
            else
            {
                PopulationNeedData newServiceNeedData = new ServiceNeedData();
                serializer.Populate(jsonObject.CreateReader(), newServiceNeedData);
                return newServiceNeedData;
            }
        }

        /// <summary>
        /// With CanWrite false, the serializer writes these objects its default way and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
