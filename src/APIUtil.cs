/*
 * Singleton that fetches a JSON info record over HTTP, keeps its news fields, and shows an update
 * dialog when the server reports a newer build. It then decides from a saved list of viewed news
 * entries whether the news panel should open. It also writes photos as PNG files under the
 * persistent data folder and loads them back from disk or from the API server into UI textures.
 * CheckUpdate is a coroutine the caller must run; it fills the news fields that NeedDisplayNews,
 * HasNews and PanNews read later. hasPendingNews marks news that could not be shown because the
 * main menu was not the current page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SimpleJSON;
using UnityEngine;

public class APIUtil {
	/// <summary>
	/// Base address for LoadPhotoFromInternet, which appends "photo/&lt;photoId&gt;.png".
	/// </summary>
	public static string APIServerUrl = "https://darkchess1.quatevio.example/dark_chess/";
	public string newsId = string.Empty;
	public string newsTitle = string.Empty;
	public string newsContent = string.Empty;
	/// <summary>
	/// Days that must pass before the same news id is shown again; the server's "nin" value
	/// replaces this default.
	/// </summary>
	public int newsInterval = 999;
	private bool hasPendingNews;

	private static APIUtil instance;

	/// <summary>
	/// Created on the first call; later calls return the same object.
	/// </summary>
	public static APIUtil GetInstance() {
		if (instance == null) {
			instance = new APIUtil();
			instance.Init();
		}
		return instance;
	}

	private void Init() {

	}

	public bool HasPendingNews {
		get {
			return hasPendingNews;
		}
		set {
			hasPendingNews = value;
		}
	}

	public IEnumerator CheckUpdate(DialogNewVersionFound dialogNewVersionFound) {
		string platform = string.Empty;
		
		platform = "A";
		GameUtil gameUtil = GameUtil.GetInstance();
		string lang = gameUtil.GetCurrentLanguageCode();
		string countryCode = gameUtil.GetCountryCode();
		// An empty country code or "TX" is sent as "TW".
		if (string.IsNullOrEmpty(countryCode) || (countryCode == "TX")) {
			countryCode = "TW";
		}

		string url = "https://api.quatevio.example/dark_chess/get_info.php?" + 
			"p=" + platform +
			"&l=" + lang +
			"&c=" + countryCode;

		WWW www = new WWW(url);
		// The coroutine resumes when the request ends; on any error nothing below runs and the
		// fields keep their old values.
		yield return www;

		if (www.error == null) {
			string content = www.text;

			if (content != null && !content.Equals(string.Empty)) {
				JSONNode node = JSON.Parse(content);
				if (node != null) {
					newsId = (string)node["nid"];
					newsInterval = node["nin"].AsInt;
					newsTitle = (string)node["nti"];
					newsContent = (string)node["nco"];

					int versionGooglePlay = node["vgu"].AsInt;
					string strPhotoStorePath = (string)node["url"];
					if (string.IsNullOrEmpty(strPhotoStorePath)) {
						strPhotoStorePath = string.Empty;
					}

					// Example: with "vgu" 90, 86 < 90 so the dialog is shown; it is forced only if
					// "vfu" is also above 86, such as 88.
					int currentClientVersion = 86;
					if (currentClientVersion < versionGooglePlay) {
						int versionForceUpdate = node["vfu"].AsInt;
						bool forceUpdate = currentClientVersion < versionForceUpdate;
						// The dialog may have been destroyed while the request was running, so its
						// game object is checked too.
						if (dialogNewVersionFound != null && dialogNewVersionFound.gameObject != null) {							
							dialogNewVersionFound.Display(strPhotoStorePath, forceUpdate);
						}
					}

					if (NeedDisplayNews()) {
						ShowNewsDialog();
					}
				}
			}
		}
	}

	/// <summary>
	/// Besides deciding, this records the news as seen today in the "nvd" list, whose entries have
	/// the form "&lt;newsId&gt;_MM/dd/yyyy". Nothing is shown until the "lrn" key exists.
	/// </summary>
	private bool NeedDisplayNews() {
		if (!PrefsUtil.HasKey("lrn")) {
			return false;
		}

		if (!string.IsNullOrEmpty(newsId) && !string.IsNullOrEmpty(newsTitle) && !string.IsNullOrEmpty(newsContent)) {
			List<string> viewedNewList = PrefsUtil.GetStringList("nvd", false);

			if (viewedNewList != null && viewedNewList.Count > 0) {
				DateTime specificDate = DateTime.MinValue;
				int removeIndex = -1;
				bool needAddNew = true;

				for (int i = 0; i < viewedNewList.Count; i++) {
					string viewedNew = viewedNewList[i];
					string[] newsParts = viewedNew.Split('_');

					if (newsParts != null && newsParts.Length > 1) {
						string newsDate = newsParts[1];
						// If parsing fails, specificDate becomes DateTime.MinValue, so ts is huge
						// and the entry counts as old.
						DateTime.TryParseExact(newsDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out specificDate);
						DateTime now = DateTime.Now;
						TimeSpan ts = now - specificDate;

						// Example: the entry "12_…" with newsId "12" and an interval of 7 is
						// refreshed to today and shown once 7 or more days have passed; before
						// that, needAddNew is false and the method ends up returning false.
						if (newsParts[0] == newsId) {
							needAddNew = false;

							if (ts.TotalDays >= newsInterval) {
								viewedNewList[i] = newsId + "_" + System.DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
								if (removeIndex > -1) {
									if (removeIndex.ToString() != newsId) {
										viewedNewList.RemoveAt(removeIndex);
									}
								}

								PrefsUtil.SaveStringList("nvd", viewedNewList, false);
								return true;
							}
						}
						else if (ts.TotalDays > 30) {
							// Only the last stale entry of another id is remembered, so at most
							// one old entry is pruned per call.
							removeIndex = i;
						}
					}
				}

				// Removal waits until the loop ends so indices don't shift while scanning. If
				// removal empties the list, it is not saved here.
				if (removeIndex > -1) {
					viewedNewList.RemoveAt(removeIndex);
					if (viewedNewList.Count > 0) {
						PrefsUtil.SaveStringList("nvd", viewedNewList, false);	
					}					
				}
				// The current id had no entry, so it is appended with today's date and shown.
				if (needAddNew) {
					AddNewsToSave(viewedNewList);
					return true;
				}
			}
			else {
				// No list has been saved yet, so the first news is always shown.
				viewedNewList = new List<string>();
				AddNewsToSave(viewedNewList);
				return true;
			}			
		}

		return false;
	}

	/// <summary>
	/// Appends "&lt;newsId&gt;_&lt;today&gt;" and saves the whole list back under "nvd".
	/// </summary>
	private void AddNewsToSave(List<string> viewedNewList) {
		string viewedNew = newsId + "_" + System.DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
		viewedNewList.Add(viewedNew);
		PrefsUtil.SaveStringList("nvd", viewedNewList, false);
	}

	public bool HasNews() {
		if (!string.IsNullOrEmpty(newsId) && !string.IsNullOrEmpty(newsTitle) && !string.IsNullOrEmpty(newsContent)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// If the main menu isn't current or can't be found, hasPendingNews stays true; PanNews clears
	/// it when it later shows the news.
	/// </summary>
	private void ShowNewsDialog() {
		hasPendingNews = true;
		GameUtil gameUtil = GameUtil.GetInstance();
		if (gameUtil.CurrentGamePage == GamePage.MainMenu) {
			GUIMainMenu mainMenu = gameUtil.GetGUIMainMenu();
			if (mainMenu != null) {
				hasPendingNews = false;
				mainMenu.ShowNews();
			}
		}
	}

	/// <summary>
	/// Writes "&lt;persistentDataPath&gt;/photo/.&lt;photoId&gt;.png", creating the folder if
	/// needed. It returns the PNG bytes only when needUpload is true, and null otherwise or when
	/// texture is null.
	/// </summary>
	public byte[] SavePhotoToFile(Texture2D texture, string photoId, bool needUpload) {
		if (texture != null) {
			string path = Application.persistentDataPath + "/photo";
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			if (Directory.Exists(path)) {
				string filePath = path + "/" + "." + photoId + ".png";
				byte[] bytes = texture.EncodeToPNG();
				if (bytes != null) {
					File.WriteAllBytes(filePath, bytes);
					if (needUpload) {
						return bytes;
					}
					else {
						bytes = null;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Checks the same path that SavePhotoToFile writes.
	/// </summary>
	public bool IsPhotoExist(string photoId) {
		string filePath = Application.persistentDataPath + "/photo/" + "." + photoId + ".png";
		FileInfo f = new FileInfo(filePath);
		if (f != null && f.Exists) {
			return true;
		}
		return false;
	}

	public IEnumerator LoadPhotoFromFile(UITexture imgPhoto, string photoId) {
		string path = "file://"  + Application.persistentDataPath + "/photo/" + "." + photoId + ".png";

		WWW www = new WWW(path);
		yield return www;

		if (www != null && www.error == null && www.texture != null) {
			if (imgPhoto != null) {				
				imgPhoto.mainTexture = www.texture;
			}
		}
	}

	/// <summary>
	/// The loaded texture is scaled in place to 200x200 before it is shown, and that scaled texture
	/// is handed to FacebookController to save and upload.
	/// </summary>
	public IEnumerator LoadPhotoFromFileWithRealPath(UITexture imgPhoto, string path) {
		string fullPath = "file://" + path;
		WWW www = new WWW(fullPath);
		yield return www;

		if (www != null && www.error == null && www.texture != null) {
			if (imgPhoto != null) {
				Texture2D tmpTexture = www.texture;
				TextureScale.Bilinear(tmpTexture, 200, 200);
				imgPhoto.mainTexture = tmpTexture;
				Debug.Log("photo loaded");
				FacebookController facebookController = GameUtil.GetInstance().GetFacebookController();
				if (facebookController != null) {
					facebookController.SaveAndUploadPhotoNow(tmpTexture);
				}
			}
		}
	}

	public IEnumerator LoadPhotoFromInternet(UITexture imgPhoto, string photoId) {
		string path = APIServerUrl + "photo/" + photoId + ".png";

		WWW www = new WWW(path);
		yield return www;

		// Each read of www.texture makes a new texture, so it is read once.
		Texture2D texture = (www != null && www.error == null) ? www.texture : null;
		if (texture != null) {
			if (imgPhoto != null) {
				imgPhoto.mainTexture = texture;				
			}
			// Caches the download without uploading, so IsPhotoExist and LoadPhotoFromFile find it
			// next time.
			SavePhotoToFile(texture, photoId, false);
		}
	}

	/// <summary>
	/// Returns an empty string when the key is absent; dict must not be null.
	/// </summary>
	private string GetStringValueFromDictionary(Dictionary<string, object> dict, string key) {
		if (dict.ContainsKey(key)) {
			return dict[key].ToString();
		}

		return string.Empty;
	}
}
