/*
 * Switches a tab between its active and inactive look by showing one of two child objects and
 * recoloring the label.
 */
using UnityEngine;

public class TabController : MonoBehaviour {
    /// <summary>
    /// Must match the tab's starting look, because SetActive skips the visual update when the
    /// requested state equals this flag.
    /// </summary>
    public bool isActive;
    public GameObject tabActive;
    public GameObject tabInactive;
    public UILabel lblText;
    
    public void SetActive(bool active)
    {
        if(active != isActive)  //Just change when there is change
        {
            if(active)
            {
                tabActive.SetActive(true);
                tabInactive.SetActive(false);
                
                lblText.color = new Color(1.00f, 1.00f, 1.00f);   //FFFFFF
            }
            else
            {
                tabActive.SetActive(false);
                tabInactive.SetActive(true);

                lblText.color = new Color(0.545f, 0.235f, 0.00f);   //8B3C00

            }
        }
        
        isActive = active;
    }
}
