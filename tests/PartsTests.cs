// Jobs 13 (image loading) and 14 (small parts): the scene's own loaders, keys, FPS, fade, messages, toggles,
// the touch area and the reusable complex list.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests
{
    // The test's own image server: request N (1, 2, ...) is answered as answer(N, response) says.
    sealed class Server : IDisposable
    {
        /// <summary>
        /// Listens on one loopback prefix, at a port App.FreePort found free.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        public readonly string Url = "http://127.0.0.1:" + App.FreePort() + "/";
        public int requests;

        public Server(Action<int, HttpListenerResponse> answer)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Background thread, so it cannot keep the test process alive; Interlocked.Increment
            // numbers the requests from 1 and leaves the total in requests for the assertions.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // Dispose closes the listener, GetContext then throws, and the thread ends.
                    try { c = listener.GetContext(); } catch { return; }
                    // The response is closed after answer writes it; any exception there is
                    // dropped so the loop keeps serving.
                    try { answer(Interlocked.Increment(ref requests), c.Response); c.Response.Close(); } catch { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }

    /// <summary>
    /// Pictures are read from data/files beside the test assembly.
    /// </summary>
    static string FilePath(string name) => Path.Combine(AppContext.BaseDirectory, "data", "files", name);

    // A PNG of the stand-in data, its second half sent after a pause.
    static void Png(HttpListenerResponse r, string name, int pauseMs = 0)
    {
        byte[] b = File.ReadAllBytes(FilePath(name));
        // ContentLength64 is set before the first half goes out, so the client knows the total and
        // can report a fraction; during the pause, progress rests near one half.
        r.ContentLength64 = b.Length;
        r.OutputStream.Write(b, 0, b.Length / 2);
        r.OutputStream.Flush();
        Thread.Sleep(pauseMs);
        r.OutputStream.Write(b, b.Length / 2, b.Length - b.Length / 2);
    }

    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 string; the file cache is expected to name each picture by
    /// the MD5 of its URL or image id, plus .jpg.
    /// </summary>
    static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>
    /// Loaded means idle, with a texture and full opacity.
    /// </summary>
    static bool Loaded(ImageLoader l) => !l.isLoading() && l.target.texture != null && l.target.color.a == 1f;

    static float Aspect(ImageLoader l) => l.target.GetComponent<AspectRatioFitter>().aspectRatio;

    // The apartments page with every element's own picture loaded; their loaders.
    static ImageLoader[] ApartmentLoaders(App app)
    {
        // Waits until every element's own picture is in, so the test's later loads start from a
        // settled page.
        app.OpenApartments();
        ImageLoader[] loaders = app.main.apartmentsList.elements.Select(e => e.imageLoader).ToArray();
        app.Until(() => loaders.All(Loaded), what: "pictures");
        return loaders;
    }

    [Fact]
    public void ListPicturesLoadFromTheServerAndShowOfflineFromTheFileCache()
    {
        var app = new App();
        ImageLoader loader = ApartmentLoaders(app)[0];
        Assert.Equal("flat.png", loader.target.texture.name);
        // flat.png is 32 by 24, hence a ratio of 32/24.
        Assert.Equal(32f / 24f, Aspect(loader));
        Assert.True(File.Exists(Path.Combine(app.dataPath, "images", Md5("files/flat.png") + ".jpg")));

        // Same dataPath with a dead URL: data and pictures come from the files the first start
        // wrote.
        App offline = app.Restart(App.DeadUrl);
        loader = ApartmentLoaders(offline)[0];
        Assert.Equal(32, loader.target.texture.width);
        Assert.Equal(24, loader.target.texture.height);
    }

    [Fact]
    public void ImageLoaderShowsProgressThenServesMemoryAndFileCachesWithoutDownloads()
    {
        using var server = new Server((n, r) => Png(r, "pano1.png", 1000));
        string url = server.Url + "pano.png";
        var app = new App();
        ImageLoader[] loaders = ApartmentLoaders(app);
        ImageLoader a = loaders[0];
        // Progress shows only after waitProgressTime; at 0.2 s the server is still holding back
        // the second half, so fillAmount sits between 0.3 and 0.7.
        a.waitProgressTime = 0.2f;
        a.loadImage(url);
        app.Until(() => a.progressImage.enabled && a.progressImage.fillAmount > 0, what: "progress");
        Assert.InRange(a.progressImage.fillAmount, 0.3f, 0.7f);
        Assert.True(a.progressImage.transform.parent.gameObject.activeSelf);
        app.Until(() => Loaded(a), what: "internet load");
        Assert.False(a.progressImage.enabled);
        Assert.Equal(64, a.target.texture.width);
        Assert.Equal(2f, Aspect(a));
        // The cache file holds exactly the bytes served, under the MD5 of the full URL.
        Assert.Equal(File.ReadAllBytes(FilePath("pano1.png")), File.ReadAllBytes(Path.Combine(app.dataPath, "images", Md5(url) + ".jpg")));

        loaders[1].loadImage(url);
        // A second loader gets the very same texture object from the memory cache at once, with
        // the same ratio.
        Assert.Same(a.target.texture, loaders[1].target.texture);
        Assert.Equal(2f, Aspect(loaders[1]));

        // With the memory cache cleared, the third load comes from the file cache, and the server
        // still counts one request.
        ImageLoader.imageCache = null;
        loaders[2].loadImage(url);
        app.Until(() => Loaded(loaders[2]) && loaders[2].target.texture.width == 64, what: "file load");
        Assert.Equal(1, server.requests);
    }

    [Fact]
    public void ImageLoaderRetriesA503ButNotA404()
    {
        using var server = new Server((n, r) =>
        {
            // Request 1 gets 503, request 2 the picture, and every later one 404.
            if (n == 2) Png(r, "pano1.png");
            else r.StatusCode = n == 1 ? 503 : 404;
        });
        var app = new App();
        ImageLoader[] loaders = ApartmentLoaders(app);
        loaders[0].loadImage(server.Url + "busy.png");
        // The 503 is retried once, and the retry's picture shows after two requests.
        app.Until(() => Loaded(loaders[0]) && loaders[0].target.texture.width == 64, what: "load after 503");
        Assert.Equal(2, server.requests);

        loaders[1].loadImage(server.Url + "missing.png");
        app.Until(() => !loaders[1].isLoading(), what: "404 answered");
        app.Wait(0.5f);
        // A 404 ends loading with no retry: 0.5 s later the count is still 3 and the loader keeps
        // its old 32 px wide picture.
        Assert.Equal(3, server.requests);
        Assert.False(loaders[1].isLoading());
        Assert.Equal(32, loaders[1].target.texture.width);
    }

    [Fact]
    public void KKeySavesAScreenshotAndEscapeQuits()
    {
        // K is expected to write Screen_1.png under E:/Screens/ and the product name; the shot is
        // deleted before and after, and the E: folder too if it was not there before.
        string shot = "E:/Screens/" + Application.productName + "/Screen_1.png";
        bool hadFolder = Directory.Exists("E:");
        var app = new App();
        app.Wait(0.1f);
        File.Delete(shot);
        try
        {
            app.Do("key k");
            Assert.True(File.Exists(shot));
            // K alone must not quit; Escape sets EngineHost.quit.
            Assert.False(EngineHost.quit);
            app.Do("key escape");
            Assert.True(EngineHost.quit);
        }
        finally
        {
            File.Delete(shot);
            if (!hadFolder) Directory.Delete("E:", true);
        }
    }

    [Fact]
    public void FpsTextAndTheSlowFpsEventOnceWhenFpsDropsBelowSlowFps()
    {
        var app = new App();
        FPSController fps = app.Get<FPSController>("Main");
        int slow = 0;
        fps.OnSlowFPS.AddListener(() => slow++);
        app.Wait(0.3f);
        // The label shows fps with no decimals.
        Assert.Equal("FPS: " + fps.fps.ToString("F0"), app.Get<Text>("FPS").text);

        slow = 0;
        // With fps set to 26 and the frame rate capped at 10, the measured fps falls below 25 and
        // OnSlowFPS fires once, and not again over the next 0.5 s.
        fps.fps = 26f;
        Application.targetFrameRate = 10;
        app.Until(() => slow > 0, 3f, "slow FPS event");
        app.Wait(0.5f);
        Assert.Equal(1, slow);
        Assert.True(fps.fps < 25f);
    }

    [Fact]
    public void FadeControllerFadesThePanelUpAndDown()
    {
        var app = new App();
        CanvasGroup panel = app.Get<FadeController>("Fade").panel;
        // 0.1 s into FadeUP the panel is active and partly faded; it ends at alpha 1.
        app.Do("call Fade FadeUP", "wait 0.1");
        Assert.True(panel.gameObject.activeSelf);
        Assert.InRange(panel.alpha, 0.01f, 0.99f);
        app.Until(() => panel.alpha == 1f, 2f, "faded up");

        app.Do("call Fade FadeDown", "wait 0.1");
        Assert.InRange(panel.alpha, 0.01f, 0.99f);
        // FadeUP during a FadeDown takes over and brings alpha back to 1, with the panel still
        // active.
        app.Do("call Fade FadeUP");
        app.Until(() => panel.alpha == 1f, 2f, "fade down stopped by fade up");
        Assert.True(panel.gameObject.activeSelf);

        // A complete FadeDown ends at alpha 0 with the panel inactive.
        app.Do("call Fade FadeDown");
        app.Until(() => !panel.gameObject.activeSelf, 2f, "faded down");
        Assert.Equal(0f, panel.alpha);
    }

    [Fact]
    public void MessageIsShownByOnAndHiddenByItsCloseButton()
    {
        var app = new App();
        GameObject message = app.main.messages[0];
        // on() activates the message, and its Close button deactivates it.
        message.GetComponent<SimpleBehaviour>().on();
        Assert.True(message.activeSelf);
        app.Do("click Close");
        Assert.False(message.activeSelf);

        var behaviour = message.GetComponent<SimpleBehaviour>();
        behaviour.on();
        behaviour.enabled = false;
        Assert.True(message.activeSelf, "disabling the component alone keeps the message");
        behaviour.enabled = true;
        // Only with offOnOff does disabling the component also deactivate its object.
        behaviour.offOnOff = true;
        behaviour.enabled = false;
        Assert.False(message.activeSelf, "offOnOff: disabling the component hides the message");
    }

    [Fact]
    public void RoomAndSectionTogglesColourTheirLabels()
    {
        var app = new App();
        app.OpenApartments();
        Text room = app.Find("Rooms1").GetComponentInChildren<Text>();
        Text section = app.Find("SectionElement(Clone)").GetComponentInChildren<Text>();
        // Toggles start on with black labels; turned off, their labels go white, and ResetFilters
        // turns them on and black again.
        Assert.Equal(Color.black, room.color);
        Assert.Equal(Color.black, section.color);
        app.Do("click Rooms1", "click SectionElement(Clone)");
        Assert.Equal(Color.white, room.color);
        Assert.Equal(Color.white, section.color);
        app.Do("click ResetFilters");
        Assert.Equal(Color.black, room.color);
        Assert.Equal(Color.black, section.color);
    }

    [Fact]
    public void TouchAreaPassesATapToThePinUnderIt()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        // The tap on the touch area reaches the pin in its direction; the panorama of pin 4012
        // opening shows it did.
        app.Do("tap 375 667");
        app.Until(() => app.main.vrScene.panoramaData.id == "4012", 5f, "the panorama of the pin straight ahead");
    }

    [Fact]
    public void ReusableListShowsALongListWithTenElementsPlacedByScrollPosition()
    {
        var app = new App();
        // FindObjectsOfTypeAll also returns objects outside the scene, which is where the
        // KomplexElement prefab is found.
        var prefab = Resources.FindObjectsOfTypeAll<GameObject>().First(g => g.name == "KomplexElement").GetComponent<ListKomplexDataElement>();
        var rt = (RectTransform)new GameObject("ReusableList", typeof(RectTransform)).transform;
        rt.SetParent(app.Find("Canvas").transform, false);
        var list = rt.gameObject.AddComponent<ReusableListKomplexDataController>();
        list.elementPrefab = prefab;
        list.content = rt;
        var data = Enumerable.Range(0, 25).Select(i => new Main.KomplexData { id = "" + i, label = "K" + i, imageId = "files/k21.png" }).ToArray();
        list.initialize(data, true);
        // Each element takes 1184 units, so 25 complexes make the content 29600 high.
        Assert.Equal(25 * 1184f, rt.sizeDelta.y);

        ListKomplexDataElement[] first = null;
        // At 12.5 elements the top index is 12 and elements 12 to 21 show; at 1e6 it would be 844,
        // clamped to 15, so the last ten (15 to 24) show, each at -index * 1184.
        foreach (float position in new[] { 12.5f * 1184, 1e6f })
        {
            list.updateLayout(position);
            int top = Math.Min((int)(position / 1184), 15);
            var shown = Enumerable.Range(0, rt.childCount).Select(k => rt.GetChild(k).GetComponent<ListKomplexDataElement>()).ToArray();
            Assert.Equal(10, shown.Length);
            for (int i = top; i < top + 10; i++)
            {
                ListKomplexDataElement e = shown.Single(x => x.data == data[i]);
                Assert.Equal("K" + i, e.label.text);
                Assert.Equal(-i * 1184f, e.transform.localPosition.y);
                Assert.True(e.gameObject.activeSelf);
            }
            // Both positions use the same ten child objects in the same order; only their data and
            // places change.
            Assert.Equal(first ?? shown, shown);
            first = shown;
        }

        // With three complexes only three children remain, holding K0, K1 and K2.
        list.initialize(data.Take(3).ToArray(), true);
        app.Wait(0.1f);
        list.updateLayout(0);
        Assert.Equal(3, rt.childCount);
        Assert.Equal(new[] { "K0", "K1", "K2" }, list.reusableElements.Select(e => e.label.text).OrderBy(s => s));
    }
}
