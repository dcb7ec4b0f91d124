#define LOG_ON
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using SimpleJSON;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

public class Main : MonoBehaviour
{
    public const string CLIP = "clip";

	public static string URL = "http://tours.example/";

	public static Main instance;

    //DATA
    
    [Serializable]
    public class HeaderKeyValue
    {
        public string key;
        public string value;
    }

    [Serializable]
    public class KomplexData
    {
        public string id;
        public string label;
        public string label2;
        public string adres;
        public int year;
        public string soundId;
        public string imageId;
        public ApartmentData[] apartments;
    }

    [Serializable]
    public class ApartmentData
    {
        public string id;
        public string label;
        public string section;
        public string style;
        public float area;
        public int floor;
        public int rooms;
        public string soundId;
        public string imageId;
        public PlanData plan;
        public PanoramaData[] panorams;
    }

    [Serializable]
    public class PlanData
    {
        public string soundId;
        public string imageid;
        public PinData[] pins;
    }

    [Serializable]
    public class PanoramaData
    {
        public string id;
        public string soundId;
        public string imageid;
        public PinData[] pins;
    }

    [Serializable]
    public class PinData
    {
        public string id;
        public string title;
        public string imageId;
        public float x = 0.5f;
        public float y = 0.5f;
    }

    //END DATA

    [Header("http://tours-api.example/api/v1/")]
    public LoadingStatus status;
    public ErrorType errorType;
    public int httpCode;
    public HeaderKeyValue[] headers;

    [Space(15)]
    public KomplexData[] DATA;

    [Header("DEBUG")]
    public Text debugText;

    [Header("RUNTIME")]
    public ListKomplexDataElement selectedKomplex;
    public ListApartmentDataElement selectedApartment;

    [HideInInspector]
    public bool dataReaded;
	public bool _auoSwiped;

	public int _needKomplexID = 21;

    #region PROPERTIES
    [Header("PROPERTIES")]
    public ListKomplexDataController komplexesList;
    public ListApartmentDataController apartmentsList;

    public VRSceneController vrScene;
    public CustomSlider intro;
    public CustomSlider komplexesPage;
    public CustomSlider apartmentsPage;
    public CustomSlider vrui;
    public CustomSlider vrui2;
    public CustomSlider vrPlan;
    public CustomSlider vrPlanPreview;
    public PlaneController planeController;
    public PlaneController planeControllerPreview;
    public ImageLoader planLoader;
    public ClipController clipController;
    public SectionController sectionController;
    public FloorsController floorsController;
    public GameObject activitiIndicator;

    public SoundLoader soundLoader;
    public AudioSource audioSource;
    public Toggle soundToggle;
    public Toggle gyroToggle;
    public Image[] noInternetImages;
    public Color internetActivity;
    public Color noInternetActivity;

    [Header("Messages")]
    public GameObject[] messages;

    #endregion

	bool startState;

    void Awake()
    {
        instance = this;
        SceneManager.sceneLoaded += SceneLoaded;

        var allObjects = Resources.FindObjectsOfTypeAll<GameObject>().ToList();
		allObjects.ForEach(f => { DontDestroyOnLoad(f); });
    }

	void Start()
    {
		startState = true;

		ApplicationChrome.applyNeededStates (false);
      
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if(debugText != null)
        {
            debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode;
        }

        loadDataInternet(false);

        loadSoundMute();

        Application.targetFrameRate = 60;

        Screen.fullScreen = true;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    void SceneLoaded(Scene scene, LoadSceneMode m)
    {
        Debug.Log("atoinvokesw");
        if (!_auoSwiped)
        {
            Invoke("AutoSwipeFirstIntro", 2);
            _auoSwiped = true;
        }
    }

    void AutoSwipeFirstIntro()
    {
        intro.ClickNextButton();
    }

    private void invokeActivitiIndicator()
    {
        activitiIndicator.SetActive(true);
    }

    public static string getUrlFromImageId(string imageId, bool jpg = true)
    {
        return URL + imageId;
    }

    public static string getUrlFromSoundId(string soundId)
    {
        return URL + soundId;
    }

    public string getDataURLCacheless()
    {
		return URL + "/api/v1/" + "?c=" + UnityEngine.Random.Range(10000, 99999);
    }

    #region OPTIONS_METHODS
    public bool getSoundMute()
    {
        if (PlayerPrefs.HasKey("sound"))
        {
            return PlayerPrefs.GetInt("sound") == 1 ? false : true;
        }

        return false;
    }

    public void setSoundMute(bool value)
    {
        PlayerPrefs.SetInt("sound", value ? 0 : 1);

        if(this.audioSource != null)
        {
            audioSource.mute = value;
        }
    }

    public void loadSoundMute()
    {
        var soundMute = getSoundMute();
        {
            soundToggle.isOn = !soundMute;
            var toggleEvent = soundToggle.GetComponent<ToggleEvents>();
            if(toggleEvent != null)
            {
                if (!soundMute)
                {
                    toggleEvent.OnSelected.Invoke();
                }
                else
                {
                    toggleEvent.OnDeSelected.Invoke();
                }
            }
        }
    }

    public void applyInternetActivity(bool value)
    {
        if (value)
        {
            if (noInternetImages != null)
            {
                for (int i = 0; i < noInternetImages.Length; i++)
                {
                    noInternetImages[i].color = internetActivity;
                }
            }
        }
        else
        {
            if (noInternetImages != null)
            {
                for (int i = 0; i < noInternetImages.Length; i++)
                {
                    noInternetImages[i].color = noInternetActivity;
                }
            }
        }
    }

    #endregion

    public void freeSelection()
    {
        selectedKomplex = null;
        selectedApartment = null;
    }

    #region METODS_CLICK_LISTENERS

    public void clickOnKomplex()
    {
        if (selectedKomplex != null)
        {
            Debug.Log(selectedKomplex.data.label);
            apartmentsList.initialize(selectedKomplex.data.apartments, false);
            sectionController.init(selectedKomplex.data.apartments);
            floorsController.init(selectedKomplex.data.apartments);
        }
        komplexesPage.gameObject.SetActive(false);
        apartmentsPage.show();
    }

    public bool clickOnApartment()
    {
        return clickOnApartment(this.selectedApartment);
    }

    public bool clickOnApartment(ListApartmentDataElement selectApartment, bool withNextPageVrui = true)
    {
        selectedApartment = selectApartment;

        if (selectedApartment != null)
        {
            vrScene.initialize(selectedApartment.data);

            if (selectedApartment.data != null)
            {
                planeController.initialize(selectedApartment.data.plan);

                planeControllerPreview.initialize(selectedApartment.data.plan);

                if (!withNextPageVrui)
                {
                    if(selectedApartment.data.plan == null)
                    {
                        if (messages.Length >= 3 && messages[2] != null)
                        {
                            messages[2].SetActive(true);
                        }

                        return false;
                    }
                }
                if(selectedApartment.data.panorams == null)
                {
                    if (messages.Length >= 1 && messages[0] != null)
                    {
                        messages[0].SetActive(true);
                    }

                    return false;
                }
                if (selectedApartment.data.panorams.Length == 0)
                {
                    if (messages.Length >= 2 && messages[1] != null)
                    {
                        messages[1].SetActive(true);
                    }

                    return false;
                }
                if (selectedApartment.data.plan == null)
                {
                    if (messages.Length >= 3 && messages[2] != null)
                    {
                        messages[2].SetActive(true);
                    }

                    return false;
                }
            }
            else
            {
                if (messages.Length >= 1 && messages[0] != null)
                {
                    messages[0].SetActive(true);
                }
                return false;
            }
        }

        if (withNextPageVrui)
        {
            apartmentsPage.setNextSlider(vrui);
            apartmentsPage.hide();
        }
        if (planLoader == null)
        {
            Debug.Log("--Main-- clickOnApartment() planLoader == null");
            return false;
        }
        if (selectedApartment == null)
        {
            Debug.Log("--Main-- clickOnApartment() selectedApartment == null");
            return false;
        }
        if (selectedApartment.data == null)
        {
            Debug.Log("--Main-- clickOnApartment() selectedApartment.data == null");
            return false;
        }
        if (selectedApartment.data.plan == null)
        {
            Debug.Log("--Main-- clickOnApartment() selectedApartment.data.plan == null");
            return false;
        }

        return true;
    }
    #endregion

    public void setClip(bool value)
    {
        if (value)
        {
            if (this.selectedKomplex == null)
            {
                PlayerPrefs.DeleteKey(CLIP);
            }
            else
            {
                if(this.selectedKomplex.data == null)
                {
                    PlayerPrefs.DeleteKey(CLIP);
                }
                else
                {
                    PlayerPrefs.SetString(CLIP, selectedKomplex.data.id + "_" + selectedKomplex.data.imageId);
                }
            }
        }
        else
        {
            PlayerPrefs.DeleteKey(CLIP);
        }
    }

    //методы загрузки данных
    public string getDataURL()
    {
        return URL;
    }

    bool wantsinitKomplex = false;
	#region LOADING	
	public void loadDataInternet(bool forceInitKomplexes = false)
    {
        if (status == LoadingStatus.LOADING)
        {
            return;
        }
        wantsinitKomplex = forceInitKomplexes;
        StartCoroutine(loadDataInternetLoop());
    }

    public IEnumerator loadDataCacheLoop(string url)
    {
        errorType = ErrorType.NONE;
        if(headers != null)
        {
            Array.Clear(headers, 0, headers.Length);
        }
        string path = urlToPath(url);

        if (System.IO.File.Exists(path))
        {
            WWW www = new WWW("file://" + path);

            var delta = 0f;
            while(!www.isDone)
            {
                delta += Time.deltaTime;

                if (!String.IsNullOrEmpty(www.error))
                {
                    status = LoadingStatus.ERROR;
                    errorType = ErrorType.TIME_TOO_LONG;

                    try
                    {
                        fillHeaders(www.responseHeaders);
                    }
                    catch(Exception e)
                    {
                        #if LOG_ON
                        Debug.Log("Error fillHeaders(www.responseHeaders) -> " + e.Message);
                        #endif
                    }

					if (startState)
                    {
						startState = false;
						displayClipState();
						applyAndroidState(false);
					}
                    break;
                }
                yield return null;
            }
            if (!String.IsNullOrEmpty(www.error) || errorType == ErrorType.TIME_TOO_LONG)
            {
                UnityEngine.Debug.Log("Error from FileCache");
                status = LoadingStatus.ERROR;
                errorType = ErrorType.IO;
                fillHeaders(www.responseHeaders);
                www.Dispose();
				if (startState)
                {
					startState = false;
					displayClipState();
					applyAndroidState(false);
				}
            }
            else
            {
                status = LoadingStatus.COMPLETE;
                errorType = ErrorType.NONE;
                fillHeaders(www.responseHeaders);

                readData(www.text);
                www.Dispose();
                if (errorType == ErrorType.NONE)
                {
                    initializeData();
                    dataReaded = true;
                }
                else
                {
                    status = LoadingStatus.ERROR;
                }

				if (startState)
                {
					startState = false;
					displayClipState();
					applyAndroidState(false);
				}

                yield break;
            }
        }

        status = LoadingStatus.ERROR;
        errorType = ErrorType.IO;
        httpCode = 0;

		if (startState)
        {
			startState = false;
			displayClipState();
			applyAndroidState(false);
		}
    }

    //загрузка данных с интернета
    public IEnumerator loadDataInternetLoop()
    {
        var startTime = new Stopwatch();
        startTime.Start();
        status = LoadingStatus.LOADING;
        errorType = ErrorType.NONE;
        httpCode = 0;

        if (debugText != null)
        {
            debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode;
        }

        if(headers != null)
        {
            Array.Clear(headers, 0, headers.Length);
        }

        var dataURL = getDataURLCacheless();

        var www = new WWW(dataURL);
        var delta = 0f;
        while (!www.isDone)
        {
            yield return null;
            delta += Time.deltaTime;

            if (delta > 20)
            {
                status = LoadingStatus.ERROR;
                errorType = ErrorType.TIME_TOO_LONG;

                try
                {
                    fillHeaders(www.responseHeaders);
                }
                catch(Exception e)
                {
                    #if LOG_ON
                    Debug.Log("loading data TIME_TOO_LONG > 15 sec " + e.Message);
                    #endif
                }
                www.Dispose();

                if (debugText != null)
                {
                    debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode
                    + "\nloading: " + getElapsedTime(startTime);
                }

                applyInternetActivity(false);

                yield return StartCoroutine(loadDataCacheLoop(dataURL));

                yield break;
            }
        }

        if (!String.IsNullOrEmpty(www.error))
        {
            status = LoadingStatus.ERROR;
            fillHeaders(www.responseHeaders);
            www.Dispose();
            if (httpCode == 0)
            {
                errorType = ErrorType.IO;
            }
            else
            {
                errorType = ErrorType.SERVER;
            }
            if (debugText != null)
            {
                debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode
                + "\nloading: " + getElapsedTime(startTime);
            }

            applyInternetActivity(false);

            yield return StartCoroutine(loadDataCacheLoop(dataURL));

            yield break;
        }
        else
        {
            applyInternetActivity(true);

            status = LoadingStatus.COMPLETE;
            fillHeaders(www.responseHeaders);

            var loadTime = getElapsedTime(startTime);
            startTime.Reset();
            startTime.Start();

            readData(www.text);
            if (errorType == ErrorType.NONE)
            {
                saveOnDisc(dataURL, www);
            }
            else
            {
                status = LoadingStatus.ERROR;
            }
            www.Dispose();

            var readTime = getElapsedTime(startTime);
            if (debugText != null)
            {
                debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode
                    + "\nloading: " + loadTime
                    + "\nreading: " + readTime;
            }
            startTime.Reset();
            startTime.Start();

            if (status == LoadingStatus.COMPLETE)
            {
                initializeData();
                dataReaded = true;
            }

            if (debugText != null)
            {
                debugText.text = "STATUS: " + status.ToString() + "\nERROR: " + errorType.ToString() + "\nhttp: " + httpCode
                + "\nloading: " + loadTime
                + "\nreading: " + readTime
                + "\ninitializing: " + getElapsedTime(startTime);
            }

			if (startState)
            {
				startState = false;
				displayClipState();
				applyAndroidState(false);
			}
        }
    }

    public bool saveOnDisc(string url, WWW www)
    {
        var filePath = urlToPath(url);

        File.WriteAllBytes(filePath, www.bytes);
        return true;
    }

    public static string urlToPath(string url)
    {
        return Application.persistentDataPath + "/" + urlToFileName(url);
    }

    public static string urlToId(string url)
    {
        url = url.Replace(URL, String.Empty);

        return Crypto.getMD5(url);
    }

    public static string urlToFileName(string url)
    {
        var parts = url.Split('/');
        if (parts.Length >= 1)
        {
            var name = parts[parts.Length - 1];

            if (name.Contains("?"))
            {
                if (String.IsNullOrEmpty(name.Split('?')[0]))
                {
                    Debug.Log("urlToFileName(" + url + ") = data.txt");
                    return "data.txt";
                }
                else
                {
                    Debug.Log("urlToFileName(" + url + ") = " + name.Split('?')[0]);
                    return name.Split('?')[0];
                }
            }
            else
            {
                if (String.IsNullOrEmpty(name))
                {
                    Debug.Log("urlToFileName(" + url + ") = data.txt");
                    return "data.txt";
                }
                else
                {
                    Debug.Log("urlToFileName(" + url + ") = " + name);
                    return name;
                }
            }
        }
        Debug.Log("urlToFileName(" + url + ") = data.txt");
        return "data.txt";
    }
    #endregion //LOADING

    #region INTERNAL_OPERATIONS

    public void displayClipState()
    {
        var clip = PlayerPrefs.HasKey(CLIP) ? PlayerPrefs.GetString(CLIP) : string.Empty;
        displayAppartmentState(clip.Split('_')[0]);
    }

    public void displayAppartmentState(string appId)
    {
        for (int i = 0; i < DATA.Length; i++)
        {
            if (appId == DATA[i].id)
            {
                apartmentsList.initialize(DATA[i].apartments, false);
                apartmentsPage.show();
                return;
            }
        }

        intro.show();
    }
    #endregion //INTERNAL_OPERATIONS

    #region HELPERS

    public string getElapsedTime(Stopwatch startTime)
    {
        startTime.Stop();

        if (startTime.ElapsedTicks < 10000)
        {
            return ((double)startTime.ElapsedTicks / 10000).ToString("F2") + " ms";
        }
        else
        {
            if (startTime.Elapsed.TotalSeconds < 1f)
            {
                return (startTime.ElapsedMilliseconds).ToString("F0") + " ms";
            }
            else
            {
                if (startTime.Elapsed.TotalSeconds < 5f)
                {
                    return (startTime.Elapsed.TotalSeconds).ToString("F1") + " s";
                }
                else
                {
                    if (startTime.Elapsed.TotalSeconds < 60f)
                    {
                        return (startTime.Elapsed.TotalSeconds).ToString("F0") + " s";
                    }
                    else
                    {
                        return (startTime.Elapsed.TotalMinutes).ToString("F0") + " min";
                    }
                }
            }
        }
    }

    public void fillHeaders(Dictionary<string, string> dict)
    {
        headers = new HeaderKeyValue[dict.Count];

        var i = 0;
        foreach (var item in dict)
        {
            headers[i] = new HeaderKeyValue() { key = item.Key, value = item.Value };
            ++i;

            switch (item.Key)
            {
                case "STATUS":

                    var split = item.Value.Split(' ');
                    var code = -1;
                    for (var j = 0; j < split.Length; ++j)
                    {
                        if (Int32.TryParse(split[j], out code))
                        {
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    if (code >= 0)
                    {
                        this.httpCode = code;
                    }

                    break;
            }
        }
    }

    public void applyAndroidState(bool fullscreen)
    {
        ApplicationChrome.applyNeededStates(fullscreen);
    }

    #endregion //HELPERS

    #region JSON_READ_DATA
    public void readData(string data)
    {
        JSONNode json;
        try
        {
            json = JSON.Parse(data);
        }
        catch (Exception ex)
        {
            #if LOG_ON
            Debug.Log("-ERROR JSON PARCE--" + ex.Message);
            #endif
            this.errorType = ErrorType.JSON_PARCING;
            return;
        }

        JSONArray complexes = json["items"].AsArray;

        if (complexes == null)
        {
            #if LOG_ON
            Debug.Log("ERROR JSON no complexes");
            #endif
            this.errorType = ErrorType.DATA_STRUCTURE;
            return;
        }

        if (this.DATA == null)
			this.DATA = new KomplexData[1];
        else
			System.Array.Resize<KomplexData>(ref this.DATA, 1);

		Debug.Log("SystemInfo.maxTextureSize = " + SystemInfo.maxTextureSize);

		int u = 0;
	    for (; u < complexes.Count; u++)
	    {
			var index = 0;
			Debug.Log(complexes[u]["id"].AsInt);
			if(complexes[u]["id"].AsInt == _needKomplexID)
			{
	        var year = (string)complexes[u]["year"];
	        year = year.Split('-')[0];
	        this.DATA[index] = new KomplexData()
	        {
	            id = (string)complexes[u]["id"],
	            label = (string)complexes[u]["label"],
	            label2 = (string)complexes[u]["label2"],
	            adres = (string)complexes[u]["address"],
	            year = Int32.Parse(year),
	            soundId = (string)complexes[u]["sound"],
	            imageId = (string)complexes[u]["image"]
	        };


	        //apartments   ++++++++++++++++++++++++++++++++++++++++++++++++++
	        if (complexes[u]["items"].AsArray != null)
	        {
	            this.DATA[index].apartments = new ApartmentData[complexes[u]["items"].AsArray.Count];
	            var komplex = this.DATA[index];
	            var apartments = complexes[u]["items"].AsArray;

	            for (int j = 0; j < komplex.apartments.Length; ++j)
	            {
	                komplex.apartments[j] = new ApartmentData()
	                {
	                    id = (string)apartments[j]["id"],
	                    label = apartments[j]["label"].Value,
	                    section = apartments[j]["section"].Value,
	                    style = (string)apartments[j]["style"],
	                    area = apartments[j]["area"].AsFloat,
	                    floor = apartments[j]["floor"].AsInt,
	                    rooms = apartments[j]["rooms"].AsInt,
	                    soundId = (string)apartments[j]["sound"],
	                    imageId = (string)apartments[j]["image"]
	                };
	                komplex.apartments[j].section = komplex.apartments[j].section.Trim();


	                var apartment = komplex.apartments[j];

	                var items = apartments[j]["items"].AsArray;

	                var panoramas = new System.Collections.Generic.List<PanoramaData>();

	                if (items != null)
	                {
	                    for (int n = 0; n < items.Count; ++n)
	                    {
	                        //---------plan-------------

	                        if (items[n]["type"].AsInt == 2)
	                        {
	                            apartment.plan = new PlanData()
	                            {
	                                soundId = (string)items[n]["sound"],
	                                imageid = (string)items[n]["image"]
	                            };


	                            if (items[n]["pins"].AsArray != null)
	                            {
	                                apartment.plan.pins = new PinData[items[n]["pins"].Count];

	                                for (int o = 0; o < apartment.plan.pins.Length; ++o)
	                                {
	                                    apartment.plan.pins[o] = new PinData()
	                                    {
	                                        id = (string)items[n]["pins"][o]["id"],
	                                        x = items[n]["pins"][o]["x"].AsFloat,
	                                        y = items[n]["pins"][o]["y"].AsFloat,
	                                        imageId = (string)items[n]["pins"][o]["image"],
	                                        title = (string)items[n]["pins"][o]["title"]
	                                    };


	                                    var imageId = apartment.plan.pins[o].imageId;
	                                    int t;
	                                    if (int.TryParse(imageId, out t))
	                                    {
	                                        for (int j2 = 0; j2 < items.Count; ++j2)
	                                        {
	                                            if (items[j2]["id"].Value == imageId &&
	                                                items[j2]["type"].AsInt == 3
	                                            )
	                                            {
	                                                apartment.plan.pins[o].imageId = (string)items[j2]["image"];
	                                                break;
	                                            }
	                                        }
	                                    }

	                                }
	                            }
	                            else
	                            {
	                                apartment.plan.pins = new PinData[0];
	                            }

	                        }

	                        //--------panoramas---------

	                        else if (items[n]["type"].AsInt == 3)
	                        {
	                            var pdata = new Main.PanoramaData()
	                            {
	                                id = (string)items[n]["id"],
	                                soundId = (string)items[n]["sound"],
	                                imageid = (string)items[n]["image"]
	                            };
	                            if (apartment.id == "392")
	                            {
	                                if (pdata.id == "2840")
	                                {
	                                    SavePres(1);
	                                }
	                                else if (pdata.id == "2962")
	                                {
	                                    SavePres(2);
	                                }
	                                else if (pdata.id == "2963")
	                                {
	                                    SavePres(2);
	                                }
	                            }
	                            else
	                            {
	                                if (apartment.id == "394" && pdata.id == "2837")
	                                {
	                                    SavePres(3);
	                                }
	                            }

	                            panoramas.Add(pdata);


	                            if (items[n]["pins"].AsArray != null)
	                            {
	                                pdata.pins = new Main.PinData[items[n]["pins"].Count];
	                                for (int m = 0; m < pdata.pins.Length; ++m)
	                                {
	                                    pdata.pins[m] = new PinData()
	                                    {
	                                        id = (string)items[n]["pins"][m]["id"],
	                                        x = items[n]["pins"][m]["x"].AsFloat,
	                                        y = items[n]["pins"][m]["y"].AsFloat,
	                                        imageId = (string)items[n]["pins"][m]["image"],
	                                        title = (string)items[n]["pins"][m]["title"]
	                                    };

	                                    var imageId = pdata.pins[m].imageId;
	                                    int t2;
	                                    if (int.TryParse(imageId, out t2))
	                                    {
	                                        for (int j2 = 0; j2 < items.Count; ++j2)
	                                        {
	                                            if (items[j2]["id"].Value == imageId &&
	                                                items[j2]["type"].AsInt == 3
	                                                )
	                                            {
	                                                pdata.pins[m].imageId = (string)items[j2]["image"];
	                                                break;
	                                            }
	                                        }
	                                    }

	                                }
	                            }
	                            else
	                            {
	                                pdata.pins = new Main.PinData[0];
	                            }
	                        }
	                    }
	                }


	                apartment.panorams = panoramas.ToArray();
	                Debug.Log("apartment.panorams = " + apartment.panorams);
	            }


			}
			return;
            
        }
		}
		System.Array.Resize<KomplexData>(ref this.DATA, 0);
	}
    string SavePres(int room)
    {
        StartCoroutine(SaveThis("dummy.png"));
        return "images/dummy.png";
    }
    IEnumerator SaveThis(string url)
    {
        WWW www = new WWW("file://" + Application.streamingAssetsPath + "/" + url);
        while (!www.isDone) { yield return null; }
        if (www.error == null)
        {
            Texture2D texture = www.texture;
            Debug.Log("HostB:" + texture);
            if (!Directory.Exists(Application.persistentDataPath + "/images"))
            {
                Directory.CreateDirectory(Application.persistentDataPath + "/images");
            }
            File.WriteAllBytes(Application.persistentDataPath + "/images/" + url, texture.EncodeToPNG());
            UnityEngine.Debug.Log("Writed");
        }
        else
        {
            UnityEngine.Debug.Log("Error:" + www.error);
        }
        www.Dispose();
    }
    #endregion //JSON_READ_DATA


    public void initializeData()
    {
        CancelInvoke("invokeActivitiIndicator");

        komplexesList.initialize(this.DATA, wantsinitKomplex);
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
        JSON_PARCING,
        DATA_STRUCTURE
    }
}
