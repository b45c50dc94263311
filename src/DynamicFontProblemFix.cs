 
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ForieroEngine.Extensions;

public class DynamicFontProblemFix : MonoBehaviour{
	// Normal Chinese Font txt file (source of CN text appear in App) used for update dynamic font texture	
	private static string chineseTxt = null;
  
	// Default Font For App (PMingLiU, Arial, etc..) used for update dynamic font texture	
	public Font baseFont;
	
	/// <summary>
	/// Runs once when each component starts.
	/// </summary>
	void Start(){
		FixBrokenWord();
	}

	/// <summary>
	/// We call this function for update font texture avoid broken word when building app
	/// </summary>
	public void FixBrokenWord(){
		// Get the chinese text from normal font txt file
		if (null == chineseTxt){
			// Requires a TextAsset at Resources/text. It is cached in a static field, so it loads
			// once per run and every instance shares it.
			TextAsset t = Resources.Load("text") as TextAsset; 
			chineseTxt = t.ToString();
		}

		// baseFont must be assigned in the Inspector. Requesting the characters puts them into the
		// dynamic font texture before any text needs them.
		baseFont.RequestCharactersInTexture(chineseTxt);
	}
}
