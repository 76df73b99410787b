namespace ObserverSystem
{
    /// <summary> 옵저버 타입  - enum </summary>
public enum EType
{
    None               ,
    // Observer List
    /// <summary>
    /// 인텐트 데이터 수신했다
    /// </summary>
    OnReceivedIntentData,

    OnCommandMessage,

    /// <summary>
    /// 볼이 만들어졌다
    /// </summary>
    OnBallSetup,

    /// <summary>
    /// 홀 로드
    /// </summary>
    OnLoadHole,

    /// <summary>
    /// MAX stays last so its value equals the entry count before it, 5 here.
    /// </summary>
    MAX,
};   // End of EType

}   // End of namespace
