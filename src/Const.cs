/*
 * Holds shared static settings. NUM_GAMES counts the games ended in this process and, together
 * with the two interstitial thresholds, decides in GameManager when an ad is requested. The ID
 * strings are passed to AdMob.
 */
using UnityEngine;

public class Const
{
    public static int NUM_GAMES;

    public static int GAMES_PER_INTERSTITIAL = 5;

    public static int MIN_GAMES_FOR_INTERSTITIALS = 3;

    public static string ADMOB_ANDROID_BANNER_ID = "YOUR_ADMOB_ANDROID_BANNER_ID";

    public static string ADMOB_ANDROID_INTERSTITIAL_ID = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID";

    public static string ADMOB_IOS_BANNER_ID = "YOUR_ADMOB_IOS_BANNER_ID";

    public static string ADMOB_IOS_INTERSTITIAL_ID = "YOUR_ADMOB_IOS_INTERSTITIAL_ID";
}
