/*
 * Shows a short text message. Each Show call creates a fresh copy of the QuickDialog prefab from
 * Resources under the object named Camera.
 */
using UnityEngine;
using DG.Tweening;

public class QuickDialog
{
    private static QuickDialog instance;
    public static QuickDialog GetInstance()
    {
        if (instance == null)
        {
            instance = new QuickDialog();
        }
        return instance;
    }

    public void Show(string _text)
    {
        if(_text == string.Empty || _text == null)
            return;

        GameObject prefab = Resources.Load("QuickDialog") as GameObject;
        if (prefab != null)
        {
            GameObject dialog = Object.Instantiate(prefab) as GameObject;

            if (dialog != null)
            {
                // Reparenting through transform.parent keeps the world scale, so the next line
                // sets the local scale back to the prefab's.
                dialog.transform.parent = GameObject.Find("Camera").transform;
                dialog.transform.localScale = prefab.transform.localScale;

                QuickDialogController controller = dialog.GetComponent<QuickDialogController>();
                if (controller != null)
                {
                    controller.Text = _text;
                }
            }
        }
    }
}
