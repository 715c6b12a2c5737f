/*
 * Abstract base giving data models nullable creation and update timestamps, which System.Text.Json
 * skips when serializing and deserializing.
 */
namespace GARLEREX.HuntTag.Data
{
    using System;
    using System.Text.Json.Serialization;

    public abstract class DataModelBase
    {
        [JsonIgnore]
        public DateTime? CreatedOn { get; set; }

        [JsonIgnore]
        public DateTime? UpdatedOn { get; set; }
    }
}
