/*
 * Plays a frame-by-frame sprite animation once and then destroys its own object. Play resets to
 * the first frame only when the object was inactive, then starts PlayNow, which steps through
 * frames 02 to 25 and calls Hide.
 */
using UnityEngine;
using System.Collections;

public class DrawRequestEffect : MonoBehaviour {
    public UISprite sprite;
    
    public void Play()
    {
        if (this.gameObject.activeInHierarchy == false)
        {
            sprite.spriteName = "kowtow0001";
            
            this.gameObject.SetActive(true);
        }

        StartCoroutine(PlayNow());
    }
    
    private IEnumerator PlayNow()
    {
        string namePrefix = "kowtow00";
        // Delays before each frame: 0.5 s for 02, 0.3 s for 03, 0.05 s for 04 to 09, 0.1 s for 10
        // to 15 and 0.2 s for 16 to 25, about 3.7 s in total.
        for(int i = 2; i < 26; i++)
        {
            if(this.gameObject.activeInHierarchy)
            {
                if(i == 2)
                {
                    yield return new WaitForSeconds(0.5f);
                }
                else if(i == 3)
                {
                    yield return new WaitForSeconds(0.3f);
                }
                else if(i > 15)
                {
                    yield return new WaitForSeconds(0.2f);
                }
                else if(i > 9)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    yield return new WaitForSeconds(0.05f);
                }
                
                sprite.spriteName = namePrefix+ string.Format("{0:D2}", i);
            }
        }
        
        this.Hide();
    }
    
    private void Hide()
    {
        Destroy(this.gameObject);
    }
}
