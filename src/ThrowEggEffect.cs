/*
 * Animates a thrown egg. It plays flight frames 1 to 18, then splat frames 1 to 19 on the target
 * anchor. After a 1.5 second hold it plays closing frames 20 to 22, and Hide then destroys it. The
 * throw sound plays at flight frame 10 and the crack at splat frame 5, only for the local thrower.
 */
using UnityEngine;
using System.Collections;

public class ThrowEggEffect : ThrowItemEffectBase
{
	protected override IEnumerator PlayNow (bool isThrowByMe)
	{
		string namePrefix = "egg-0100";
		for (int i = 1; i < 19; i ++) {
			yield return new WaitForSeconds (0.03f);
			sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 10 && isThrowByMe) {
				audioUtil.PlayThrowItemSound ();
			}
		}

		namePrefix = "egg-0200";
		// The effect moves from the thrower's anchor to the target's, and the -1 x scale mirrors
		// it there.
		this.transform.parent = downParent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = new Vector3 (-1, 1, 1);
		this.sprite.width = 208;
		this.sprite.height = 134;
		this.sprite.transform.localPosition = new Vector3(-75, 12, sprite.transform.localPosition.z);
		this.transform.localPosition = new Vector3(this.transform.localPosition.x + this.GetRandomRange(), this.transform.localPosition.y + this.GetRandomRange(), this.transform.localPosition.z);

		for (int i = 1; i < 20; i ++) {
			yield return new WaitForSeconds (0.03f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 5 && isThrowByMe) {
				audioUtil.PlayEggCrackSound();
			}
		}

		// The pause leaves the last splat frame on screen for 1.5 seconds. The closing frames that
		// follow continue the same numbering from 20.
		yield return new WaitForSeconds (1.5f);

		for (int i = 20; i < 23; i ++) {
			yield return new WaitForSeconds (0.03f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);
		}

		yield return new WaitForSeconds (0.05f);
		this.Hide ();
	}
}
