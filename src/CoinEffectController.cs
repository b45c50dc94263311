/*
 * Plays a coin-gain effect of particles, a repeating coin sound and a fading +N label, then hides
 * itself. Play writes the label text and toggles the object off and on, and OnEnable does the work
 * each time the object becomes active. The sound coroutine ends the effect by deactivating the
 * object 4.0 seconds after it starts (eight 0.22-second gaps plus 2.24 seconds).
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class CoinEffectController : MonoBehaviour {
    public ParticleSystem psDroppingCoins;
    public ParticleSystem psDroppingCoinsSpark;
    public UISprite imgCoinsAdded;
    public UILabel lblCoins;
    
    /// <summary>
    /// Guards the render queue assignment so it runs on the first enable only; the shared materials
    /// keep the value afterwards, and every renderer using them is affected.
    /// </summary>
    private bool hasInited = false;
    
    // Use this for initialization
    void OnEnable ()
    {
        if(!hasInited)
        {
            psDroppingCoins.GetComponent<Renderer>().sharedMaterial.renderQueue 
        = psDroppingCoinsSpark.GetComponent<Renderer>().sharedMaterial.renderQueue = 4000;
            
            hasInited = true;
        }
        
        psDroppingCoins.Play();
        
        StartCoroutine(PlayGetCoinSound());

        PlayCoinLabelEffect();
    }
    
    /// <summary>
    /// The text is set before enabling, because OnEnable starts the effect; an effect still
    /// showing is switched off first so that it starts again.
    /// </summary>
    public void Play(int coinsAdded)
    {
        lblCoins.text = "+" + coinsAdded;
        
        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
    }
    
    private IEnumerator PlayGetCoinSound()
    {
        AudioUtil audioUtil = AudioUtil.GetInstance();
        
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(0.22f);
        audioUtil.PlayGetCoinsSound();
        
        yield return new WaitForSeconds(2.24f);
        
        this.gameObject.SetActive(false);
    }
    
    private void PlayCoinLabelEffect()
    {
        // The image fades in over 0.5 seconds, stays opaque, then fades out from 1.7 to 2.0
        // seconds; the delays keep the two alpha tweens from running at once.
        DOTween.ToAlpha(() => imgCoinsAdded.color, x => imgCoinsAdded.color = x, 1.00f, 0.5f).SetDelay(0.0f).SetEase(Ease.Linear);
        DOTween.ToAlpha(() => imgCoinsAdded.color, x => imgCoinsAdded.color = x, 0.00f, 0.3f).SetDelay(1.7f).SetEase(Ease.Linear);
    }
}
