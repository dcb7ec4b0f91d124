/*
 * Drives whole app starts through App: loading complex 21 from the server, falling back to the
 * file cache when the server is dead or silent, errors when neither works, JSON reading into
 * complexes, apartments, panoramas and pins, the intro pages, and the clip and sound choices. Each
 * new App gets an empty persistentDataPath, while Restart passes the old one, so a restart sees
 * what the previous start wrote. Clip and sound choices are asserted to survive restarts through
 * PlayerPrefs.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartLoadsComplex21AndHandsItToTheLists()
    {
        var app = new App();
        // dataReaded turns true once the served JSON has been read; the assertions below hold at
        // that moment.
        app.Until(() => app.main.dataReaded, what: "data read");

        Assert.Equal(Main.LoadingStatus.COMPLETE, app.main.status);
        // A successful load writes data.txt into persistentDataPath, and the offline test reads it
        // later.
        Assert.True(File.Exists(Path.Combine(app.dataPath, "data.txt")));
        Main.KomplexData komplex = Assert.Single(app.main.DATA);
        Assert.Equal("21", komplex.id);
        Assert.Equal(5, komplex.apartments.Length);
        // The complexes list holds the very DATA array.
        Assert.Same(app.main.DATA, app.main.komplexesList.elementsData);
        Assert.Contains("STATUS: COMPLETE", app.main.debugText.text);
        Assert.Contains("http: 200", app.main.debugText.text);
        Assert.Contains("initializing: ", app.main.debugText.text);
        // When online, the first no-internet image takes the internetActivity colour.
        Assert.Equal(app.main.internetActivity, app.main.noInternetImages[0].color);
    }

    [Fact]
    public void ReadDataTakesComplex21AndGivesPinsTheirPanoramasImages()
    {
        var app = new App();
        app.Until(() => app.main.dataReaded, what: "data read");
        Main.ApartmentData served = app.main.DATA[0].apartments[0];
        // Plan pins name panoramas by id, and reading replaces each with that panorama's image, so
        // the plan pins show pano1 and pano2.
        Assert.Equal(new[] { "files/pano1.png", "files/pano2.png" }, served.plan.pins.Select(p => p.imageId));
        Assert.Equal("files/pano2.png", served.panorams[0].pins[0].imageId);
        // Apartment 4 has a plan with no pins, and apartment 5 has no plan.
        Assert.Empty(app.main.DATA[0].apartments[3].plan.pins);
        Assert.Null(app.main.DATA[0].apartments[4].plan);

        // Complex 7 is dropped and only 21 kept; "2020-05-05" reads as year 2020 and " 3 " as
        // section "3"; type 3 items become panoramas in served order and type 2 the plan.
        app.main.readData(@"{""items"":[{""id"":7,""label"":""Other"",""year"":""2000"",""items"":[]},
            {""id"":21,""label"":""Mine"",""address"":""A"",""year"":""2020-05-05"",""image"":""m.png"",""items"":[
              {""id"":1,""section"":"" 3 "",""area"":50.5,""floor"":4,""rooms"":2,""items"":[
                {""type"":3,""id"":11,""image"":""p11.png"",""pins"":[{""image"":""12"",""x"":0.1,""y"":0.2},{""image"":""13""}]},
                {""type"":2,""id"":13,""image"":""plan.png"",""pins"":[{""image"":""11""},{""image"":""x.png""},{""image"":""13""}]},
                {""type"":3,""id"":12,""image"":""p12.png""}]},
              {""id"":2,""items"":[]}]}]}");
        Main.KomplexData k = Assert.Single(app.main.DATA);
        Assert.Equal(("21", "Mine", "A", 2020, "m.png"), (k.id, k.label, k.adres, k.year, k.imageId));
        Main.ApartmentData a = k.apartments[0];
        Assert.Equal(("3", 50.5f, 4, 2), (a.section, a.area, a.floor, a.rooms));
        // Pin ids resolve against panoramas only: "11" becomes p11.png, while "x.png" matches
        // nothing and "13", the plan's own id, stay as they are.
        Assert.Equal(new[] { "p11.png", "x.png", "13" }, a.plan.pins.Select(p => p.imageId));
        Assert.Equal(new[] { "p12.png", "13" }, a.panorams[0].pins.Select(p => p.imageId));
        Assert.Equal((0.1f, 0.2f), (a.panorams[0].pins[0].x, a.panorams[0].pins[0].y));
        // A panorama with no pins field gets an empty array.
        Assert.Empty(a.panorams[1].pins);
        // An apartment with no items gets a null plan and no panoramas.
        Assert.Null(k.apartments[1].plan);
        Assert.Empty(k.apartments[1].panorams);
        Assert.Equal(Main.ErrorType.NONE, app.main.errorType);

        // Broken JSON sets JSON_PARCING and leaves DATA as it was; a root without "items" sets
        // DATA_STRUCTURE.
        app.main.readData("{\"items\": [");
        Assert.Equal(Main.ErrorType.JSON_PARCING, app.main.errorType);
        Assert.Same(k, app.main.DATA[0]);
        app.main.readData("{\"complexes\": []}");
        Assert.Equal(Main.ErrorType.DATA_STRUCTURE, app.main.errorType);
    }

    [Fact]
    public void OfflineStartReadsTheCachedDataAndGoesOn()
    {
        var first = new App();
        first.Until(() => first.main.dataReaded, what: "first start");
        var app = first.Restart(App.DeadUrl);
        app.OpenApartments();

        Assert.Equal(Main.LoadingStatus.COMPLETE, app.main.status);
        Assert.Equal("21", Assert.Single(app.main.DATA).id);
        Assert.Equal(5, app.main.apartmentsList.elements.Length);
        // Offline, the colour switches to noInternetActivity.
        Assert.Equal(app.main.noInternetActivity, app.main.noInternetImages[0].color);

        // A server that takes the connection and never answers: after 20 s the cache is read all the same.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        // The listener lets connections queue but never accepts or answers them, so the request
        // hangs until the app's time-out; Until allows 25 s.
        var late = first.Restart("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
        late.Until(() => late.main.dataReaded, 25f, "cached data after the time-out");
        Assert.Equal(Main.LoadingStatus.COMPLETE, late.main.status);
        Assert.Equal(5, late.main.DATA[0].apartments.Length);
        silent.Stop();
    }

    [Fact]
    public void FailedLoadWithoutCacheEndsInIOError()
    {
        // A new App has nothing cached, so a dead URL ends in ERROR with IO and httpCode 0.
        var app = new App(App.DeadUrl);
        app.Until(() => app.main.status == Main.LoadingStatus.ERROR, what: "error");
        Assert.Equal(Main.ErrorType.IO, app.main.errorType);
        Assert.Equal(0, app.main.httpCode);
        Assert.Contains("ERROR: IO", app.main.debugText.text);
        Assert.Equal(app.main.noInternetActivity, app.main.noInternetImages[0].color);
        app.Wait(0.3f);
        Assert.False(app.main.dataReaded);

        var missing = new App(App.ServerUrl + "missing/");
        missing.Until(() => missing.main.status == Main.LoadingStatus.ERROR, what: "error");
        // A 404 shows as SERVER with its code in the debug text, while errorType is IO.
        Assert.Contains("ERROR: SERVER\nhttp: 404", missing.main.debugText.text);
        Assert.Equal(Main.ErrorType.IO, missing.main.errorType);
        Assert.False(missing.main.dataReaded);
    }

    [Fact]
    public void IntroSwipesByItselfAndByTouchAndItsLastPageOpensTheApartments()
    {
        var app = new App();
        CustomSlider intro = app.main.intro;
        // An extra group handed to the intro: its alpha is 0 while the intro shows and 1 after
        // Next on the last page.
        CanvasGroup other = new GameObject("Other").AddComponent<CanvasGroup>();
        intro.otherGroups = new[] { other };
        app.Until(() => intro.gameObject.activeSelf, what: "intro shown once the data is read");
        // A rightward drag on the first page leaves it at 0 at 1.5 s, and the automatic swipe
        // reaches page 1 no earlier than 2 s.
        app.Do("drag 100 667 600 667");
        app.Until(() => Time.time > 1.5f, what: "1.5 s");
        Assert.Equal(0f, intro.pageIndex);
        app.Until(() => intro.pageIndex == 1f, 5, "automatic swipe");
        Assert.True(Time.time >= 2f);

        app.Do("drag 600 667 100 667");
        app.Until(() => intro.pageIndex == 2f, 3, "swipe to the last page");
        Assert.Equal(0f, other.alpha);
        app.Do("click NextButton");
        Assert.False(intro.gameObject.activeSelf);
        Assert.Equal(1f, other.alpha);
        app.Until(() => app.main.apartmentsPage.gameObject.activeSelf, what: "apartments page");
        Assert.Single(app.main.komplexesList.elements);
        Assert.Equal(5, app.main.apartmentsList.elements.Length);
    }

    [Fact]
    public void IntroButtonDotsAndIconFollowThePageAndBackQuitsOnTheFirst()
    {
        var app = new App();
        CustomSlider intro = app.main.intro;
        app.Until(() => intro.gameObject.activeSelf, what: "intro shown");
        CanvasGroup next = app.Get<CanvasGroup>("NextButton");
        IntroIconAnimator icon = app.Get<IntroIconAnimator>("IntroIcon");
        // Icon position at fraction t between its first and last page positions.
        Vector3 Icon(float t) => Vector3.Lerp(icon.minPagePosition, icon.maxPagePosition, t);
        void Page(float index, float nextAlpha, float iconAlpha, Vector3 iconPosition, int dot)
        {
            Assert.Equal(index, intro.pageIndex, 3);
            Assert.Equal(nextAlpha, next.alpha, 3);
            Assert.Equal(iconAlpha, icon.group.alpha, 3);
            Assert.True(Vector3.Distance(iconPosition, icon.transform.localPosition) < 0.1f, "icon at " + icon.transform.localPosition);
            Assert.Equal(Enumerable.Range(0, 3).Select(i => i == dot), intro.dots.Select(d => d.isOn));
        }

        app.Wait(0.2f);
        Page(0, 0, 1, Icon(1 / 3f), 0);
        // A 75 px leftward touch move between two frames gives pageIndex 0.1: NextButton alpha
        // 0.1, icon alpha 0.5, icon at 2/3 of its path and turned 20 degrees.
        EngineHost.SetTouches(new Vector2(600, 667));
        EngineHost.Frame();
        EngineHost.SetTouches(new Vector2(525, 667));
        EngineHost.Frame();
        Page(0.1f, 0.1f, 0.5f, Icon(2 / 3f), 0);
        Assert.Equal(20f, icon.transform.localRotation.eulerAngles.z, 1);
        for (int i = 0; i < 5; i++) EngineHost.Frame();
        // Released after a small drag, the intro springs back to page 0, and the automatic swipe
        // then goes on to page 1.
        EngineHost.SetTouches();
        app.Until(() => intro.pageIndex == 0f, 3, "spring back to page 1");
        app.Until(() => intro.pageIndex == 1f, 5, "automatic swipe to page 2");
        Page(1, 1, 0, icon.maxPagePosition, 1);
        app.Do("click NextButton");
        app.Until(() => intro.pageIndex == 2f, 3, "page 3");
        Page(2, 1, 0, icon.maxPagePosition, 2);

        app.Do("click BackButton");
        app.Until(() => intro.pageIndex == 1f, 3, "back to page 2");
        app.Do("click BackButton");
        app.Until(() => intro.pageIndex == 0f, 3, "back to page 1");
        Page(0, 0, 1, Icon(1 / 3f), 0);
        Assert.False(EngineHost.quit);
        // BackButton steps back one page, and quits on the first page.
        app.Do("click BackButton");
        Assert.True(EngineHost.quit);
    }

    [Fact]
    public void ClipSavesTheComplexWhichTheNextStartOpens()
    {
        var app = new App();
        app.OpenApartments();
        Assert.False(app.main.komplexesList.elements[0].clip.gameObject.activeSelf);
        app.Do("click Clip");
        // The clip saves the complex's id, "_" and its imageId under Main.CLIP.
        Assert.Equal("21_files/k21.png", PlayerPrefs.GetString(Main.CLIP));

        var next = app.Restart();
        // The next start finds the clip and opens the apartments without the intro.
        next.Until(() => next.main.apartmentsPage.gameObject.activeSelf, what: "apartments opened by themselves");
        Assert.True(next.Get<Toggle>("Clip").isOn);
        Assert.Equal(5, next.main.apartmentsList.elements.Length);
        Assert.False(next.main.intro.gameObject.activeSelf);
        // Showing the complexes page marks the clipped complex and shows its clip icon.
        next.Do("call KomplexesPage show");
        Assert.True(next.main.komplexesList.elements[0].isClipOn);
        Assert.True(next.main.komplexesList.elements[0].clip.gameObject.activeSelf);
    }

    [Fact]
    public void ClipToggleOffForgetsAndSetValueDoesNotSave()
    {
        var app = new App();
        app.OpenApartments();
        Toggle clip = app.Get<Toggle>("Clip");
        // setValue only sets the toggle and saves nothing; a click saves the key, and a second
        // click deletes it.
        app.main.clipController.setValue(true);
        Assert.True(clip.isOn);
        Assert.False(PlayerPrefs.HasKey(Main.CLIP));
        app.main.clipController.setValue(false);
        app.Do("click Clip");
        Assert.True(PlayerPrefs.HasKey(Main.CLIP));
        app.Do("click Clip");
        Assert.False(clip.isOn);
        Assert.False(PlayerPrefs.HasKey(Main.CLIP));

        // A clip naming complex 22, which the server does not serve, opens nothing, and the intro
        // shows.
        PlayerPrefs.SetString(Main.CLIP, "22_files/k22.png");
        var next = app.Restart();
        next.Until(() => next.main.dataReaded, what: "data read");
        next.Wait(0.3f);
        Assert.False(next.main.apartmentsPage.gameObject.activeSelf);
        Assert.True(next.main.intro.gameObject.activeSelf);
    }

    [Fact]
    public void SoundToggleMutesAndIsRememberedAcrossStarts()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        Assert.True(app.Get<Toggle>("SoundToggle").isOn);
        Assert.False(app.main.audioSource.mute);
        // This tap lands on SoundToggle and mutes the audio.
        app.Do("tap 675 1277");
        Assert.True(app.main.audioSource.mute);

        // Muting survives the restart both before and after an apartment opens, and unmuting is
        // remembered too.
        var next = app.Restart();
        next.Wait(0.1f);
        Assert.True(next.main.audioSource.mute);
        Assert.False(next.main.soundToggle.isOn);
        next.OpenApartment("Flat 401");
        Assert.True(next.main.audioSource.mute);
        next.Do("click SoundToggle");
        Assert.False(next.main.audioSource.mute);
        Assert.False(next.Restart().main.getSoundMute());
    }
}
