/*
 * Holds string identifiers for five star-count achievements and one stars-ranking leaderboard as
 * constants, so callers refer to them by name only.
 */
using UnityEngine;

public static class AGCIds
{
    public const string achievement_500_stars = "70639540";
    public const string achievement_1000_stars = "70639541";
    public const string leaderboard_stars_ranking = "GOS_Brick2_StarsRanking";
    public const string achievement_1500_stars = "70639542";
    public const string achievement_10_stars = "70639538";
    public const string achievement_100_stars = "70639539";
}
