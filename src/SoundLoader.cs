/*
 * Loads the sound for `url` as a coroutine and plays it on `audioSource` when one is set. It reads
 * a cached file first, from the persistent data path under the MD5 of the url, and otherwise
 * downloads the sound. `status`, `errorType`, `httpCode` and `headers` hold the outcome for other
 * code to read, and `fillHeaders` takes the HTTP code from the STATUS header. After a successful
 * download the bytes are written to the cache, so a later run of the coroutine loads from the
 * file. The progress bar, and its parent if that parent's name contains "progress", is shown only
 * while a download runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class SoundLoader : MonoBehaviour
{
	#region variables

	public Image progressBar;
	public AudioClip soundClip;
	public AudioClip defaultSoundClip;
	public AudioSource audioSource;

	[Header("URL PROPERTIES")]

	public string url;

	public List<string> loadingAlgoritmTrace = new List<string>();
	public static bool TRACE_LOADINGS = false;

	public LoadingStatus status;
	public ErrorType errorType;
	public int httpCode;
	public HeaderKeyValue[] headers;

	[System.Serializable]
	public class HeaderKeyValue
	{
		public string key;
		public string value;
	}

	public enum LoadingStatus
	{
		NONE,
		LOADING,
		ERROR,
		COMPLETE
	}
	public enum ErrorType
	{
		NONE,
		IO,
		TIME_TOO_LONG,
		SERVER,
		DATA_STRUCTURE
	}

	#endregion
	//==============================
	//==============================
	// Use this for initialization
	void Start()
	{

	}
	//==============================	
	//==============================
	public IEnumerator loadCurrentPanoramaSoundLoop()
	{
		// The bar starts hidden and empty so a cache hit never flashes it.
		if (progressBar != null)
		{
			progressBar.fillAmount = 0;
			if (progressBar.enabled == true)
			{
				progressBar.enabled = false;
				if (progressBar.transform.parent.name.ToLower().Contains("progress"))
					progressBar.transform.parent.gameObject.SetActive(false);
			}
		}
		status = LoadingStatus.LOADING;
		errorType = ErrorType.NONE;
		httpCode = 0;

		// The cache path depends only on the url with `Main.URL` stripped, so it is known before
		// any request.
		var path = urlToPath(url);
		Debug.Log(path);
		if (File.Exists(path))
		{
			//loading from local file
			Debug.Log("Loading from FileCache " + path);
			WWW www = new WWW("file://" + path);
			float t = 0;
			while (!www.isDone)
			{
				// `t` sums frame time. Once it passes 15 seconds, each further frame marks a
				// timeout, but the wait continues until the request is done.
				t += Time.deltaTime;
				if (t > 15)
				{
					status = LoadingStatus.ERROR;
					errorType = ErrorType.TIME_TOO_LONG;
					fillHeaders(www.responseHeaders);
				}
				yield return null;
			}
			// A failed cache read has no `yield break`, so control falls through to the download
			// below.
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("Error from FileCache");
				status = LoadingStatus.ERROR;
				errorType = ErrorType.IO;
				fillHeaders(www.responseHeaders);
				www.Dispose();
			}
			else
			{
				status = LoadingStatus.COMPLETE;
				errorType = ErrorType.NONE;
				fillHeaders(www.responseHeaders);
				soundClip = www.audioClip;
				www.Dispose();
				if (audioSource != null)
				{
					audioSource.clip = soundClip;
					audioSource.Play();

				}
				// Frees assets no longer referenced, now that the request has been disposed.
				Resources.UnloadUnusedAssets();
				yield break;
			}
		}
		//loading from Internet
		status = LoadingStatus.LOADING;
		errorType = ErrorType.NONE;
		httpCode = 0;
		WWW wwwInternet = new WWW(url);
		float tInternet = 0;
		while (!wwwInternet.isDone)
		{
			tInternet += Time.deltaTime;
			// `tInternet` is positive from the first frame with a nonzero `deltaTime`, so the bar
			// is shown and updated with the download progress from then on.
			if (tInternet > 0 && progressBar != null)
			{
				progressBar.fillAmount = wwwInternet.progress;
				if (progressBar.enabled == false)
				{
					progressBar.enabled = true;
					if (progressBar.transform.parent.name.ToLower().Contains("progress"))
						progressBar.transform.parent.gameObject.SetActive(true);
				}
			}
			yield return null;
		}
		if (!string.IsNullOrEmpty(wwwInternet.error))
		{
			if (progressBar != null)
			{
				progressBar.fillAmount = 0;
				if (progressBar.enabled == true)
				{
					progressBar.enabled = false;
					if (progressBar.transform.parent.name.ToLower().Contains("progress"))
						progressBar.transform.parent.gameObject.SetActive(false);
				}
			}
			status = LoadingStatus.ERROR;
			fillHeaders(wwwInternet.responseHeaders);
			wwwInternet.Dispose();
			// `fillHeaders` must run first, since it sets `httpCode`. Zero means no STATUS code
			// was parsed, so the failure counts as IO; any parsed code makes it SERVER.
			if (httpCode == 0)
				errorType = ErrorType.IO;
			else
				errorType = ErrorType.SERVER;
			yield break;
		}
		if (progressBar != null)
		{
			progressBar.fillAmount = 1;
			if (progressBar.enabled == false)
			{
				progressBar.enabled = true;
				if (progressBar.transform.parent.name.ToLower().Contains("progress"))
					progressBar.transform.parent.gameObject.SetActive(true);
			}
		}
		status = LoadingStatus.COMPLETE;
		errorType = ErrorType.NONE;
		fillHeaders(wwwInternet.responseHeaders);

		yield return new WaitForSeconds(0.1f);

		// The bytes must be written before `Dispose`, because they are read from the request
		// object.
		saveOnDisc(url, wwwInternet);
		Debug.Log("Save on disc " + url);

		soundClip = wwwInternet.audioClip;
		wwwInternet.Dispose();
		if (audioSource != null)
		{
			audioSource.clip = soundClip;
			audioSource.Play();
		}
		Resources.UnloadUnusedAssets();

		// The bar is hidden again only after the clip has started playing.
		if (progressBar != null)
		{
			progressBar.fillAmount = 1;
			if (progressBar.enabled == true)
			{
				progressBar.enabled = false;
				if (progressBar.transform.parent.name.ToLower().Contains("progress"))
					progressBar.transform.parent.gameObject.SetActive(false);
			}
		}
	}
	//================
	//================
	public void fillHeaders(Dictionary<string, string> dict)
	{
		// Rebuilds `headers` from scratch on each call, one entry per response header, in
		// dictionary order.
		headers = new HeaderKeyValue[dict.Count];
		int i = 0;
		foreach (KeyValuePair<string, string> element in dict)
		{
			headers[i] = new HeaderKeyValue() { key = element.Key, value = element.Value };
			i++;
			switch (element.Key)
			{
				case "STATUS":
					// For example, "HTTP/1.1 404 Not Found" splits into four tokens. "HTTP/1.1"
					// fails to parse and "404" succeeds, so `httpCode` becomes 404. TryParse
					// writes 0 on failure, so a value with no numeric token sets `httpCode` to 0.
					var arr = element.Value.Split(' ');
					int httpCodeParsed = -1;
					for (var k = 0; k < arr.Length; k++)
						if (int.TryParse(arr[k], out httpCodeParsed))
							break;
					if (httpCodeParsed >= 0)
						httpCode = httpCodeParsed;
					break;
                default:
                    break;
			}
		}
	}
	//================
	//================
	public bool saveOnDisc(string url,WWW www)
	{
		// Creates the music folder on demand. An error from WriteAllBytes propagates, so the
		// method returns true whenever it returns at all.
		var strPath = urlToPath(url);
		var directoryPath = urlToDirectory(url);
		if (Directory.Exists(directoryPath) == false)
			Directory.CreateDirectory(directoryPath);
		File.WriteAllBytes(strPath, www.bytes);
		return true;
	}
	//================
	public string urlToDirectory(string url)
	{
		// Ignores its argument: every url maps to the same music folder.
		return Application.persistentDataPath + "/music";
	}
	//================
	public static string urlToPath(string url)
	{
        return Application.persistentDataPath + "/music/" + urlToFileName(url);
	}
	//================
	public static string urlToFileName(string url)
	{
		// Removes the `Main.URL` prefix before hashing. The name is the MD5 of the rest plus
		// ".mp3", whatever the actual content is.
		url = url.Replace(Main.URL,string.Empty);
		return Crypto.getMD5(url) + ".mp3";
	}
	//================
	//================
}
