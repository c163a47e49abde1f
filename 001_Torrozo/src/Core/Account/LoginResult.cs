using System.Runtime.Serialization;

namespace Torrozo.Core.Account
{
    /// <summary>
    /// The answer of a login or an account lookup; AccountInfo is null for an unknown user or a
    /// wrong password.
    /// </summary>
    [DataContract]
    public class LoginResult
    {
        [DataMember]
        public Account AccountInfo { get; set; }

        /// <summary>
        /// The session of the logged-in user, null when the user is not logged in.
        /// </summary>
        [DataMember]
        public string SessionId { get; set; }
    }
}
