/*
 * Base for GUI screens: Awake caches the GameUtil and AudioUtil singletons for subclasses, and the
 * back button plays a click sound, then runs an overridable coroutine after a 0.1 s delay that
 * here only logs.
 */
using UnityEngine;
using System.Collections;

public class GUIBase : MonoBehaviour
{
    public GUIGeneralPanelTop guiGeneralPanelTop;

    protected GameUtil gameUtil;
    protected AudioUtil audioUtil;

    protected virtual void Awake()
    {
        gameUtil = GameUtil.GetInstance();
        audioUtil = AudioUtil.GetInstance();    
    }

    public virtual void BtnBackClicked()
    {
        audioUtil.PlayButtonClickSound();

        StartCoroutine(BtnBackClickedCoroutine());
    }

    protected virtual IEnumerator BtnBackClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        Debug.Log("back button clicked in gui base");
    }
}
