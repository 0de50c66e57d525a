/*
 * Uses the same member names as AGCIds but with different identifier strings; const values are
 * copied into calling code at compile time, so changed values need callers rebuilt.
 */
using UnityEngine;

public static class GPGSIds
{
    public const string achievement_1500_stars = "CgkI-sOk3OwZEAIQBA";
    public const string achievement_10_stars = "CgkI-sOk3OwZEAIQAA";
    public const string achievement_100_stars = "CgkI-sOk3OwZEAIQAQ";
    public const string leaderboard_stars_ranking = "CgkI-sOk3OwZEAIQBQ";
    public const string achievement_1000_stars = "CgkI-sOk3OwZEAIQAw";
    public const string achievement_500_stars = "CgkI-sOk3OwZEAIQAg";
}
