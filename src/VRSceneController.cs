/*
 * Runs the panorama viewer for one apartment. `initialize` stores the apartment data and ties pin
 * rebuilding to the loader's completion and error events. `gotoPanorama` looks up a panorama by
 * image id and starts the loader. `show` and `hide` switch cameras, input modules, screen
 * orientation and system chrome. A toggle sets gyro control and saves its state in PlayerPrefs
 * under "GYRO". `initialize` must run before `show` or `gotoPanorama`, because both read `data`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// ----------------------------------------------------------------
public class VRSceneController : MonoBehaviour {
    // ----------------------------------------------------------------
    public VRCamera vrCamera;
    public GameObject rightCamera;
    public GameObject leftCamera;
    public GameObject dummyCamera;
    public VRInputModule vrInputModule;
    public UnityEngine.EventSystems.StandaloneInputModule standaloneInputModule;
    public PanoramaLoader panoramaLoader;
    public Image panoramaProgressBar;
    public Image panoramaProgressBarVR;
    public Transform vrCameraTransform;
    /// <summary>
    /// Canvas groups that stop blocking raycasts in VR mode and block them again in touch mode.
    /// </summary>
    public CanvasGroup[] groupToIgnore;
    // ----------------------------------------------------------------
    private bool vrMode;
    /// <summary>
    /// Multiplies elapsed time before it is clamped into the curve's 0–1 input. At speed 2 the ease
    /// covers 0.5 seconds.
    /// </summary>
    public float fixCurveSpeed = 1;
    public Main.ApartmentData data;
    public Main.PanoramaData panoramaData;
    /// <summary>
    /// Holds the panorama requested by `gotoPanorama` until `initializeNewPins` moves it into
    /// `panoramaData`.
    /// </summary>
    public Main.PanoramaData needPanoramaData;
    public Main.PlanData planData;
    public PinController pinPrefab;
    /// <summary>
    /// Holds one pin per pin entry of the current panorama. The array is reused, resized, and
    /// shared with the loader.
    /// </summary>
    public PinController[] pins;
    public FingerEulerController fingerController;
    /// <summary>
    /// Entries 0, 1 and 2 are shown for missing data, a null panorama list and an empty list, in
    /// that order.
    /// </summary>
    public GameObject[] messages;
    public AnimationCurve fixCurve;
    /// <summary>
    /// When true, the next `show` opens the first panorama and clears the flag.
    /// </summary>
    public bool needGotoFirstPanorama;
    /// <summary>
    /// Set by `gotoPanorama` and loaded by `loadScene` once the panorama has been shown.
    /// </summary>
    private string sceneName;
    // ----------------------------------------------------------------
    void Start()
    {
        
    }
    // ----------------------------------------------------------------
    public void initialize(Main.ApartmentData data)
    {
        Debug.Log("--VRSceneController-- initialize()");

        this.data = data;

        // Pins are rebuilt after both a failed and a completed load. Remove-then-add keeps a
        // single subscription when `initialize` runs again.
        panoramaLoader.OnPanoramaLoadError.RemoveListener(initializeNewPins);
        panoramaLoader.OnPanoramaLoadError.AddListener(initializeNewPins);
        panoramaLoader.OnPanoramaLoadComplete.RemoveListener(initializeNewPins);
        panoramaLoader.OnPanoramaLoadComplete.AddListener(initializeNewPins);

        needGotoFirstPanorama = true;
        panoramaLoader.hideAllImmediately();

        // The gyro result decides between the gyro camera and finger rotation; exactly one of them
        // is enabled.
        vrCamera.enabled = tryInitGyro();

        fingerController.enabled = !vrCamera.enabled;
    }    
    public bool tryInitGyro()
    {
        if (SystemInfo.supportsGyroscope)
        {
            Main.instance.gyroToggle.interactable = true;
            // The listener is detached while `isOn` is set, so restoring the state does not
            // trigger `OnGyroToggle`, which would start an easing coroutine and rewrite
            // PlayerPrefs.
            Main.instance.gyroToggle.onValueChanged.RemoveListener(OnGyroToggle);
            var toggleEvents = Main.instance.gyroToggle.GetComponent<ToggleEvents>();
            var isOn = true;
            if (PlayerPrefs.HasKey("GYRO"))
            {
                // A stored 1 means on. When no value is stored, the gyro defaults to on.
                isOn = PlayerPrefs.GetInt("GYRO") == 1 ? true : false;
            }
            // The events are invoked directly because setting `isOn` to its current value raises
            // no change event, so the visuals still match the state.
            if (toggleEvents != null)
            {
                if (isOn)
                    toggleEvents.OnSelected.Invoke();
                else
                    toggleEvents.OnDeSelected.Invoke();
            }
            Main.instance.gyroToggle.isOn = isOn;
            Main.instance.gyroToggle.onValueChanged.AddListener(OnGyroToggle);
            return isOn;
        }
        else
        {
            // Without a gyroscope the toggle is locked off, and `OnGyroToggle` stays unsubscribed.
            Main.instance.gyroToggle.interactable = false;
            Main.instance.gyroToggle.onValueChanged.RemoveListener(OnGyroToggle);
            var toggleEvents = Main.instance.gyroToggle.GetComponent<ToggleEvents>();
            if (toggleEvents != null)
            {
                toggleEvents.OnDeSelected.Invoke();
            }
            Main.instance.gyroToggle.isOn = false;
            return false;
        }
    }
    // ----------------------------------------------------------------
    public IEnumerator fixVrCameraDirectionForToucheModeLoop()
    {
        // Eases the camera's local rotation from where it is toward identity along `fixCurve`. The
        // coroutine ends only when the curve returns exactly 1, so the curve must end at value 1.
        var startDirection = vrCameraTransform.localRotation;
        float lerp = 0;
        var t = 0f;
        while(true)
        {
            t += Time.deltaTime;            
            lerp = fixCurve.Evaluate(Mathf.Clamp01(t * fixCurveSpeed));
            vrCameraTransform.localRotation = Quaternion.Slerp(startDirection, Quaternion.identity, lerp);

            if(lerp == 1)
            {
                vrCameraTransform.localRotation = Quaternion.identity;
                // Also zeroes the parent and dummy camera rotations, so touch mode starts fully
                // aligned.
                vrCameraTransform.parent.localRotation = Quaternion.identity;
                dummyCamera.transform.localRotation = Quaternion.identity;
                yield break;
            }
            yield return null;
        }        
    }
    public IEnumerator fixPanoramaDirectionForVrModeLoop()
    {
        // Mirrors the camera ease but turns the panorama itself back to identity, for gyro mode.
        var startDirection = panoramaLoader.transform.localRotation;
        float lerp = 0;
        var t = 0f;
        while (true)
        {
            t += Time.deltaTime;
            lerp = fixCurve.Evaluate(Mathf.Clamp01(t * fixCurveSpeed));
            panoramaLoader.transform.localRotation = Quaternion.Slerp(startDirection, Quaternion.identity, lerp);

            if (lerp == 1)
            {
                panoramaLoader.transform.localRotation = Quaternion.identity;
                yield break;
            }
            yield return null;
        }
    }
    // ----------------------------------------------------------------
    public void OnGyroToggle(bool value)
    {        
        vrCamera.enabled = value;
        fingerController.enabled = !vrCamera.enabled;
        if (value)
        {
            // The coroutines are started by name so they can be stopped by name. Stopping both
            // first leaves only one ease running.
            StopCoroutine("fixPanoramaDirectionForVrModeLoop");
            StopCoroutine("fixVrCameraDirectionForToucheModeLoop");
            StartCoroutine("fixPanoramaDirectionForVrModeLoop");
        }
        else
        {
            StopCoroutine("fixVrCameraDirectionForToucheModeLoop");
            StopCoroutine("fixPanoramaDirectionForVrModeLoop");
            StartCoroutine("fixVrCameraDirectionForToucheModeLoop");            
        } 
        // Saved so that `tryInitGyro` restores the choice next time.
        PlayerPrefs.SetInt("GYRO", value ? 1 : 0);
    }
    // ----------------------------------------------------------------
    public void setNeedGotoFirstPanorama(bool value)
    {
        needGotoFirstPanorama = value;
    }
    public bool gotoFirstPanorama()
    {
        // Each failure logs, shows its matching message if that slot exists, and returns false,
        // which makes `show` hide the scene.
        if(data == null)
        {
            Debug.Log("--VRSceneController-- gotoFirstPanorama() data is null (please call initialize first)");

            if(messages.Length >= 1 && messages[0] != null)
                messages[0].SetActive(true);

            return false;
        }        
        if(data.panorams == null)
        {
            Debug.Log("--VRSceneController-- gotoFirstPanorama() data.panorams is null");

            if(messages.Length >= 2 && messages[1] != null)
                messages[1].SetActive(true);

            return false;
        }        
        if(data.panorams.Length < 1)
        {
            Debug.Log("--VRSceneController-- gotoFirstPanorama() data.panorams.Length < 1 (no panorams)");

            if(messages.Length >= 3 && messages[2] != null)
                messages[2].SetActive(true);

            return false;
        }

        Debug.Log("--VRSceneController-- gotoFirstPanorama()");
        gotoPanorama(data.panorams[0].imageid);
        return true;
    }
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    public void PresentationCheker()
    {

    }
    public void gotoPanorama(string panoramaId, Image progressBar = null)
    {
        Debug.Log("--VRSceneController-- gotoPanorama(" + panoramaId + ") " + (progressBar != null ? progressBar.name : string.Empty));

        // An empty id is ignored, and `needPanoramaData` keeps its previous value in that case.
        if (string.IsNullOrEmpty(panoramaId))
            return;
        needPanoramaData = null;
        // Linear search in which the first matching image id wins. `data` must already be set by
        // `initialize`.
        for (int i = 0; i < data.panorams.Length; i++)
        {
            if (data.panorams[i].imageid == panoramaId)
            {
                needPanoramaData = data.panorams[i];
                break;
            }
        }
        if (needPanoramaData != null)
        {
            bool showProgressBar = true;
            var qualityPostfix = string.Empty;
            if (SystemInfo.maxTextureSize > 4096) qualityPostfix = "_8k";//_8k or empty string
            // Certain apartment and panorama id pairs load "dummy.png" without a progress bar and
            // name a dedicated scene. For example, apartment "392" with panorama "2963" gives
            // scene "392 2962". All other panoramas use the image url and scene "000".
            if (data.id == "392" && needPanoramaData.id == "2840")
            {
                sceneName = data.id + " " + needPanoramaData.id;
                panoramaLoader.url = "dummy.png";
                showProgressBar = false;
            }
            else if (data.id == "392" && (needPanoramaData.id == "2962" || needPanoramaData.id == "2963"))
            {
                sceneName = data.id + " " + "2962";
                panoramaLoader.url = "dummy.png";
                showProgressBar = false;
            }
            else if (data.id == "394" && needPanoramaData.id == "2837")
            {
                sceneName = data.id + " " + needPanoramaData.id;
                panoramaLoader.url = "dummy.png";
                showProgressBar = false;
            }
            else
            {
                sceneName = "000";
                panoramaLoader.url = Main.getUrlFromImageId(needPanoramaData.imageid, true);
                showProgressBar = true;
            }
            // A progress bar passed in replaces the loader's bar; otherwise the bar chosen in
            // `switchToVR` stays.
            if (progressBar != null)
                panoramaLoader.progressBar = progressBar;
            panoramaLoader.data = needPanoramaData;
            panoramaLoader.loadPanorama(showProgressBar);
            // The subscriptions are made after the load starts, and remove-then-add keeps exactly
            // one of each across repeated calls.
            panoramaLoader.OnPanoramaShowComplete.RemoveListener(loadScene);
            panoramaLoader.OnPanoramaShowComplete.AddListener(loadScene);

            panoramaLoader.OnPanoramaPreShowComplete.RemoveListener(PreScene);
            panoramaLoader.OnPanoramaPreShowComplete.AddListener(PreScene);
        }
        else
        {
            Debug.Log("--VRSceneController-- needPanoramaData not found");
        }
    }
    private void PreScene()
    {
        // Runs before the panorama is shown and destroys an object named "PanoramaCube" if the
        // scene has one.
        GameObject panoramaCube = GameObject.Find("PanoramaCube");
        if (panoramaCube != null )
        {
            Destroy(panoramaCube);
        }
    }
    private void loadScene()
    {
        // The default single mode replaces the loaded scenes with `sceneName`.
        SceneManager.LoadSceneAsync(sceneName);
    }
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    public void initializeNewPins()
    {
        Debug.Log("--VRSceneController-- initializeNewPins() ...");

        // Commits the requested panorama as current, even when this runs from the error event.
        panoramaData = needPanoramaData;

        // Pins beyond the new count are destroyed before the resize drops them from the array. For
        // example, going from 5 pins to 3 destroys indexes 3 and 4.
        if(panoramaData.pins.Length < pins.Length)
        {
            for(int i = panoramaData.pins.Length; i < pins.Length; i++)
            {
                if(pins[i] != null)
                {
                    Debug.Log("--VRSceneController-- Destroy [" + (i + 1) + "/" + pins.Length + "]");
                    Destroy(pins[i].gameObject);
                }
            }
        }

        if (pins.Length != panoramaData.pins.Length)
        {
            // Growing leaves null slots. Going from 5 to 7 adds indexes 5 and 6, which the loop
            // below instantiates.
            System.Array.Resize<PinController>(ref pins, panoramaData.pins.Length);
        }

        Debug.Log("--VRSceneController-- pins.Length = " + pins.Length);

        for (int i = 0; i < pins.Length; i++)
        {
            if (pins[i] == null)
            {
                // New pins are parented to the loader, so they rotate with the panorama.
                pins[i] = Instantiate(pinPrefab, panoramaLoader.transform, false);
                Debug.Log("--VRSceneController-- Instantiate [" + (i + 1) + "/" + pins.Length + "]");
            }
            var canvas = pins[i].GetComponent<Canvas>();
            if (canvas != null)
            {
                // Pin canvases use the dummy camera, which stays active in both modes.
                canvas.worldCamera = dummyCamera.GetComponent<Camera>();
            }
            pins[i].init(panoramaData.pins[i]);
        }

        // The loader receives the same array object.
        panoramaLoader.pins = pins;
        Debug.Log("--VRSceneController-- initializeNewPins() complete");
    }
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    // ----------------------------------------------------------------
    public void show(bool vrMode)
    {
        // Finger control mirrors the gyro camera, as in `initialize`.
        if (fingerController != null)
        {
            fingerController.enabled = !vrCamera.enabled;                            
        }
        if (gameObject.activeSelf == false)
            gameObject.SetActive(true);        
        this.vrMode = vrMode;
        switchToVR(vrMode);
        switchOrientationLandscape(true);
        ApplicationChrome.applyNeededStates(true);
        if (vrCamera != null)
            vrCamera.gameObject.SetActive(true);
        // The flag is cleared before the jump so it runs once. If it fails, the scene hides itself
        // again.
        if(needGotoFirstPanorama)
        {            
            needGotoFirstPanorama = false;
            if(!gotoFirstPanorama())
            {
                hide();
            }                
        }
    }

    public void switchToVR(bool vrMode)
    {
        if (vrCamera.gameObject.activeSelf == false)
            vrCamera.gameObject.SetActive(true);
        if (vrMode)
        {
            panoramaProgressBar.enabled = false;
            panoramaProgressBar.fillAmount = 0;
            panoramaProgressBarVR.fillAmount = 0;
            // The loader's progress bar follows the mode: the VR bar here and the flat bar in the
            // touch branch.
            panoramaLoader.progressBar = panoramaProgressBarVR;
            rightCamera.SetActive(true);
            leftCamera.SetActive(true);
            dummyCamera.SetActive(true);
            // A culling mask of 0 makes the dummy camera render nothing while the stereo cameras
            // draw. The touch branch uses mask 1, which renders layer 0 only.
            dummyCamera.GetComponent<Camera>().cullingMask = 0;
            vrInputModule.enabled = true;
            for (int i = 0; i < groupToIgnore.Length; i++)
                groupToIgnore[i].blocksRaycasts = false;
            standaloneInputModule.enabled = false;
        }
        else
        {
            panoramaProgressBarVR.enabled = false;
            panoramaProgressBarVR.fillAmount = 0;
            panoramaProgressBar.fillAmount = 0;
            panoramaLoader.progressBar = panoramaProgressBar;
            rightCamera.SetActive(false);
            leftCamera.SetActive(false);
            dummyCamera.SetActive(true);
            dummyCamera.GetComponent<Camera>().cullingMask = 1;
            vrInputModule.enabled = false;
            for (int i = 0; i < groupToIgnore.Length; i++)
                groupToIgnore[i].blocksRaycasts = true;
            standaloneInputModule.enabled = true;
        }
    }
        // ----------------------------------------------------------------
        public void switchOrientationLandscape(bool value)
    {
        // The screen orientation is written only when it differs from the requested one:
        // landscape-left for true, portrait for false.
        if (Screen.orientation != ScreenOrientation.LandscapeLeft && value)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;

        }
        else if (Screen.orientation != ScreenOrientation.Portrait && value == false)
        {
            Screen.orientation = ScreenOrientation.Portrait;
        }
    }
    public void hide()
    {
        Debug.Log("--VRSceneController-- hide() ...");

        // Restores flat input before leaving, since VR mode may have disabled the standalone
        // module.
        vrInputModule.enabled = false;
        standaloneInputModule.enabled = true;

        switchOrientationLandscape(false);
        ApplicationChrome.applyNeededStates(false);
        if (vrCamera != null)
            vrCamera.gameObject.SetActive(false);
        // hide canvas
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            Debug.Log("--VRSceneController-- hide() gameObject.SetActive(false)");
        }
        Debug.Log("--VRSceneController-- hide() complete");
    }

    // ----------------------------------------------------------------
}
