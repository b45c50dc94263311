/*
 * Animates a thrown bomb. It plays 21 flight frames on the thrower's anchor. It then moves to the
 * target's anchor, mirrored and slightly jittered, and plays 16 explosion frames before Hide
 * destroys it. Sounds play only when the local player threw it.
 */
using UnityEngine;
using System.Collections;

public class ThrowBombEffect : ThrowItemEffectBase
{
	protected override IEnumerator PlayNow (bool isThrowByMe)
	{
		string namePrefix = "bomb0100";
		for (int i = 0; i < 21; i ++) {
			yield return new WaitForSeconds (0.03f);
			// The {0:D2} format zero-pads the index, so i = 5 gives "bomb010005" and i = 20 gives
			// "bomb010020".
			sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 10 && isThrowByMe) {
				audioUtil.PlayThrowItemSound ();
			}
		}

		namePrefix = "bomb0200";
		// Reparenting to downParent and zeroing the position moves the effect from the thrower's
		// anchor onto the target's.
		this.transform.parent = downParent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = new Vector3 (-1, 1, 1);
		this.sprite.width = 148;
		this.sprite.height = 172;
		this.sprite.transform.localPosition = new Vector3(-9, 18, sprite.transform.localPosition.z);
		this.transform.localPosition = new Vector3(this.transform.localPosition.x + this.GetRandomRange(), this.transform.localPosition.y + this.GetRandomRange(), this.transform.localPosition.z);

		for (int i = 0; i < 16; i ++) {
			yield return new WaitForSeconds (0.03f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 1 && isThrowByMe) {
				audioUtil.PlayBombExplosionSound ();
			}
		}

		this.Hide ();
	}
}
