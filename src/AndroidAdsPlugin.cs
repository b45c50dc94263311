using UnityEngine;
using System;

public class AndroidAdsPlugin
{

    private AndroidAdsPlugin()
    {
        
    }

    private static AndroidAdsPlugin instance;

    public static AndroidAdsPlugin GetInstance()
    {
        if(instance == null)
        {
            instance = new AndroidAdsPlugin();
            // Init runs only when the instance is first created, so handles left null here are
            // never looked up again by later calls.
            instance.Init();
        }
        return instance;
    }

    private AndroidJavaObject adsPlugins;
    private AndroidJavaObject context;

    private void Init()
    {
        if(adsPlugins == null || context == null)
        {
            // Off Android no Java lookup happens and both handles stay null, so MopubInit does
            // nothing there.
            if(Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            using(AndroidJavaClass javaClass = new AndroidJavaClass("com.quatevio.ads.AndroidAdsPlugin"))
            {
                adsPlugins = javaClass.CallStatic<AndroidJavaObject>("getInstance");
            }
            using (AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // The current Unity activity is kept as the context passed into the Java plugin
                // calls.
                context = javaClass.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }
    }


    public void MopubInit(String adUnitID)
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        // Either handle may still be null if a Java lookup returned nothing; then only a log line
        // is written.
        if (context != null && adsPlugins != null)
        {
            adsPlugins.Call("mopubInit", context, adUnitID);
        }
        else
        {
            Debug.Log("mopub pulgin is null");
        }
    }



}
