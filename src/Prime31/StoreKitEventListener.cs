/*
 * An empty MonoBehaviour; attaching it to a GameObject adds no behavior.
 */
using UnityEngine;


namespace Prime31
{
	public class StoreKitEventListener : MonoBehaviour
	{

	}
}
