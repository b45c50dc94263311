// Stand-in for the NativeDialogs plugin (global MonoBehaviour singleton NativeDialogs.Instance).
// A message box or prompt is not drawn: it is printed as a "[dialog] ..." line and kept pending
// until the host or a test answers it with Answer(button, text), which calls the game's callback
// (a prompt's callback gets (text, button), the order in which the game's lambdas take them).
// Dialogs shown while one is pending stack up; Answer answers the newest, as a person would.
// The progress dialog is only printed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeDialogs : MonoBehaviour
{
    private sealed class Dialog
    {
        public string caption;
        public string message;
        public string[] buttons;
        public bool prompt;
        public Action<string> onClick;
        public Action<string, string> onPromptClick;
    }

    private static NativeDialogs instance;
    private readonly List<Dialog> pending = new List<Dialog>();

    public static NativeDialogs Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("NativeDialogs");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<NativeDialogs>();
            }
            return instance;
        }
    }

    /// <summary>True while the progress dialog is up.</summary>
    public bool ProgressShown { get; private set; }

    /// <summary>The dialog waiting for an answer, e.g. "prompt 'Rename': '' [ok|cancel]", or null.</summary>
    public string Pending
    {
        get
        {
            if (pending.Count == 0)
            {
                return null;
            }
            return Describe(pending[pending.Count - 1]);
        }
    }

    public void ShowMessageBox(string caption, string message, string[] buttons, bool cancellable, Action<string> onClickAction)
    {
        Dialog d = new Dialog { caption = caption, message = message, buttons = buttons ?? new string[0], onClick = onClickAction };
        pending.Add(d);
        Console.WriteLine("[dialog] " + Describe(d));
    }

    public void ShowPromptMessageBox(string caption, string message, string[] buttons, bool cancellable, Action<string, string> onClickAction)
    {
        Dialog d = new Dialog { caption = caption, message = message, buttons = buttons ?? new string[0], prompt = true, onPromptClick = onClickAction };
        pending.Add(d);
        Console.WriteLine("[dialog] " + Describe(d));
    }

    public void ShowProgressDialog(string caption, string message, bool cancellable)
    {
        ProgressShown = true;
        Console.WriteLine("[dialog] progress '" + caption + "': '" + message + "'");
    }

    public void HideProgressDialog()
    {
        if (ProgressShown)
        {
            Console.WriteLine("[dialog] progress hidden");
        }
        ProgressShown = false;
    }

    /// <summary>
    /// Answers the newest pending dialog with one of its buttons (by text, ignoring case, or by its
    /// 1-based number) and, for a prompt, the typed text. Returns false when nothing is pending or
    /// the button is not one of the dialog's.
    /// </summary>
    public bool Answer(string button, string text)
    {
        if (pending.Count == 0)
        {
            return false;
        }
        Dialog d = pending[pending.Count - 1];
        string chosen = null;
        foreach (string b in d.buttons)
        {
            if (string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
            {
                chosen = b;
                break;
            }
        }
        int number;
        if (chosen == null && int.TryParse(button, out number) && number >= 1 && number <= d.buttons.Length)
        {
            chosen = d.buttons[number - 1];
        }
        if (chosen == null)
        {
            return false;
        }
        pending.Remove(d);
        if (d.prompt)
        {
            if (d.onPromptClick != null)
            {
                d.onPromptClick(text ?? string.Empty, chosen);
            }
        }
        else if (d.onClick != null)
        {
            d.onClick(chosen);
        }
        return true;
    }

    private static string Describe(Dialog d)
    {
        return (d.prompt ? "prompt '" : "message '") + d.caption + "': '" + d.message + "' [" + string.Join("|", d.buttons) + "]";
    }
}
