// Jobs 7-10 (JOBS.md): opening an apartment, its plan, the panorama pins, looking around.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class VrTests
{
    /// <summary>
    /// Every panorama check goes through this loader, reached from the app's VR scene: its
    /// material, status, transform, url, error type and progress bar.
    /// </summary>
    static PanoramaLoader Loader(App app) => app.main.vrScene.panoramaLoader;

    /// <summary>
    /// The null-conditional gives null while no texture is set. Tests compare the name with a
    /// source file name such as "pano1.png", or with the cache name when the image came from disk.
    /// </summary>
    static string Texture(App app) => Loader(app).material.mainTexture?.name;

    // Waits until that panorama image is loaded and faded in.
    static void Shown(App app, string id, string image)
    {
        // All four conditions must hold at once: the texture name, a COMPLETE status, a red
        // channel of exactly 1 (the fade-in has ended) and the id of the current panorama data.
        // Because the id is checked too, a pin leading to the same image as an earlier panorama is
        // still told apart.
        app.Until(() => Texture(app) == image && Loader(app).status == PanoramaLoader.LoadingStatus.COMPLETE
            && Loader(app).material.color.r == 1f && app.main.vrScene.panoramaData?.id == id, what: id + " shown");
    }

    /// <summary>
    /// Both the clip identity and isPlaying are required, so an assigned clip that has stopped, or
    /// another clip that is playing, gives false.
    /// </summary>
    static bool Playing(App app, AudioClip clip) => app.main.audioSource.clip == clip && app.main.audioSource.isPlaying;

    /// <summary>
    /// activeSelf reads only the object's own flag, so a page counts as active even if one of its
    /// parents is inactive.
    /// </summary>
    static bool Active(CustomSlider page) => page.gameObject.activeSelf;

    // Waits until that page has fully appeared.
    static void Shows(App app, CustomSlider page)
    {
        app.Until(() => Active(page), what: page.name + " shown");
        // One frame is advanced after activation and before the alpha wait starts.
        EngineHost.Frame();
        app.Until(() => page.GetComponent<CanvasGroup>().alpha == 1f, what: page.name + " faded in");
    }

    // A click on a part (e.g. PlanButton) of the apartment element showing that label.
    static void ClickIn(App app, string label, string part)
    {
        // The label's parent is treated as the apartment element, and the part is looked up among
        // its children by name. The assert fails when Click returns null.
        Assert.NotNull(EngineHost.Click(app.Find(label).transform.parent.FindChild(part).gameObject));
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // The tolerance is 0.01 units in every direction, and the message prints both vectors.
        Assert.True(Vector3.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
    }

    /// <summary>
    /// This is the angle in degrees from an unrotated local pose, so 0 means no turn at all,
    /// whatever the axis.
    /// </summary>
    static float Angle(Transform t) => Quaternion.Angle(Quaternion.identity, t.localRotation);

    // A drag by one finger from the screen's centre, faster and faster, down (-1) or up (1): how far the target
    // goes on that way after the finger lifts.
    static float Glide(App app, RectTransform target, int direction)
    {
        // The 0.6 s pause lets earlier motion settle before the drag starts.
        app.Wait(0.6f);
        // Eleven frames move the finger by 4·i² pixels, so it ends 400 px from the start. Each
        // step is longer than the one before; the last step, from i = 9 to i = 10, is 76 px.
        for (int i = 0; i <= 10; i++)
        {
            EngineHost.SetTouches(new Vector2(375, 667 + direction * 4 * i * i));
            EngineHost.Frame();
        }
        // The position is read while the finger is still down, so the return value counts only the
        // movement after the lift.
        float y = target.anchoredPosition.y;
        EngineHost.SetTouches();
        app.Wait(0.2f);
        // Multiplying by direction makes movement that continues the drag's way positive for
        // either direction.
        return (target.anchoredPosition.y - y) * direction;
    }

    [Fact]
    public void OpeningAnApartmentShowsItsFirstPanoramaWithPinsAndSound()
    {
        var app = new App();
        app.OpenApartment("Flat 401");

        VRSceneController vr = app.main.vrScene;
        Assert.True(Active(app.main.vrui) && !Active(app.main.apartmentsPage));
        Assert.Equal("401", vr.data.id);
        // Both plan controllers, the full plan and the preview, already hold the apartment's two
        // pins as soon as it opens.
        Assert.Equal(2, app.main.planeController.pins.Length);
        Assert.Equal(2, app.main.planeControllerPreview.pins.Length);
        Assert.Equal("pano1.png", Texture(app));
        // A cached image is stored under images/ as the MD5 of its relative path plus ".jpg",
        // whatever its source extension.
        Assert.True(File.Exists(Path.Combine(app.dataPath, "images", Crypto.getMD5("files/pano1.png") + ".jpg")));
        PinController pin = Assert.Single(vr.pins);
        Assert.Equal("files/pano2.png", pin.data.imageId);
        // The pin is parented to the panorama's transform, so it turns together with the panorama.
        Assert.Same(Loader(app).transform, pin.transform.parent);
        Near(new Vector3(0, 0, 3), pin.transform.localPosition);
        Assert.Equal(1f, pin.canvasGroup.alpha);
        app.Until(() => app.main.audioSource.clip?.name == "s1.wav" && app.main.audioSource.isPlaying, what: "apartment's sound");
    }

    [Fact]
    public void ApartmentWithoutPanoramasOrPlanShowsItsMessageAndStaysInTheList()
    {
        var app = new App();
        app.OpenApartments();
        GameObject[] messages = app.main.messages;

        app.Do("click Flat 405");
        // Index 1 of messages is the no-panoramas message and index 2 is the no-plan one, as the
        // assert texts say.
        Assert.True(messages[1].activeSelf, "NoPanoramasMessage");
        app.Do("click Close");
        ClickIn(app, "Flat 405", "PlanButton");
        Assert.True(messages[1].activeSelf, "NoPanoramasMessage from the plan button");
        app.Do("click Close");

        app.Do("click Flat 406");
        Assert.True(messages[2].activeSelf, "NoPlanMessage");
        app.Do("click Close");
        ClickIn(app, "Flat 406", "PlanButton");
        Assert.True(messages[2].activeSelf, "NoPlanMessage from the plan button");

        // After half a second no message 0 has appeared, the list is still shown, and no VR page
        // or scene is running.
        app.Wait(0.5f);
        Assert.False(messages[0].activeSelf);
        Assert.True(Active(app.main.apartmentsPage));
        Assert.False(Active(app.main.vrui) || Active(app.main.vrPlanPreview) || app.main.vrScene.gameObject.activeSelf);
    }

    [Fact]
    public void OfflineTheCachedPanoramaAndSoundAreShownAndAnUncachedOneGoesBack()
    {
        var first = new App();
        first.OpenApartment("Flat 401");
        first.Until(() => Playing(first, first.main.soundLoader.soundClip), what: "sound loaded");

        // The restart keeps the first run's cache but points at an unreachable server, so only
        // files saved by the first run can load.
        var app = first.Restart(App.DeadUrl);
        app.OpenApartment("Flat 401");
        // The texture is named after the cache file, which shows it was read from disk and not
        // fetched from the server.
        Assert.Equal(Crypto.getMD5("files/pano1.png") + ".jpg", Texture(app));
        app.Until(() => app.main.soundLoader.status == SoundLoader.LoadingStatus.COMPLETE
            && Playing(app, app.main.soundLoader.soundClip), what: "cached sound");

        // The pin leads to pano2, which was never cached. The loader fails with an IO error, falls
        // back to its default panorama and returns to the list.
        app.Do("click PinButton");
        app.Until(() => Active(app.main.apartmentsPage) && !Active(app.main.vrui), what: "back to the list");
        Assert.Same(Loader(app).defaultPanorama, Loader(app).material.mainTexture);
        Assert.Equal(PanoramaLoader.ErrorType.IO, Loader(app).errorType);
        Assert.False(app.main.vrScene.gameObject.activeSelf);
    }

    [Fact]
    public void PlanButtonShowsThePlanWithPinsAndAPinOpensItsPanorama()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        app.Do("click PlanButton");
        Shows(app, app.main.vrPlan);
        Assert.False(Active(app.main.vrui));
        app.Until(() => app.Find("Plan").GetComponent<RawImage>().texture?.name == "plan.png", what: "plan image");

        UIPinController[] pins = app.main.planeController.pins;
        Assert.Equal(2, pins.Length);
        // The two pins sit at mirrored plan positions (-140, 70) and (140, -70).
        Near(new Vector3(-140, 70, 0), pins[0].transform.localPosition);
        Near(new Vector3(140, -70, 0), pins[1].transform.localPosition);
        Assert.Equal("Pins", pins[0].transform.parent.name);

        // The second pin clone opens panorama 4012 and closes the plan page.
        app.Do("click PlanPin(Clone)#2");
        Shown(app, "4012", "pano2.png");
        Shows(app, app.main.vrui);
        Assert.False(Active(app.main.vrPlan));
    }

    [Fact]
    public void ApartmentPlanButtonShowsThePlanPreviewWhosePinOpensThatPanorama()
    {
        var app = new App();
        app.OpenApartments();
        ClickIn(app, "Flat 403", "PlanButton");
        Shows(app, app.main.vrPlanPreview);
        app.Until(() => app.Find("Plan").GetComponent<RawImage>().texture?.name == "plan.png", what: "plan image");
        Assert.Equal(2, app.main.planeControllerPreview.pins.Length);
        Near(new Vector3(140, -70, 0), app.main.planeControllerPreview.pins[1].transform.localPosition);

        app.Do("click PlanPin(Clone)#2");
        Shown(app, "4032", "pano2.png");
        Shows(app, app.main.vrui);
        Assert.False(Active(app.main.vrPlanPreview));
        // Opening from the preview also sets the scene's apartment data to the apartment whose
        // button was pressed.
        Assert.Equal("403", app.main.vrScene.data.id);
    }

    [Fact]
    public void PlanZoomsByPinchMovesByDragAndDoubleTapZooms()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        app.Do("click PlanButton");
        Shows(app, app.main.vrPlan);
        Transform plan = app.Find("Plan").transform;
        var rect = (RectTransform)plan;

        // The fingers start 150 px apart and end 450 px apart, three times the distance. The test
        // asks only for a scale above 2.5, which leaves room for easing.
        app.Do("drag 300 667 150 667 450 667 600 667", "wait 0.3");
        Assert.True(plan.localScale.x > 2.5f, "pinch: scale " + plan.localScale.x);

        float y = rect.anchoredPosition.y;
        app.Do("drag 375 700 375 500");
        // A 200 px screen drag must move the plan by more than 100 units in anchored y.
        Assert.True(rect.anchoredPosition.y < y - 100, "drag: y " + y + " -> " + rect.anchoredPosition.y);
        Assert.True(Glide(app, rect, -1) > 4f, "glides on after the drag");
        MoveController move = app.Get<MoveController>("PlanViewport");
        // Clearing blockGroup checks that gliding still works without it.
        move.blockGroup = null;
        Assert.True(Glide(app, rect, 1) > 4f, "glides on without the optional block group");

        // The plan is zoomed in from the pinch, so a double tap brings it back to scale 1.
        app.Do("tap 375 667", "tap 375 667");
        app.Until(() => plan.localScale.x == 1f, what: "double tap zooms back");

        // Each 0.6 s wait keeps the next pair of taps separate from the previous one.
        app.Wait(0.6f);
        app.Do("tap 375 667", "tap 375 667");
        // Starting from scale 1, a double tap zooms to exactly 2 within the 3 s limit.
        app.Until(() => plan.localScale.x == 2f, 3f, "double tap zooms in");
        app.Wait(0.6f);
        app.Do("tap 375 667", "tap 375 667");
        app.Until(() => plan.localScale.x == 1f, 3f, "double tap zooms back");

        // Turned slightly clockwise by two fingers, the plan keeps that angle within the default limits.
        move.canRotate = true;
        // The line between the fingers turns by about atan(20/150) ≈ 7.6°, which lies inside the
        // -20° to -2° range checked below.
        app.Do("drag 300 667 300 677 450 667 450 657", "wait 0.3");
        Assert.InRange(Mathf.DeltaAngle(0f, plan.localRotation.eulerAngles.z), -20f, -2f);
    }

    [Fact]
    public void PanoramaPinLoadsItsPanoramaWithNewPinsAndSound()
    {
        var app = new App();
        app.OpenApartment("Flat 403");
        // Flat 403's first panorama has its own sound, s2.wav.
        app.Until(() => app.main.audioSource.clip?.name == "s2.wav" && app.main.audioSource.isPlaying, what: "panorama's sound");

        app.Do("click PinButton");
        Shown(app, "4032", "pano2.png");
        PinController pin = Assert.Single(app.main.vrScene.pins);
        Assert.Equal("files/pano1.png", pin.data.imageId);
        // The return pin sits at (0, 0, -3), opposite the first panorama's pin at (0, 0, 3).
        Near(new Vector3(0, 0, -3), pin.transform.localPosition);
        // Panorama 4032 has no sound of its own, so the loader's default clip plays.
        app.Until(() => Playing(app, app.main.soundLoader.defaultSoundClip), what: "default sound");
    }

    [Fact]
    public void PresentationPanoramasUseTheBlankDummyAndLoadTheirScene()
    {
        var app = new App();
        string dummy = Path.Combine(app.dataPath, "images", "dummy.png");
        // The blank dummy image must be saved before a presentation apartment opens, because its
        // panoramas use it as their url.
        app.Until(() => File.Exists(dummy), what: "dummy.png saved");

        app.OpenApartment("Flat 392");
        Assert.Equal("dummy.png", Loader(app).url);
        Assert.Equal("dummy.png", Texture(app));
        // Each presentation panorama loads a scene named after the apartment id and the panorama
        // id.
        app.Until(() => SceneManager.GetActiveScene().name == "392 2840", what: "scene 392 2840");

        app.Do("click PinButton");
        app.Until(() => SceneManager.GetActiveScene().name == "392 2962", what: "scene 392 2962");
        Assert.Equal("2962", app.main.vrScene.panoramaData.id);
        Assert.Equal("dummy.png", Texture(app));

        app.Do("click BackButton");
        Shows(app, app.main.apartmentsPage);
        ClickIn(app, "Flat 392", "PlanButton");
        Shows(app, app.main.vrPlanPreview);
        app.Do("click PlanPin(Clone)");
        Shown(app, "2840", "dummy.png");
        Shows(app, app.main.vrui);
    }

    [Fact]
    public void DraggingTurnsThePanoramaWithinTheVerticalRange()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        Transform pano = Loader(app).transform;
        // Without a gyroscope the toggle is off and cannot be used, and the gyro camera stays
        // disabled.
        Assert.False(app.main.gyroToggle.isOn || app.main.gyroToggle.interactable);
        Assert.False(app.main.vrScene.vrCamera.enabled);

        app.Do("drag 300 667 500 667", "wait 0.3");
        // A 200 px horizontal drag turns the panorama by more than 15° while keeping it level
        // (up.y > 0.99).
        Assert.True(Angle(pano) > 15f, "turned " + Angle(pano));
        Assert.True(pano.up.y > 0.99f);

        // up.y is the cosine of the tilt, so a limit of 60° gives 0.5. The extra 0.01 allows for
        // rounding, accepting tilts up to about 60.7°.
        float min = Mathf.Cos(60f * Mathf.Deg2Rad) - 0.01f;
        // A full-height drag of 1100 px would go past the limit, so the panorama must stop at it
        // while still being turned more than 40°.
        app.Do("drag 560 150 560 1250", "wait 0.3");
        Assert.True(pano.up.y >= min && Angle(pano) > 40f, "up " + pano.up);
        app.Do("drag 560 1250 560 150", "drag 560 1250 560 150", "wait 0.3");
        Assert.True(pano.up.y >= min && Angle(pano) > 40f, "down " + pano.up);
    }

    [Fact]
    public void GyroMovesTheCameraAndItsToggleSwitchesToTouchAndBackRemembered()
    {
        var app = new App(gyro: true);
        app.OpenApartment("Flat 401");
        VRSceneController vr = app.main.vrScene;
        Toggle toggle = app.main.gyroToggle;
        Transform cam = vr.vrCameraTransform, pano = Loader(app).transform;
        Assert.True(toggle.isOn && toggle.interactable && vr.vrCamera.enabled && !vr.fingerController.enabled);

        app.Do("tilt 30 40 0", "wait 0.1");
        Quaternion a = Quaternion.Euler(30, 40, 0);
        // The expected rotation is the tilt attitude with z and w negated, and must match within
        // 0.5°.
        Assert.True(Quaternion.Angle(new Quaternion(a.x, a.y, -a.z, -a.w), cam.localRotation) < 0.5f);

        app.Do("click GyroToggle");
        // Right after switching, the camera still keeps the gyro angle, then eases back to
        // identity within 3 s.
        Assert.True(!vr.vrCamera.enabled && vr.fingerController.enabled && Angle(cam) > 5f);
        Assert.Equal(0, PlayerPrefs.GetInt("GYRO"));
        app.Until(() => Angle(cam) < 0.01f, 3, "camera eased back");

        app.Do("drag 300 667 500 667", "wait 0.3");
        Assert.True(Angle(pano) > 15f);
        app.Do("click GyroToggle");
        // Going back to gyro leaves the panorama turned by the finger drag, then eases it back to
        // rest.
        Assert.True(vr.vrCamera.enabled && !vr.fingerController.enabled && Angle(pano) > 5f);
        Assert.Equal(1, PlayerPrefs.GetInt("GYRO"));
        app.Until(() => Angle(pano) < 0.01f, 3, "panorama eased back");

        app.Do("click GyroToggle");
        // The third click stores GYRO off, and after the restart the app starts in touch mode even
        // though a gyroscope is present.
        app = app.Restart(gyro: true);
        app.OpenApartment("Flat 401");
        Assert.True(!app.main.gyroToggle.isOn && app.main.gyroToggle.interactable);
        Assert.True(!app.main.vrScene.vrCamera.enabled && app.main.vrScene.fingerController.enabled);
    }

    [Fact]
    public void VRModeTurnsOnBothEyesTakesATapAsAClickOfTheGazeOrTheButtonAndExitTurnsThemOff()
    {
        var app = new App();
        app.OpenApartment("Flat 401");
        VRSceneController vr = app.main.vrScene;

        app.Do("click VRButton");
        Shows(app, app.main.vrui2);
        Assert.True(vr.leftCamera.activeSelf && vr.rightCamera.activeSelf && vr.vrInputModule.enabled && !vr.standaloneInputModule.enabled);
        // The first group to ignore stops blocking raycasts while VR mode is on.
        Assert.False(vr.groupToIgnore[0].blocksRaycasts);
        // In VR mode the loader reports progress on the VR progress bar.
        Assert.Same(vr.panoramaProgressBarVR, Loader(app).progressBar);

        // This tap is taken as a click of whatever the gaze points at, here the pin, which opens
        // panorama 4012 and stays in VR mode.
        app.Do("tap 600 200");
        Shown(app, "4012", "pano2.png");
        Assert.True(Active(app.main.vrui2));

        // A tap at this bottom-left point acts as a click on the exit button and returns to the
        // normal UI.
        app.Do("tap 85 1277");
        Shows(app, app.main.vrui);
        Assert.True(!vr.leftCamera.activeSelf && !vr.rightCamera.activeSelf && !vr.vrInputModule.enabled && vr.standaloneInputModule.enabled);
        Assert.True(vr.groupToIgnore[0].blocksRaycasts);
    }
}
