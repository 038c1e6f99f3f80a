/*
 * Data-contract type with a flag that defaults to true and text that defaults to "Hello ", both
 * serialized through their public properties.
 */
using System.Runtime.Serialization;

namespace XMLWcfService
{
    [DataContract]
    public class CompositeType
    {
        bool boolValue = true;
        string stringValue = "Hello ";

        [DataMember]
        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        [DataMember]
        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; }
        }
    }
}
