/*
 * Rocks this object back and forth as a repeating wobble for as long as it stays active. Each
 * cycle waits 0.5 s and then tweens the local z rotation through −12, 12, −8, 8, −6, 6, −3 and 0
 * degrees with shrinking steps. After a 2.5 s pause it calls Play again, which starts the next
 * cycle. Every tween carries the id "promo_tag", and that id is killed at the start of each cycle.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class AniPromotionTag : MonoBehaviour {

    void OnEnable()
    {
        Play();
    }

    void Play () {

        // Unity stops coroutines when the object is deactivated, and this check stops a new cycle
        // from starting on an inactive object. OnEnable starts the loop again.
        if (this.gameObject != null && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(this.PlayNow());
        }

    }

    IEnumerator PlayNow()
    {
        yield return new WaitForSeconds(0.5f);
        // Killing by id also stops tweens on any other object that uses the same id.
        DOTween.Kill("promo_tag", false);
        this.transform.localRotation = Quaternion.identity;

        // Each wait matches the tween's duration, so every swing starts as the previous one ends.
        // The last swing then runs inside the 2.5 s pause, which makes a cycle about 3.88 s.
        this.transform.DOLocalRotate(new Vector3(0f, 0f, -12f), 0.2f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.2f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, 12f), 0.2f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.2f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, -8f), 0.1f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.1f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, 8f), 0.1f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.1f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, -6f), 0.1f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.1f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, 6f), 0.1f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.1f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, -3f), 0.08f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(0.08f);

        this.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.08f).SetEase(Ease.OutQuad).SetId("promo_tag");
        yield return new WaitForSeconds(2.5f);

        this.Play();

    }

}
