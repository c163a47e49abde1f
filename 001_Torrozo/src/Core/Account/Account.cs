using System.Runtime.Serialization;

namespace Torrozo.Core.Account
{
    /// <summary>
    /// A user of the program as the UI sees it: the user name and the role.
    /// </summary>
    [DataContract]
    public class Account
    {
        /// <summary>
        /// The user name.
        /// </summary>
        [DataMember]
        public string AccountId { get; set; }

        [DataMember]
        public string Role { get; set; }
    }
}
