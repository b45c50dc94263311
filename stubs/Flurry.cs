// Stand-in for the Flurry Analytics agent (global class FlurryAgent): a plain singleton whose
// calls are only printed as "[flurry] ..." lines.
using System;

public class FlurryAgent
{
    private static FlurryAgent instance;

    public static FlurryAgent Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new FlurryAgent();
            }
            return instance;
        }
    }

    public void Init(string apiKey)
    {
        Console.WriteLine("[flurry] init " + apiKey);
    }

    public void onStartSession()
    {
        Console.WriteLine("[flurry] session started");
    }

    public void onEndSession()
    {
        Console.WriteLine("[flurry] session ended");
    }
}
