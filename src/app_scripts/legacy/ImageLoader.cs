/*
 * Loads an image from a URL into a RawImage and fades it in. It first tries a static in-memory
 * cache, then a file cache under persistentDataPath, then the network. The static imageCache maps
 * each URL to the RawImages showing it, so a later load can reuse the first entry's texture;
 * OnDestroy and clearUnusedImagesForUrl remove stale entries. Network downloads are written to
 * disk under a name built with Crypto.getMD5, so the file cache can serve later requests. A
 * loadImage call made while the object is inactive is stored with busy set, and OnEnable replays
 * it. While TRACE_LOADINGS is on, each outcome is appended to loadingAlgoritmTrace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ImageLoader : MonoBehaviour
{
    [Header("INSPECTOR PROPERTIES")]

    public Image progressImage;

    public RawImage target;
    public CanvasGroup fadeGroup;

    [Header("RUNTIME PROPERTIES")]
    public string url;

    /// <summary>
    /// Shared by all loaders; it stays null until the first load that uses the cache.
    /// </summary>
    public static Dictionary<string, List<RawImage>> imageCache;

    public AspectRatioFitter arf;

    public Color fadeInColor = Color.white;
    /// <summary>
    /// Transparent white, used to hide the target until a load finishes.
    /// </summary>
    public Color fadeOutColor = new Color(1, 1, 1, 0);

    //coloring
    public static float displayDuration = 0.3f;


    /// <summary>
    /// Seconds of loading after which the progress indicator is shown.
    /// </summary>
    public float waitProgressTime = 2;

    public bool useCache = true;

    /// <summary>
    /// True while a load is pending or running, including a request stored while inactive, so
    /// OnEnable knows to resume it.
    /// </summary>
    bool busy;

    public static bool TRACE_LOADINGS = true;
    public List<string> loadingAlgoritmTrace = new List<string>();

    public bool loadCalledOneTime = false;
    /// <summary>
    /// Counts back-to-back loads of the same URL and resets to 0 when a different URL is loaded.
    /// </summary>
    public int totalSameLoad = 0;

    public UnityEvent OnLayoutUpdate;

    void Start()
    {

    }


    /// <summary>
    /// Removes entries whose object was destroyed (Unity's == treats them as null) or whose texture
    /// is gone; i-- after RemoveAt re-checks the element that moved into the freed slot.
    /// </summary>
    public static void clearUnusedImagesForUrl(string url)
    {
        if (imageCache == null) return;

        if (imageCache.ContainsKey(url) == false)
        {
            return;
        }

        List<RawImage> list = imageCache[url];

        for (int i = 0; i < list.Count; i++)
        {
            if (list.Count == 0)
            {
                break;
            }

            if (list[i] == null)
            {
                list.RemoveAt(i);
                i--;
            }
            else if (list[i].texture == null)
            {
                list.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Sets the fitter's ratio from the texture size, or falls back to native size when there is no
    /// AspectRatioFitter, then raises OnLayoutUpdate. An 800x600 texture gives 1.333; the float
    /// cast avoids integer division, which would give 1.
    /// </summary>
    public void updateLayout()
    {
        if (target == null) return;
        if (target.texture == null) return;

        if (arf == null)
        {
            arf = target.GetComponent<AspectRatioFitter>();
        }

        if (arf != null)
        {
            arf.aspectRatio = (float)target.texture.width / target.texture.height;
        }
        else
        {
            target.SetNativeSize();
        }

        OnLayoutUpdate.Invoke();
    }

    /// <summary>
    /// Coroutines stop when the object is deactivated while busy stays true, so re-enabling
    /// restarts the load from the stored url and useCache.
    /// </summary>
    void OnEnable()
    {
        if (isLoading())
        {
            loadImage();
        }
    }

    public bool isLoading()
    {
        return busy;
    }

    [ContextMenu("loadImage")]
    public void loadImage()
    {
        loadCalledOneTime = true;
        if (string.IsNullOrEmpty(url))
        {
            if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " IsNullOrEmpty(url)");
            return;
        }
        loadImage(url, useCache);
    }
    public void loadImage(string url, bool useCache = true)
    {
        loadCalledOneTime = true;
        // Coroutines cannot start on an inactive object, so the request is kept for OnEnable
        // instead.
        if (!gameObject.activeInHierarchy)
        {
            if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " !gameObject.activeInHierarchy");
            this.url = url;
            this.useCache = useCache;
            busy = true;
            return;
        }
        StartCoroutine(loadImageLoop(url, useCache));
    }

    public void updateProgressbar(float value, bool enable)
    {
        if (progressImage != null)
        {
            progressImage.fillAmount = value;

            if (progressImage.enabled != enable)
            {
                progressImage.enabled = enable;
                // A parent whose name contains "progress" is toggled along with the image, so its
                // whole container hides too.
                if (progressImage.transform.parent.name.ToLower().Contains("progress")) progressImage.transform.parent.gameObject.SetActive(enable);
            }

        }
    }

    public IEnumerator loadImageLoop(string url, bool useCache = true) {
        // Starts transparent; each successful path fades the image back in.
        target.color = fadeOutColor;

        updateProgressbar(0, false);

        // Compared before this.url is overwritten below.
        if (url == this.url)
        {
            totalSameLoad++;
        }
        else {
            totalSameLoad = 0;
        }

        busy = true;
        this.url = url;
        this.useCache = useCache;

        if (useCache)
        {
            if (imageCache == null)
            {
                imageCache = new Dictionary<string, List<RawImage>>();
            }

            if (imageCache.ContainsKey(url))
            {
                // Pruned before list[0] is read, so the reused texture comes from a live image.
                clearUnusedImagesForUrl(url);

                List<RawImage> list = imageCache[url];
                // An empty list falls through to the file cache.
                if (list.Count > 0 && target != null)
                {
                    target.texture = list[0].texture;
                    if (!list.Contains(target))
                    {
                        list.Add(target);
                    }
                    updateLayout();

                    displayImageImmediately();

                    busy = false;
                    if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " Loaded from appCache " + url);

                    yield break;
                }
            }

            string path = urlToPath(url);
            if (File.Exists(path))
            {
                WWW www = new WWW("file://" + path);
                while (!www.isDone)
                {
                    yield return null;
                }
                // On a read error the method falls through to a network download.
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("Error from FileCache");
                    if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " Error from FileCache (" + www.error + ") " + url);
                    www.Dispose();
                }
                else
                {
                    target.texture = www.texture;
                    www.Dispose();

                    // Asks Unity to release assets that nothing references any more.
                    Resources.UnloadUnusedAssets();

                    if (imageCache.ContainsKey(url) == false)
                    {
                        imageCache.Add(url, new List<RawImage>());
                    }
                    List<RawImage> list = imageCache[url];
                    if (list == null) list = new List<RawImage>();
                    if (!list.Contains(target))
                    {
                        list.Add(target);
                    }
                    updateLayout();

                    displayImageImmediately();
                    busy = false;

                    if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " Loaded from FileCache " + url);

                    yield break;
                }
            }
        }

        WWW wwwInternet = new WWW(url);

        // t counts download time; the progress bar appears only after waitProgressTime seconds, so
        // quick loads never show it.
        float t = 0;
        while (!wwwInternet.isDone)
        {
            t += Time.deltaTime;
            if (t > waitProgressTime)
            {
                updateProgressbar(wwwInternet.progress, true);
            }
            yield return null;
        }

        t += Time.deltaTime;

        // On error the target is still made visible with whatever texture it already had, and busy
        // is cleared.
        if (!string.IsNullOrEmpty(wwwInternet.error))
        {
            updateLayout();
            yield return StartCoroutine(displayImageImmediatelyLoop());
            busy = false;

            updateProgressbar(0, false);

            if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " Error from internet  (" + wwwInternet.error + ") " + url);

            // The first three characters of the error are read as an HTTP status; for text like
            // "503 Service Unavailable", busy is set again and loadImage retries after 0.1 s with
            // the stored url.
            if (wwwInternet.error.Length > 3)
            {
                int status = 0;
                if (int.TryParse(wwwInternet.error.Substring(0, 3), out status))
                {
                    if (status == 503)
                    {
                        busy = true;
                        Invoke("loadImage", 0.1f);
                    }
                }
            }
            wwwInternet.Dispose();
        }
        else
        {
            // A full bar is shown only if the download ran long enough for the bar to have
            // appeared.
            if (t > waitProgressTime)
            {
                updateProgressbar(1f, true);
            }

            target.texture = wwwInternet.textureNonReadable;


            // Written before Dispose because the bytes come from the WWW object.
            saveOnDisc(url, wwwInternet);
            wwwInternet.Dispose();

            if (imageCache == null)
            {
                imageCache = new Dictionary<string, List<RawImage>>();
            }
            if (imageCache.ContainsKey(url) == false)
            {
                imageCache.Add(url, new List<RawImage>());
            }
            List<RawImage> list = imageCache[url];
            if (list == null) list = new List<RawImage>();
            if (!list.Contains(target))
            {
                list.Add(target);
            }

            Resources.UnloadUnusedAssets();

            updateLayout();

            // busy is cleared only after the fade finishes.
            yield return StartCoroutine(displayImage());

            busy = false;
            updateProgressbar(1f, false);

            Debug.Log("Loaded from internet");
            if (TRACE_LOADINGS) loadingAlgoritmTrace.Add((loadingAlgoritmTrace.Count + 1) + " Loaded from internet " + url);
        }
    }
    /// <summary>
    /// Creates the directory if needed and overwrites any existing file; it returns true whenever
    /// WriteAllBytes does not throw.
    /// </summary>
    public bool saveOnDisc(string url, WWW www)
    {
        string path = urlToPath(url);
        string dir = urlToDirectory(url);

        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        File.WriteAllBytes(path, www.bytes);

        return true;
    }

    /// <summary>
    /// Every image shares the same directory whatever the URL.
    /// </summary>
    public string urlToDirectory(string url)
    {
        return Application.persistentDataPath + "/images";
    }
    public static string urlToPath(string url)
    {
        return Application.persistentDataPath + "/images" + "/" + urlToFileName(url);
    }
    /// <summary>
    /// Main.URL is removed first, so a full URL and the same path without that prefix map to the
    /// same file; the extension is always .jpg.
    /// </summary>
    public static string urlToFileName(string url)
    {
        url = url.Replace(Main.URL, string.Empty);
        return Crypto.getMD5(url) + ".jpg";
    }


    /// <summary>
    /// Takes the target out of its URL's cache list so later loads do not copy a texture from a
    /// destroyed image.
    /// </summary>
    void OnDestroy()
    {
        if (target == null) return;

        if (string.IsNullOrEmpty(url) || imageCache == null) return;
        if (imageCache.ContainsKey(url) == false)
        {
            return;
        }

        List<RawImage> list = imageCache[url];
        if (list != null && list.Contains(target))
        {
            list.Remove(target);
        }
    }

    /// <summary>
    /// Unregisters the target from the cache, then blanks and hides it, including the fade group.
    /// </summary>
    public void clear()
    {
        OnDestroy();
        target.texture = null;
        target.color = fadeOutColor;
        if (fadeGroup != null) fadeGroup.alpha = 0;
    }
    /// <summary>
    /// Shows the target at full color at once, then waits one frame.
    /// </summary>
    public IEnumerator displayImageImmediatelyLoop()
    {
        target.color = fadeInColor;
        yield return null;
    }
    /// <summary>
    /// t grows by deltaTime / displayDuration, so with 0.3 s it reaches 1 after about 18 frames at
    /// 60 fps. Each frame lerps from the current color, so the change builds on itself; the loop
    /// stops early if the target is destroyed.
    /// </summary>
    public IEnumerator displayImage()
    {
        float t = 0;
        target.color = fadeOutColor;
        while (true)
        {
            if (target == null)
            {
                break;
            }
            t += Time.deltaTime / displayDuration;
            target.color = Color32.Lerp(target.color, fadeInColor, t);
            if (fadeGroup != null) fadeGroup.alpha = Mathf.Clamp01(t);
            if (t >= 1)
            {
                target.color = fadeInColor;
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same fade as displayImage but over a fixed 0.5 s, ignoring displayDuration.
    /// </summary>
    public IEnumerator displayImageFast()
    {
		float displayDurationFast = 0.5f;
        float t = 0;
        target.color = fadeOutColor;
        while (true)
        {
            if (target == null)
            {
                break;
            }
            t += Time.deltaTime / displayDurationFast;
            target.color = Color32.Lerp(target.color, fadeInColor, t);
            if (fadeGroup != null) fadeGroup.alpha = Mathf.Clamp01(t);
            if (t >= 1)
            {
                target.color = fadeInColor;
                break;
            }
            yield return null;
        }
    }


    /// <summary>
    /// Starts the 0.5 s fade and returns at once without waiting for it.
    /// </summary>
    public void displayImageImmediately()
    {
        StartCoroutine(displayImageFast());
    }
}
