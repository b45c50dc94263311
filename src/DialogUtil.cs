using UnityEngine;

/// <summary>
/// To keep only one Dialog open in the game.
/// If previous Dialog is not closed, it will be closed automatically to open the new one.
/// </summary>
public class DialogUtil {
	private DialogBase lastDialog;

	private static DialogUtil instance;

	public DialogUtil() {
		
	}
		
	public void Init(){
		lastDialog = null;
	}
		
	public static DialogUtil GetInstance()
	{
		if (instance == null) {
			instance = new DialogUtil ();
			instance.Init ();
		}
		return instance;
	}

	public void RefreshLastDialog(DialogBase dialog){
		// Hides the previous dialog only when a different one opens; reopening the same dialog
		// keeps it visible.
		if (lastDialog != null && lastDialog != dialog) {
			if (lastDialog.gameObject != null) {
				lastDialog.gameObject.SetActive(false);
			}
		}
		lastDialog = dialog;
	}

	public void CleanLastDialog(){
		// Call when the current dialog closes so a later open does not hide an already closed
		// object.
		lastDialog = null;
	}
}
