/// <summary>
/// Stage phases backed by int, from None 0 to Paused 5.
/// </summary>
public enum StageStatus : int
{
    None = 0,
    Ready = 1,
    ShotStarted = 2,
    ShotCompleted = 3,
    Result = 4,
    Paused = 5,
}
