/*
 * Animates a thrown item. It plays 14 flight frames, then on the target anchor nine quick impact
 * frames at 0.03 seconds and eleven slower frames at 0.08 seconds, then calls Hide. The throw
 * sound plays at flight frame 7 and the hit sound at impact frame 3, only for the local thrower.
 */
using UnityEngine;
using System.Collections;

public class ThrowShitEffect : ThrowItemEffectBase
{
	protected override IEnumerator PlayNow (bool isThrowByMe)
	{
		string namePrefix = "shit0100";
		for (int i = 1; i < 15; i ++) {
			yield return new WaitForSeconds (0.03f);
			sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 7 && isThrowByMe) {
				audioUtil.PlayThrowItemSound();
			}
		}
		
		namePrefix = "shit0200";
		this.transform.parent = downParent;
		this.transform.localPosition = Vector3.zero;
		this.transform.localScale = new Vector3 (-1, 1, 1);
		this.sprite.width = 210;
		this.sprite.height = 130;
		// Because the parent is scaled -1 on x, this -70 offset places the sprite 70 units to the
		// right on screen.
		this.sprite.transform.localPosition = new Vector3(-70, 27, sprite.transform.localPosition.z);
		this.transform.localPosition = new Vector3(this.transform.localPosition.x + this.GetRandomRange(), this.transform.localPosition.y + this.GetRandomRange(), this.transform.localPosition.z);
		
		for (int i = 1; i < 10; i ++) {
			yield return new WaitForSeconds (0.03f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);

			if (i == 3 && isThrowByMe) {
				audioUtil.PlayShitGetSound();
			}
		}
		
		// The slower 0.08 second step spreads frames 10 to 20 over about 0.88 seconds, continuing
		// the numbering of the loop above.
		for (int i = 10; i < 21; i ++) {
			yield return new WaitForSeconds (0.08f);
			this.sprite.spriteName = namePrefix + string.Format ("{0:D2}", i);
		}
		
		this.Hide ();
	}
}
