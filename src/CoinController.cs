/*
 * When the coin collides with an object named Ground, its circle collider becomes a trigger, so it
 * stops colliding physically.
 */
using UnityEngine;

public class CoinController : MonoBehaviour {

	void OnCollisionEnter2D (Collision2D coll) 
	{
		if (coll.gameObject.name == "Ground")
		{
			this.gameObject.GetComponent<CircleCollider2D>().isTrigger = true;
		}
	}
}
