/*
 * Animates a thrown tomato. It plays 18 flight frames, then 13 splat frames on the target anchor,
 * then holds for 1.5 seconds before calling Hide. The throw sound plays at flight frame 9 and the
 * break sound at splat frame 3, only for the local thrower.
 */
using UnityEngine;
using System.Collections;

public class ThrowTomatoEffect : ThrowItemEffectBase
{
	protected override IEnumerator PlayNow (bool isThrowByMe)
	{
		string namePrefix = "tomato0100";
		for (int i = 1; i < 19; i ++) {
			yield return new WaitForSeconds (0.03f);
			sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 9 && isThrowByMe) {
				audioUtil.PlayThrowItemSound ();
			}
		}
		
		namePrefix = "tomato0200";
		this.transform.parent = downParent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = new Vector3 (-1, 1, 1);
		this.sprite.width = 254;
		this.sprite.height = 156;
		this.sprite.transform.localPosition = new Vector3(-60, 15, sprite.transform.localPosition.z);
		// A random jitter of -20 to 19 units on each axis keeps repeated hits from landing on the
		// same spot.
		this.transform.localPosition = new Vector3(this.transform.localPosition.x + this.GetRandomRange(), this.transform.localPosition.y + this.GetRandomRange(), this.transform.localPosition.z);
		
		for (int i = 1; i < 14; i ++) {
			yield return new WaitForSeconds (0.03f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 3 && isThrowByMe) {
				audioUtil.PlayTomatoBreakSound ();
			}
		}
		
		// This 1.5 second hold plus the 1 second delay in HideLater keep the last splat frame
		// visible for about 2.5 seconds.
		yield return new WaitForSeconds (1.5f);
		this.Hide ();
	}
}
