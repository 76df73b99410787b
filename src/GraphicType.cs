/// <summary>
/// CustomIntentData.graphic_type 값. 0은 3D, 1은 2D.
/// </summary>
public static class GraphicType
{
    public const int NONE = 0;
}
