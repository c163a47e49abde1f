using System.Runtime.Serialization;

namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// One recipe run of the run history, every field as text ("" when not set).
    /// </summary>
    [DataContract]
    public class DataLogItem
    {
        [DataMember]
        public string RecipeRunGuid { get; set; }

        [DataMember]
        public string ProcessBeginTime { get; set; }

        [DataMember]
        public string ProcessEndTime { get; set; }

        [DataMember]
        public string RecipeName { get; set; }

        [DataMember]
        public string LotName { get; set; }

        [DataMember]
        public string DataLogName { get; set; }

        [DataMember]
        public string RecipeResult { get; set; }
    }
}
