/// <summary>
/// Values are explicit, so a new reason should take the next unused number, not reuse one.
/// </summary>
public enum IncomeType
{
    // 기타
    None = 0,
    // 획득-상점구입
    Shop = 1,
    // 획득-일일접속
    RewardDailyAttend = 2,
    // 획득-스테이지 클리어
    RewardClearStage = 3,
    // 획득-광고시청
    RewardWatchAds = 4,
}
