/*
 * Holds a name label and a status sprite for one achievement row.
 */
using UnityEngine;

public class GUIAchiementRowController : MonoBehaviour
{
	public UILabel lblName;
	public UISprite imgStatus;

	void Start () {
	
	}

	void Update () {
	
	}
}
