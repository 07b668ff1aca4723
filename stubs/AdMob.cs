// Stand-in for the AdMob plugin: no ad is fetched or shown; the banner and the interstitial are
// logged.
using UnityEngine;

public enum AdMobBanner
{
    SmartBanner
}

public enum AdMobLocation
{
    BottomCenter
}

public static class AdMob
{
    private static bool _interstitialLoaded;

    public static void createBanner(string iosId, string androidId, AdMobBanner banner, AdMobLocation location) =>
        Debug.Log("AdMob: banner " + banner + " at " + location);

    public static void requestInterstital(string androidId, string iosId)
    {
        _interstitialLoaded = true;
        Debug.Log("AdMob: interstitial loaded");
    }

    public static bool isInterstitalReady() => _interstitialLoaded;

    public static void displayInterstital()
    {
        Debug.Log("AdMob: interstitial shown");
        _interstitialLoaded = false;
    }
}
