// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string CustomId { get; set; }
        public bool CreateAccount { get; set; }
    }

    public class LoginResult
    {
        public string PlayFabId { get; set; }
    }

    /// <summary>
    /// Lacks the SDK's Keys list, so a request here cannot narrow title data to chosen keys.
    /// </summary>
    public class GetTitleDataRequest
    {
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data { get; set; }
    }

    public class GetUserDataRequest
    {
        public string PlayFabId { get; set; }
    }

    public class UserDataRecord
    {
        public string Value { get; set; }
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data { get; set; }
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data { get; set; }
    }

    public class UpdateUserDataResult
    {
    }
}
