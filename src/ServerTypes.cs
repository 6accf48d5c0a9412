/// <summary>
/// Declares server request kinds, a response record and response status codes. A response bundles a
/// status, a JSON payload, a token and a message. Status numbers are grouped by range (user codes
/// in the 1000s, devices at 1400, matches at 1500, push at 1600, tokens at 3000) and are often
/// paired as success and failure one apart.
/// </summary>
public enum RequestType
{
    /// <summary>
    /// Request numbers are grouped by tens: user 0 to 4, device 11, friends 21 to 24, balancing 31,
    /// map 41 and 42.
    /// </summary>
    UserRegister = 0,
    UserLogin = 1,
    UserUpdate = 2,
    UserFind = 3,
    UserFindUsername = 4,
    DeviceUpdate = 11,
    FriendAdd = 21,
    FriendAccept = 22,
    FriendDelete = 23,
    FriendList = 24,
    Balancing = 31,
    Map = 41,
    CaptureField = 42,
}

/// <summary>
/// As a struct it is copied on assignment; a default instance has null JsonData, Token and Message
/// and Status 0, which no ServerResponseStatus member names.
/// </summary>
public struct ServerResponseData
{
    public ServerResponseStatus Status;
    public JSONObject JsonData;
    public string Token;
    public JSONObject Message;
}

public enum ServerResponseStatus
{
    Failure = 1,
    UserRegisterGuest = 1005,
    UserRegisterGuestFailed = 1006,
    UserExistEmail = 1010,
    UserExistUsername = 1011,
    UserExistPlatform = 1012,
    UserUpdateSuccessful = 1090,
    UserUpdateFailed = 1091,
    UserChanged = 1098,
    UserLoginPassword = 1102,
    UserLoginEmail = 1103,
    UserLoginUsername = 1104,
    UserNotFound = 1081,
    UserInviteCountUpdated = 1166,
    UserInviteCountUpdateFailed = 1167,
    UserInviteAccepted = 1168,
    UserInviteAcceptFailed = 1169,
    UserPushActivated = 1170,
    UserPushNotActivated = 1171,
    UserPushDeactivated = 1172,
    UserPushNotDeactivated = 1173,
    UserProfileUpdated = 1250,
    UserProfileNotUpdated = 1251,
    UserRolesUpdated = 1260,
    UserRolesNotUpdated = 1261,
    UserEventAdded = 1300,
    UserEventNotAdded = 1301,
    UserRegistered = 1050,
    UserRegisterFailed = 1051,
    UserLoggedIn = 1070,
    UserLoginFailed = 1071,
    DeviceRegistered = 1400,
    DeviceRegisterFailed = 1401,
    DeviceUpdated = 1402,
    DeviceUpdateFailed = 1403,
    DeviceUnregistered = 1405,
    DeviceUnregisterFailed = 1406,
    MatchListSuccessful = 1500,
    MatchListFailed = 1501,
    MatchCreated = 1505,
    MatchCreatedFailed = 1506,
    MatchFound = 1507,
    MatchNotFound = 1508,
    MatchUpdated = 1510,
    MatchUpdateFailed = 1511,
    MatchFinished = 1512,
    MatchFinishedFailed = 1513,
    PushSent = 1600,
    PushFailed = 1601,
    PushFacebookSent = 1610,
    PushFacebookFailed = 1611,
    LovooCreditsRequestSuccess = 1700,
    LovooCreditsRequestFailed = 1701,
    LovooTriggerRequestSuccess = 1710,
    LovooTriggerRequestFailed = 1711,
    TokenValid = 3000,
    TokenInvalid = 3001,
    WrongMethod = 5003,
    BalancingValues = 6001,
    ErrorOccurred = 9999,
}
