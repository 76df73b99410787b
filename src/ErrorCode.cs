/// <summary>
/// Codes are grouped by range: 0 and 1 are normal exits, 100 is unknown, 10000s intent, 20000
/// connectivity, 30000s CNPS, 40000s PALM.
/// </summary>
public enum ErrorCode
{
    NoError = 0,
    // 사용자 요청에 의한 종료
    UserExit = 1,
    /// <summary>
    /// Explicit values keep existing codes fixed when entries are added, so new codes belong inside
    /// their group's range.
    /// </summary>
    Unknown = 100,

    // ============================================
    // 인텐트 코드
    // ============================================
    /// <summary>증강현실 3D종료 게임ID없음</summary>
    IntentError_NoGameID = 10000,
    /// <summary>증강현실 3D종료 라운드ID없음</summary>
    IntentError_NoRoundID = 10001,
    /// <summary>증강현실 3D종료 리플레이ID없음</summary>
    IntentError_NoReplayID = 10002,
    /// <summary>증강현실 3D종료 그래픽타입없음</summary>
    IntentError_NoGraphicsType = 10003,
    /// <summary>증강현실 3D종료 채널정보없음</summary>
    IntentError_NoChannel = 10004,
    /// <summary>증강현실 3D종료 부모 데이터 오류</summary>
    ParentDataIsInvalid = 10005,

    /// <summary>증강현실 3D종료 인터넷연결이안됨</summary>
    NotReachable = 20000,

    // ============================================
    // CNPS 코드
    // ============================================
    /// <summary>게임 데이터없 (채널 까지 있는데 안쪽에 게임 데이터가 없음)</summary>
    CNPS_NoChannelData = 30001,
    /// <summary>게임 데이터없</summary>
    CNPS_NoGameData = 30002,
    /// <summary>홀데이터없음</summary>
    CNPS_NoHoleData = 30003,
    /// <summary>플레이어 데이터없음</summary>
    CNPS_NoPlayerData = 30004,
    /// <summary>샷 데이터없음</summary>
    CNPS_NoShotData = 30005,
    /// <summary>라운드 데이터 없음</summary>
    CNPS_NoRoundData = 30006,
    /// <summary>유효하지 않은 채널 데이터</summary>
    CNPS_InvalidChannelData = 30007,

    /// <summary>
    /// Like the CNPS group, PALM codes start at 40001.
    /// </summary>
    PALM_No2DMap = 40001,
    PALM_NoHoleData = 40002,
    PALM_NoCourseData = 40003,
    PALM_No3DMap = 40004,
}
