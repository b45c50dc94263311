using UnityEngine;
using System;

/// <summary>
/// Lazy singleton over the device's common Java helper (connection check, country code, share,
/// clipboard, vibration, photo picker). Off Android the Java references stay null and every call is a
/// no-op that returns the empty value. GetInstance never returns null.
/// </summary>
public class AndroidCommonPlugins
{
    // The Java class is not named anywhere else in the code.
    private const string JavaClassName = "com.quatevio.common.AndroidCommonPlugins";
    // Nor is the picker's method: it opens the device's picture chooser and answers, through
    // UnitySendMessage, the named method on the named object with the picked file's path.
    private const string PickPhotoMethodName = "pickPhoto";

    private AndroidCommonPlugins()
    {
        
    }

    private static AndroidCommonPlugins instance;

    public static AndroidCommonPlugins GetInstance()
    {
        if(instance == null)
        {
            instance = new AndroidCommonPlugins();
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

    private bool Ready()
    {
        return Application.platform == RuntimePlatform.Android && plugin != null && context != null;
    }

    public bool HaveInternetConnection()
    {
        return Ready() ? plugin.Call<bool>("haveInternetConnection", context) : false;
    }

    public string GetCountryCode()
    {
        return Ready() ? plugin.Call<string>("getCountryCode", context) : string.Empty;
    }

    public void ShareMessage(string chooserTitle, string subject, string message)
    {
        if (Ready())
        {
            plugin.Call("shareMessage", context, chooserTitle, subject, message);
        }
    }

    public void CopyToClipboard(string text)
    {
        if (Ready())
        {
            plugin.Call("copyToClipboard", context, text);
        }
    }

    public void Vibrate(long milliseconds)
    {
        if (Ready())
        {
            plugin.Call("vibrate", context, milliseconds);
        }
    }

    public void PickPhoto(string objectName, string methodName)
    {
        if (Ready())
        {
            plugin.Call(PickPhotoMethodName, context, objectName, methodName);
        }
    }
}
