/// <summary>
/// 게임 오브젝트 타입
/// </summary>
public enum ObjType
{
    /// <summary>
    /// Triangle kinds use values 1 through 4.
    /// </summary>
    None   = 0,
    Tri1   = 1,
    Tri2   = 2,
    Tri3   = 3,
    Tri4   = 4,
    /// <summary>
    /// Rectangle kinds use 10 through 15.
    /// </summary>
    Rect      = 10,
    RectHorz  = 11,
    RectVert  = 12,
    RectCross = 13,
    RectNeigb = 14,
    RectDefense = 15,

    /// <summary>
    /// Gem kinds use 20 and above, apart from the shapes.
    /// </summary>
    GemStart = 20,
    GemHorz = 21,
    GemVert = 22,
    GemCross = 23,
    GemAngle = 27,
    GemBall = 28,
}
