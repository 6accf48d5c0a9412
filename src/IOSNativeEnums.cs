/// <summary>
/// Declares integer codes for match data sending, players, turn-based matches, pickers, dialogs,
/// gallery images, property-list value types, purchases, music playback and cloud-service state.
/// Several types give 0 to an Unknown or Default member, so a zero-filled field reads as that
/// member.
/// </summary>
public enum GK_MatchSendDataMode
{
    RELIABLE = 0,
    UNRELIABLE = 1,
}

public enum GK_MatchType
{
    TurnBased = 0,
    RealTime = 1,
}

public enum GK_PhotoSize
{
    GKPhotoSizeSmall = 0,
    GKPhotoSizeNormal = 1,
}

public enum GK_PlayerConnectionState
{
    Unknown = 0,
    Connected = 1,
    Disconnected = 2,
}

public enum GK_TimeSpan
{
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0,
}

public enum GK_TurnBasedMatchStatus
{
    Unknown = 0,
    Open = 1,
    Ended = 2,
    Matching = 3,
}

public enum GK_TurnBasedParticipantStatus
{
    Unknown = 0,
    Invited = 1,
    Declined = 2,
    Matching = 3,
    Active = 4,
    Done = 5,
}

public enum IOSDateTimePickerMode
{
    Time = 1,
    Date = 2,
    DateAndTime = 3,
    CountdownTimer = 4,
}

public enum IOSDialogResult
{
    YES = 0,
    NO = 1,
    RATED = 2,
    REMIND = 3,
    DECLINED = 4,
}

public enum IOSGalleryLoadImageFormat
{
    PNG = 0,
    JPEG = 1,
}

public enum ISD_PlistValueTypes
{
    String = 0,
    Integer = 1,
    Float = 2,
    Boolean = 3,
    Array = 4,
    Dictionary = 5,
}

/// <summary>
/// Yes is 0 and No is 1, the reverse of Convert.ToInt32 on a bool, so
/// (ISN_Bool)Convert.ToInt32(true) is No and default(ISN_Bool) is Yes.
/// </summary>
public enum ISN_Bool
{
    Yes = 0,
    No = 1,
}

public enum ISN_ImageSource
{
    Library = 0,
    Album = 1,
    Camera = 2,
}

public enum ISN_InAppType
{
    Consumable = 0,
    NonConsumable = 1,
}

public enum ISN_InterfaceIdiom
{
    Phone = 0,
    Pad = 1,
    /// <summary>
    /// Undefined is -1, so a zero-filled ISN_InterfaceIdiom reads as Phone rather than Undefined.
    /// </summary>
    Undefined = -1,
}

public enum ISN_SoomlaAction
{
    UPDATE_STATUS = 0,
    UPDATE_STORY = 1,
    UPLOAD_IMAGE = 2,
    GET_CONTACTS = 3,
    GET_FEED = 4,
}

public enum ISN_SoomlaEvent
{
    STARTED = 1,
    FINISHED = 2,
    CANCELLED = 3,
    FAILED = 4,
}

public enum ISN_SwipeDirection
{
    Up = 0,
    Down = 1,
    Left = 2,
    Right = 3,
}

public enum InAppPurchaseState
{
    Purchased = 0,
    Failed = 1,
    Deferred = 2,
    Restored = 3,
}

public enum InstagramPostResult
{
    RESULT_OK = 0,
    NO_APPLICATION_INSTALLED = 1,
    USER_CANCELLED = 2,
    SYSTEM_VERSION_ERROR = 3,
    INTERNAL_EXCEPTION = 4,
}

public enum MP_MusicPlaybackState
{
    Stopped = 0,
    Playing = 1,
    Paused = 2,
    MPMInterrupted = 3,
    SeekingForward = 4,
    SeekingBackward = 5,
}

public enum MP_MusicRepeatMode
{
    /// <summary>
    /// Default (0) and None (1) are distinct, so an unset repeat mode is Default, not None.
    /// </summary>
    Default = 0,
    None = 1,
    One = 2,
    All = 3,
}

public enum MP_MusicShuffleMode
{
    Default = 0,
    Off = 1,
    Songs = 2,
    Albums = 3,
}

public enum SA_EditorNotificationType
{
    Message = 0,
    Achievement = 1,
    Leaderboards = 2,
    Error = 3,
}

public enum SK_CloudServiceAuthorizationStatus
{
    NotDetermine = 0,
    Denied = 1,
    Restricted = 2,
    Authorized = 3,
}

public enum SK_CloudServiceCapability
{
    None = 0,
    MusicCatalogPlayback = 1,
    /// <summary>
    /// Values 0, 1 and 256 share no bits, but without a [Flags] attribute MusicCatalogPlayback |
    /// AddToCloudMusicLibrary is 257, names no member and prints as "257".
    /// </summary>
    AddToCloudMusicLibrary = 256,
}
