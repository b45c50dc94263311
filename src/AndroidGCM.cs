using UnityEngine;
using System;

/// <summary>
/// Lazy singleton over the device's local-notification Java helper. Off Android the Java
/// references stay null: the received count is 0 and adding a notification does nothing.
/// </summary>
public class AndroidGCM
{
    // The Java class is not named anywhere else in the code.
    private const string JavaClassName = "com.quatevio.gcm.AndroidGCM";

    private AndroidGCM()
    {
        
    }

    private static AndroidGCM instance;

    public static AndroidGCM GetInstance()
    {
        if(instance == null)
        {
            instance = new AndroidGCM();
            instance.Init();
        }
        return instance;
    }

    private AndroidJavaObject plugin;
    private AndroidJavaObject context;

    private void Init()
    {
        if(Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        using(AndroidJavaClass javaClass = new AndroidJavaClass(JavaClassName))
        {
            plugin = javaClass.CallStatic<AndroidJavaObject>("getInstance");
        }
        using (AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            context = javaClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    public int GetLocalNotificationReceviedCount()
    {
        if (Application.platform != RuntimePlatform.Android || plugin == null || context == null)
        {
            return 0;
        }
        return plugin.Call<int>("getLocalNotificationReceivedCount", context);
    }

    public void AddLocalNotification(string message, int delayMinutes, int id)
    {
        if (Application.platform != RuntimePlatform.Android || plugin == null || context == null)
        {
            return;
        }
        plugin.Call("addLocalNotification", context, message, delayMinutes, id);
    }
}
