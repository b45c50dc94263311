/*
 * Spawns coins under this object with a coin sound sequence and clears them two seconds later.
 * Play activates the object if needed and starts BuildCoins, which restarts the sound, creates 60
 * coins one wait apart, stores them as a batch and starts DestroyMe. DestroyMe always removes the
 * oldest stored batch, so overlapping plays are cleared in the order their batches completed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class CoinEffect : MonoBehaviour {

    public GameObject CoinPerfab;

    /// <summary>
    /// One list per completed BuildCoins run, in completion order.
    /// </summary>
    private List<List<GameObject>> AllCoinsList;

    // Use this for initialization
    void Start ()
    {
        AllCoinsList = new List<List<GameObject>>();
    }

    public void Play()
    {
        if(this.gameObject.activeInHierarchy == false)
        {
            this.gameObject.SetActive(true);
        }

        StartCoroutine("BuildCoins");
    }

    private IEnumerator BuildCoins()
    {
        // Stopping by name before starting means a new play restarts the sound sequence instead of
        // layering a second one over it; both calls must use the string form for the stop to find
        // it.
        StopCoroutine("PlayGetCoinSound");
        StartCoroutine("PlayGetCoinSound");

        List<GameObject> CoinsList = new List<GameObject>();

        for (int i = 0; i < 60; i++)
        {
            GameObject coin = (GameObject)Instantiate(CoinPerfab);

            if (coin != null)
            {
                coin.transform.parent = this.transform;
                coin.transform.localScale = CoinPerfab.transform.localScale;
                // X is random across -480 to 480 and Y sits 16 units above half the screen height,
                // in this object's local space.
                coin.transform.localPosition = new Vector3(Random.Range(-480.0f, 480.0f), Screen.height * 0.5f + 16.0f, 0.0f);
                coin.transform.eulerAngles = new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
                coin.GetComponent<TweenScale>().from = new Vector3(1, 1, 1);
                // Each coin collapses either its Y or its X scale to zero, chosen with even odds
                // since the integer Random.Range excludes 2.
                if(Random.Range(0, 2) == 0)
                {
                    coin.GetComponent<TweenScale>().to = new Vector3(1, 0, 1);
                }
                else
                {
                    coin.GetComponent<TweenScale>().to = new Vector3(0, 1, 1);
                }

                if(Random.Range(0, 2) == 0)
                {
                    coin.GetComponent<TweenRotation>().to = new Vector3(0, 0, 260);
                }
                else
                {
                    coin.GetComponent<TweenRotation>().to = new Vector3(0, 0, -260);
                }
                
                CoinsList.Add(coin);
            }

            yield return new WaitForSeconds(0.01f);
        }

        AllCoinsList.Add(CoinsList);

        StartCoroutine("DestroyMe");
    }


    private IEnumerator DestroyMe()
    {
        yield return new WaitForSeconds(2.0f);

        // Takes index 0 rather than this run's own list; each completed batch starts one
        // DestroyMe, so every batch is still destroyed once.
        if(AllCoinsList.Count > 0)
        {
            foreach(GameObject coin in AllCoinsList[0])
            {
                Destroy(coin);
            }

            AllCoinsList.RemoveAt(0);
        }
    }


    private IEnumerator PlayGetCoinSound()
    {
        AudioUtil.GetInstance().PlayGetCoinsSound();

        yield return new WaitForSeconds(0.22f);

        AudioUtil.GetInstance().PlayGetCoinsSound();

        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        AudioUtil.GetInstance().PlayGetCoinsSound();
       
        yield return new WaitForSeconds(0.22f);
    }
}
