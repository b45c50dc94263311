// Stand-in for NGUI (Tasharen), the part the game uses: plain components that hold widget state (text, colour, sprite, alpha, values, depth, size) and call their delegates; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Anything laid out on the UI: holds an alpha.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    public virtual float alpha { get; set; } = 1f;
}

/// <summary>
/// A drawn element: colour (alpha is its a), depth and size in pixels.
/// </summary>
public class UIWidget : UIRect
{
    private Color mColor = Color.white;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth { get; set; }

    public int width { get; set; } = 100;

    public int height { get; set; } = 100;

    /// <summary>
    /// Sizes the widget to its image; with no atlas here the size stays as it is.
    /// </summary>
    public virtual void MakePixelPerfect()
    {
    }
}

public abstract class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
    public string spriteName { get; set; }
}

public class UITexture : UIBasicSprite
{
    // The prefab would hold a picture, so the game can read mainTexture.name before loading one.
    private Texture mTexture = new Texture2D(2, 2);

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }
}

public class UILabel : UIWidget
{
    private static readonly Regex urlPattern = new Regex(@"\[url=([^\]]*)\]");

    public string text { get; set; } = "";

    public NGUIText.Alignment alignment { get; set; }

    public int maxLineCount { get; set; }

    /// <summary>
    /// There is no text layout here, so any position finds the first [url=...] link in the text
    /// (null when there is none).
    /// </summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        Match match = urlPattern.Match(text ?? "");
        return match.Success ? match.Groups[1].Value : null;
    }
}

public class UIPanel : UIRect
{
    private float mWidth;
    private float mHeight;

    public int depth { get; set; }

    public Vector2 clipOffset { get; set; }

    public float width
    {
        get { return mWidth; }
    }

    public float height
    {
        get { return mHeight; }
    }

    /// <summary>
    /// Sets the clipping rectangle; only its size is kept.
    /// </summary>
    public void SetRect(float x, float y, float width, float height)
    {
        mWidth = width;
        mHeight = height;
    }
}

public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// Lays out the children of its transform, sorted by name, one cell apart in a column (or a row).
/// </summary>
public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Vertical;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    /// <summary>
    /// When set, the grid repositions on its next Update.
    /// </summary>
    public bool repositionNow { get; set; }

    private void Start()
    {
        Reposition();
    }

    private void Update()
    {
        if (repositionNow)
        {
            Reposition();
        }
    }

    public virtual void Reposition()
    {
        repositionNow = false;
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }
        children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        for (int i = 0; i < children.Count; i++)
        {
            float z = children[i].localPosition.z;
            if (arrangement == Arrangement.Horizontal)
            {
                children[i].localPosition = new Vector3(i * cellWidth, 0f, z);
            }
            else
            {
                children[i].localPosition = new Vector3(0f, -i * cellHeight, z);
            }
        }
    }
}

/// <summary>
/// A bar whose value runs from 0 to 1; with numberOfSteps above 1 it snaps to the steps.
/// </summary>
public class UIProgressBar : UIWidgetContainer
{
    public int numberOfSteps;

    private float mValue = 1f;

    public float value
    {
        get
        {
            if (numberOfSteps > 1)
            {
                return (float)Math.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            }
            return mValue;
        }
        set { mValue = Math.Clamp(value, 0f, 1f); }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}

public class UIScrollView : MonoBehaviour
{
}

/// <summary>
/// A text field: holds the typed value and shows it on its label.
/// </summary>
public class UIInput : MonoBehaviour
{
    private UILabel mLabel;
    private string mValue = "";

    /// <summary>
    /// The label that shows the text: the one set, else the first under the input, else one added
    /// to it (as the prefab would have held one).
    /// </summary>
    public UILabel label
    {
        get
        {
            if (mLabel == null)
            {
                mLabel = gameObject.GetComponentInChildren<UILabel>() ?? gameObject.AddComponent<UILabel>();
            }
            return mLabel;
        }
        set { mLabel = value; }
    }

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            label.text = mValue;
        }
    }

    public bool isSelected { get; set; }
}

/// <summary>
/// A chat-style list: keeps every line added, oldest first.
/// </summary>
public class UITextList : MonoBehaviour
{
    public List<string> lines { get; } = new List<string>();

    public void Add(string text)
    {
        lines.Add(text);
    }
}

/// <summary>
/// Flip-book animation of a sprite; only its frame counter is kept.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
    public int frameIndex { get; private set; }

    public void ResetToBeginning()
    {
        frameIndex = 0;
    }
}

/// <summary>
/// A tween component set up in the scene; it holds its settings and progress but moves nothing.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public float tweenFactor { get; private set; }

    public void ResetToBeginning()
    {
        tweenFactor = 0f;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;
}

/// <summary>
/// A callback held for a UI event.
/// </summary>
public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public bool Execute()
    {
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    /// <summary>
    /// Adds the callback to the list unless it is there already; returns its entry.
    /// </summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        foreach (EventDelegate del in list)
        {
            if (del.mCallback != null && del.mCallback.Equals(callback))
            {
                return del;
            }
        }
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            del.Execute();
        }
    }
}

/// <summary>
/// Calls a delegate when its object is clicked; NGUI sends the OnClick message.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(gameObject);
        }
    }

    /// <summary>
    /// The object's listener, added when it has none.
    /// </summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }
}

/// <summary>
/// Runs its lists of delegates on press and release; NGUI sends the OnPress message.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
    // Not copied to a clone: each object keeps its own lists, as there is no Inspector setup.
    [NonSerialized]
    public List<EventDelegate> onPress = new List<EventDelegate>();
    [NonSerialized]
    public List<EventDelegate> onRelease = new List<EventDelegate>();

    public void OnPress(bool pressed)
    {
        EventDelegate.Execute(pressed ? onPress : onRelease);
    }
}

/// <summary>
/// The UI camera's input state: the object last selected and where the last touch hit.
/// </summary>
public class UICamera : MonoBehaviour
{
    public static Vector3 lastWorldPosition;

    public static GameObject selectedObject { get; set; }
}

/// <summary>
/// No localisation data here: a key is its own text. The language is held, Traditional Chinese at
/// first.
/// </summary>
public static class Localization
{
    public static string language { get; set; } = "TraditionalChinese";

    public static string Get(string key)
    {
        return key;
    }

    public static string Get(string key, bool warnIfMissing)
    {
        return key;
    }
}

public static class NGUIMath
{
    /// <summary>
    /// Packs a colour as RRGGBBAA, red in the high byte.
    /// </summary>
    public static int ColorToInt(Color c)
    {
        int result = ToByte(c.r) << 24;
        result |= ToByte(c.g) << 16;
        result |= ToByte(c.b) << 8;
        result |= ToByte(c.a);
        return result;
    }

    /// <summary>
    /// The low 24 bits as six upper-case hex digits, e.g. 0xFF8000 gives "FF8000".
    /// </summary>
    public static string DecimalToHex24(int num)
    {
        return (num & 0xFFFFFF).ToString("X6");
    }

    private static int ToByte(float f)
    {
        return (int)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
    }
}

public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
    }

    // Colour codes [RRGGBB], [RRGGBBAA], [-] and the style tags [b] [i] [u] [s] [sub] [sup] [c] [url=...].
    private static readonly Regex symbolPattern = new Regex(
        @"\[(?:[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8}|-|/?[bius]|/?sub|/?sup|/?c|/url|url=[^\]]*)\]");

    /// <summary>
    /// The text without its colour codes and style tags.
    /// </summary>
    public static string StripSymbols(string text)
    {
        if (text == null)
        {
            return null;
        }
        return symbolPattern.Replace(text, "");
    }
}
