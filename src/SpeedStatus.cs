/// <summary>
/// Speed stages; each of two boost levels has its own end state.
/// </summary>
public enum SpeedStatus {
    Normal = 0,
    Up1st = 1,
    Up1stEnd = 2,
    Up2nd = 3,
    Up2ndEnd = 4,
}
