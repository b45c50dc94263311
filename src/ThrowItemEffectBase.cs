/*
 * Base class for the thrown-item effects. Play stores the controller and both anchors, places the
 * object at the start anchor at unit scale, and runs the subclass's PlayNow coroutine. Subclasses
 * move to downParent for the impact and finish by calling Hide, which destroys the object one
 * second later.
 */
using UnityEngine;
using System.Collections;

public class ThrowItemEffectBase : MonoBehaviour
{
	public UISprite sprite;
	protected ThrowItemController throwItemController;
	protected Transform upParent;
	protected Transform downParent;
	protected AudioUtil audioUtil;
	
	private void Start ()
	{
		// Subclasses use audioUtil only after their first 0.03 second wait, by which time Start
		// has set it.
		this.audioUtil = AudioUtil.GetInstance();
	}
	
	public void Play (ThrowItemController _throwItemController, Transform _upParent, Transform _downParent, bool isThrowByMe)
	{
		this.throwItemController = _throwItemController;
		this.upParent = _upParent;
		this.downParent = _downParent;
		this.transform.parent = this.upParent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = new Vector3(1, 1, 1);
		
		StartCoroutine(PlayNow(isThrowByMe));
	}

	protected int GetRandomRange ()
	{
		// The integer overload of Random.Range excludes the upper bound, so each offset falls
		// between -20 and 19.
		return Random.Range(-20, 20);
	}

	protected virtual IEnumerator PlayNow(bool isThrowByMe)
	{
		yield return null;
	}
	
	protected void Hide()
	{
		StartCoroutine (this.HideLater ());
	}

	private IEnumerator HideLater ()
	{
		yield return new WaitForSeconds(1.0f);
		Destroy(this.gameObject);
	}
}
