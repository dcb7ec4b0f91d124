/*
 * Loads a panorama texture into a shared material. It reads from a disk cache under
 * persistentDataPath first, and otherwise downloads over HTTP within 120 seconds and saves the
 * result to that cache. It then picks and plays a sound and fades the panorama, sound volume and
 * pins back in. loadPanorama starts loadPanoramaLoop, or defers it to OnEnable while the object is
 * inactive. status, errorType and httpCode carry results between the coroutines, UnityEvents mark
 * each stage, and pins stop blocking raycasts while loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;

public class PanoramaLoader : MonoBehaviour {

	[Header("URL PROPERTIES")]
	public string url;
	public LoadingStatus status;
	public ErrorType errorType;
	public int httpCode;
	public HeaderKeyValue[] headers;

	public List<string> loadingAlgoritmTrace = new List<string>();

	public Material material;
	public Image progressBar;
	public VRSceneController vrScene;
	public Main.PanoramaData data;
	public PinController[] pins;
	public Texture2D defaultPanorama;

	public SoundLoader soundLoader;

    public ButtonEvent errorButtonEvent;
	public bool waitingEnabledToLoadPanorama;
	/// <summary>
	/// Holds the crypt flag of a load that loadPanorama deferred until OnEnable.
	/// </summary>
	bool waitingCrypt = true;

	[Header("OTHER PROPERTIES")]
	public float hideSpeed = 3;
	public float showSpeed = 1;

	public static bool TRACE_LOADINGS = false;

	public UnityEvent OnPanoramaHideStart;
	public UnityEvent OnPanoramaHideComplete;

	public UnityEvent OnPanoramaLoadComplete;
	public UnityEvent OnPanoramaLoadError;

	public UnityEvent OnPanoramaShowComplete;

	public UnityEvent OnPanoramaPreShowComplete;

	void Start () {
	
	}
	
	public void setErrorButtonEvent(ButtonEvent buttonEvent) {
		errorButtonEvent = buttonEvent;
	}

	/// <summary>
	/// Without this, status could stay LOADING and every later loadPanorama call would return
	/// early.
	/// </summary>
	void OnDisable() {
		if(status == LoadingStatus.LOADING) {
			status = LoadingStatus.ERROR;
		}
	}

	void OnEnable() {
		if(waitingEnabledToLoadPanorama) {
			waitingEnabledToLoadPanorama = false;
			StartCoroutine(loadPanoramaLoop(waitingCrypt));
		}
	}

	public void loadPanorama(bool crypt = true) {
		if(status == LoadingStatus.LOADING) {
			return;
		}
		// Any earlier loop, including a running fade, is stopped before a new load starts.
		StopAllCoroutines();
		if(!gameObject.activeInHierarchy) {
			Debug.Log("--PanoramaLoader-- loadPanorama() object is inactive.");
			waitingEnabledToLoadPanorama = true;
			waitingCrypt = crypt;
		}
		else {
			StartCoroutine(loadPanoramaLoop(crypt));
		}
	}

	public void hideAllImmediately() {
		// Sets the material to black at full alpha; fadePins with 0 also hides the pins and turns
		// off their raycast blocking.
		float val = 0;
		material.color = new Color(val,val,val,1);
		fadePins(val);
	}

	public IEnumerator loadPanoramaLoop(bool crypt = true) {

		// Both hide events fire back to back with no fade between them.
		OnPanoramaHideStart.Invoke();
		OnPanoramaHideComplete.Invoke();
		Debug.Log ("Загружаем панораму");
		yield return StartCoroutine(loadCurrentPanoramaLoop(crypt));

		// Sound loads only after a successful load; on failure the error button handler runs
		// instead, and the fade-in runs in both cases.
		if(errorType == ErrorType.NONE && status == LoadingStatus.COMPLETE) {
			OnPanoramaLoadComplete.Invoke();
			Debug.Log ("Загружаем звук");
			yield return StartCoroutine(initializeSoundLoadLoop());
		}
		else {
			OnPanoramaLoadError.Invoke();
            if(errorButtonEvent != null) {
                errorButtonEvent.ButtonOnClick();
            }
		}
		Debug.Log ("Отображаем");
		yield return StartCoroutine(showCurrentPanoramaLoop());
		yield return new WaitForSeconds(0.3f);
		OnPanoramaShowComplete.Invoke();
	}

	public IEnumerator initializeSoundLoadLoop() {
		if(soundLoader != null) {

			string soundId = string.Empty;

			// The sound id comes from the panorama, otherwise from the apartment listing it; if
			// both are empty, the default clip plays.
			if(data != null) {
				if (!string.IsNullOrEmpty(data.soundId)) {
					Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Музыка для панорамы есть...");
					soundId = data.soundId;
				}
				else {
					soundId = getAppartmentSoundId(data);
					if(!string.IsNullOrEmpty(soundId)) {
						Debug.Log(soundId);
						Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Музыку для панорамы берем из апартаментов...");
					}
				}
			}
			  
			if(!string.IsNullOrEmpty(soundId)) {

				// The sound is reloaded only when its URL differs or the previous load did not
				// complete; otherwise the current clip is just resumed.
				if( (soundLoader.url != Main.getUrlFromSoundId(soundId)) || (soundLoader.status != SoundLoader.LoadingStatus.COMPLETE)  ) {
					Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Музыка еще не загружена, грузим ее");
					Debug.Log(soundId);

					soundLoader.url = Main.getUrlFromSoundId(soundId);
					Debug.Log(soundLoader.url);

					soundLoader.progressBar = getSoundProgressBar();

					yield return StartCoroutine(soundLoader.loadCurrentPanoramaSoundLoop());

					if(soundLoader.status != SoundLoader.LoadingStatus.COMPLETE) {
						Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Не удалось загрузить музыку (" + soundLoader.httpCode + "). Пускаем дефолтную музыку");
						
						soundLoader.audioSource.clip = soundLoader.defaultSoundClip;
						soundLoader.url = string.Empty;
						if(!soundLoader.audioSource.isPlaying) {
							soundLoader.audioSource.Play();
						}
					}
				}
				else {
					Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Пускаем ту же музыку, что и была если она остановлена");
					if(!soundLoader.audioSource.isPlaying) {
						soundLoader.audioSource.Play();
					}
				}
			}
			else {
				soundLoader.audioSource.clip = soundLoader.defaultSoundClip;
				soundLoader.url = string.Empty;
				if(!soundLoader.audioSource.isPlaying) {
					soundLoader.audioSource.Play();
				}
				Debug.Log("--PanoramaLoader-- initializeSoundLoadLoop() Пускаем дефолтную музыку");
			}
	
		}
		yield return null;
	}

	public string getAppartmentSoundId(Main.PanoramaData data) {
		// Linear search comparing panorama references; the first apartment that contains it wins,
		// and an empty string means none was found.
		foreach(Main.KomplexData komplex in Main.instance.DATA) {
			foreach(Main.ApartmentData appart in komplex.apartments) {
				for(int i = 0; i < appart.panorams.Length; i++) {
					if(appart.panorams[i] == data) {
						return appart.soundId;
					}
				}
			}
		}
		return string.Empty;
	}



	public Image getSoundProgressBar() {
		if(progressBar != null) {
			// Looks for a sibling named soundprogressbar under progressBar's parent.
			Transform t = progressBar.transform.parent.FindChild("soundprogressbar");
			if(t  != null) {
				return t.GetComponent<Image>();
			}
		}
		return null;
	}

	public void updateProgressbar(float value,bool enable) {
		if(progressBar != null) {
			progressBar.fillAmount = value;
			if(progressBar.enabled != enable) {
				progressBar.enabled = enable;
				// A parent whose name contains "progress" is shown or hidden together with the
				// bar, and only when the enabled state changes.
				if(progressBar.transform.parent.name.ToLower().Contains("progress")) {
					progressBar.transform.parent.gameObject.SetActive(enable);
				}
			}
		}
	}

	public IEnumerator loadCurrentPanoramaLoop(bool crypt = true) {

		// Pins stay unclickable until a texture is in place or the load fails.
		unlockPins(false);

		updateProgressbar(0,false);

		status = LoadingStatus.LOADING;
		errorType = ErrorType.NONE;
		httpCode = 0;

		// The cache name depends on crypt, so a file cached with one flag is not found with the
		// other.
		string path = urlToPath(url,crypt);
		if(File.Exists(path)) {
			WWW www = new WWW("file://" + path);
			float t = 0;
			// The timeout adds up frame time; after 120 seconds the cache read aborts the whole
			// load without trying the network.
			while(!www.isDone) {
				t += Time.deltaTime;
				if(t > 120) {
					status = LoadingStatus.ERROR;
					errorType = ErrorType.TIME_TOO_LONG;
					www.Dispose();
					yield break;
				}
				yield return null;
			}
			
			// A failed cache read does not return, so control falls through to the download below.
			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log("Error from FileCache");
				if(TRACE_LOADINGS) {
					loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) +" Error from FileCache (" + www.error + ") " + url);
				}
				
				status = LoadingStatus.ERROR;
				errorType = ErrorType.IO;
				fillHeaders(www.responseHeaders);
				www.Dispose();
			}
			else {
				status = LoadingStatus.COMPLETE;
				errorType = ErrorType.NONE;
				fillHeaders(www.responseHeaders);
				material.mainTexture = www.textureNonReadable;
				www.Dispose();

				// Releases assets left unreferenced after the texture swap.
				Resources.UnloadUnusedAssets();

				if(TRACE_LOADINGS) {
					loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) +" Loaded from FileCache " + url);
				}
				unlockPins(true);
				yield break;
			}
		}

		status = LoadingStatus.LOADING;
		errorType = ErrorType.NONE;
		httpCode = 0;
		WWW wwwInternet = new WWW(url);

		float tInternet = 0;
		while(!wwwInternet.isDone) {
			tInternet += Time.deltaTime;
			if(tInternet > 0) {
				updateProgressbar(wwwInternet.progress,true);
			}
			if(tInternet > 120) {
				updateProgressbar(0,false);
				status = LoadingStatus.ERROR;
				errorType = ErrorType.TIME_TOO_LONG;
				wwwInternet.Dispose();
				material.mainTexture = defaultPanorama;
				unlockPins(true);
				yield break;
			}
			yield return null;
		}
		
		if(!string.IsNullOrEmpty(wwwInternet.error)) {

			updateProgressbar(0,false);

			status = LoadingStatus.ERROR;
			fillHeaders(wwwInternet.responseHeaders);
			wwwInternet.Dispose();
			// fillHeaders sets httpCode from a STATUS header; if none was found, the failure
			// counts as IO, otherwise as a server error.
			if(httpCode == 0) {
				errorType = ErrorType.IO;
			}
			else {
				errorType = ErrorType.SERVER;
			}
			
			if(TRACE_LOADINGS) {
				loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) +" Error from internet  (" + wwwInternet.error + ") " + url);
			}

			// The default texture is shown whenever the download fails or times out.
			material.mainTexture = defaultPanorama;
			unlockPins(true);
			yield break;
		}

		unlockPins(true);
		updateProgressbar(1,true);
		// Pins unlock and the bar shows full one frame before the texture is applied.
		yield return new WaitForEndOfFrame();
		status = LoadingStatus.COMPLETE;
		errorType = ErrorType.NONE;

		fillHeaders(wwwInternet.responseHeaders);
		material.mainTexture = wwwInternet.textureNonReadable;
		material.mainTexture.filterMode = FilterMode.Bilinear;
		// The bytes are written to the cache before Dispose, because they are read from the
		// request.
		saveOnDisc(url,wwwInternet,crypt);
		wwwInternet.Dispose();

		Resources.UnloadUnusedAssets();

		updateProgressbar(1,false);

		if(TRACE_LOADINGS) {
			loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) +" Loaded from internet " + url);
		}
	}

	public IEnumerator hideCurrentPanoramaLoop() {

		float fadeValue = material.color.r;

		while(true) {
			// Steps by fixedDeltaTime every rendered frame; with hideSpeed 3 and fixedDeltaTime
			// 0.02, a fade from 1 takes about 17 frames.
			fadeValue = Mathf.Max(0,fadeValue - Time.fixedDeltaTime * hideSpeed);
			material.color = new Color(fadeValue, fadeValue, fadeValue, 1);
			if(soundLoader != null) {
				soundLoader.audioSource.volume = fadeValue;
			}
			fadePins(fadeValue);
			// The exact comparison works because Mathf.Max clamps to exactly 0.
			if(fadeValue == 0) {
				yield break;
			}
			yield return null;
		}
	}

	public void fadePins(float value) {
		for(int i = 0; i < pins.Length; i++) {
			// Brightness doubles as pin alpha, and pins accept raycasts only at exactly 1.
			pins[i].canvasGroup.alpha = value;
		}
		unlockPins(value == 1);
	}

	public void unlockPins(bool value) {
		for(int i = 0; i < pins.Length; i++) {
			pins[i].canvasGroup.blocksRaycasts = value;
		}
	}

	public IEnumerator showCurrentPanoramaLoop() {

		float fadeValue = material.color.r;
		OnPanoramaPreShowComplete.Invoke();

		while(true) {
			fadeValue = Mathf.Min(1,fadeValue + Time.fixedDeltaTime * showSpeed);
			// A URL containing dummy.png is drawn with alpha 0 while brightness and volume still
			// ramp up.
			material.color = new Color(fadeValue, fadeValue, fadeValue, url.Contains("dummy.png") ? 0 : 1);
			if(soundLoader != null) {
				soundLoader.audioSource.volume = fadeValue;
			}
			fadePins(fadeValue);
			if(fadeValue == 1) {
				yield break;
			}
			yield return null;
		}
	}

	public void fillHeaders(Dictionary<string,string> dict) {
		// The header array is rebuilt on each call. Only STATUS is parsed, taking its first
		// integer token, so "HTTP/1.1 404 Not Found" gives 404; if no token parses, TryParse
		// leaves 0, which is still stored.
		headers = new HeaderKeyValue[dict.Count];
		int i = 0;
		foreach(KeyValuePair<string,string> item in dict) {
			headers[i] = new HeaderKeyValue();
			headers[i].key = item.Key;
			headers[i].value = item.Value;
			i++;
			switch(item.Key) {
				case "STATUS":
					string[] split = item.Value.Split(' ');
					int code = -1;
					for(int j = 0; j < split.Length; j++) {
						if(int.TryParse(split[j],out code)) {
							break;
						}
					}
					if(code >= 0) {
						httpCode = code;
					}
				break;
			}
		}
	}

	/// <summary>
	/// Returns true whenever the write completes; exceptions from creating the directory or writing
	/// the file are not caught.
	/// </summary>
	public bool saveOnDisc(string url, WWW www, bool crypt = true) {
		string path = urlToPath(url,crypt);
		string directory = urlToDirectory(url);
		
		// Create Images directory
		
		if(!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}
		
		File.WriteAllBytes(path, www.bytes);
		return true;
	}

	public string urlToDirectory(string url) {
		// url is ignored, and every file goes to one images folder.
		return Application.persistentDataPath + "/images";
	}
	public static string urlToPath(string url, bool crypt = true) {
		string res = Application.persistentDataPath + "/images/" + urlToFileName(url,crypt);
		Debug.Log ("PathIs:" + res);
		return res;
	}
	public static string urlToFileName(string url, bool crypt = true) {
		// With crypt, the Main.URL prefix is removed and the rest is hashed by Crypto.getMD5 into
		// a .jpg name; without it, the raw URL is appended to the path unchanged.
		if (crypt) {
						Debug.Log ("WithCrypt");
						url = url.Replace (Main.URL, string.Empty);
						return Crypto.getMD5 (url) + ".jpg";
				} 
		else {
			Debug.Log("NOCRYPT!");
			return url;
		}
	}

	public enum LoadingStatus {
		NONE,
		LOADING,
		ERROR,
		COMPLETE
	}

	public enum ErrorType {
		NONE,
		IO,
		TIME_TOO_LONG,
		SERVER,
		DATA_STRUCTURE
	}

	[System.Serializable]
	public class HeaderKeyValue {
		public string key;
		public string value;
    }
}
