/// <summary>
/// Scene states with implicit values: None is 0, then Init is 1, up to Play at 9.
/// </summary>
public enum SceneState
{
    None = 0,
    Init,
    Enter,
    LoadingData,
    LoadingResources,
    _3D_CourseView,
    _3D_SelectPlayerView,
    _2D_CourseView,
    Wait,
    Play,
};
