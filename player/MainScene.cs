// The main scene, built in code: its objects, their inspector fields and the events the scene wires
// (see SCENE.md). Screen 750 x 1334; the Canvas sits at the screen's centre, so positions are from there.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class MainScene
{
    /// <summary>
    /// Build runs after EngineHost.BeginScene and before EngineHost.LoadScene, so every object of
    /// the scene is created between those two calls; Build alone makes the same objects without
    /// them.
    /// </summary>
    public static Main Load()
    {
        EngineHost.BeginScene();
        Main main = Build();
        EngineHost.LoadScene();
        return main;
    }

    // The folder that holds src/ (found upwards from the program's folder).
    public static string RepoRoot
    {
        // Checks the program's folder, then each parent in turn, for src/Assembly-CSharp.csproj.
        // From repo/player/bin/Debug it tries Debug, bin, player and then repo, and returns repo's
        // full path if repo/src holds the project; past the filesystem root it gives null.
        get
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj"))) return d.FullName;
            }
            return null;
        }
    }

    public static Main Build()
    {
        // A path set beforehand is kept. Otherwise it comes from RepoRoot; when RepoRoot is null,
        // Path.Combine throws ArgumentNullException.
        if (string.IsNullOrEmpty(EngineHost.streamingAssetsPath))
            EngineHost.streamingAssetsPath = Path.Combine(RepoRoot, "src", "Assets", "StreamingAssets");

        // Main
        var mainGo = new GameObject("Main");
        var main = mainGo.AddComponent<Main>();
        main.audioSource = mainGo.AddComponent<AudioSource>();
        main.soundLoader = mainGo.AddComponent<SoundLoader>();
        // The sound loader plays through the same AudioSource that main holds.
        main.soundLoader.audioSource = main.audioSource;
        // 44100 samples at 44100 Hz make one second, in one channel, not streamed.
        main.soundLoader.defaultSoundClip = AudioClip.Create("default", 44100, 1, 44100, false);
        mainGo.AddComponent<ScreenCapture>();
        var fps = mainGo.AddComponent<FPSController>();
        main.internetActivity = Color.white;
        main.noInternetActivity = new Color(1f, 0.3f, 0.3f, 1f);

        // EventSystem
        var esGo = new GameObject("EventSystem");
        esGo.AddComponent<EventSystem>();
        // Both input modules sit on one EventSystem. The VR one starts disabled, so the standalone
        // module takes input until they are switched; vrScene gets references to both below.
        var standalone = esGo.AddComponent<StandaloneInputModule>();
        var vrInput = esGo.AddComponent<VRInputModule>();
        vrInput.enabled = false;

        // VRScene (under the UI: the Canvas is drawn over it)
        var vrGo = new GameObject("VRScene");
        var vrScene = main.vrScene = vrGo.AddComponent<VRSceneController>();
        vrScene.fixCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        vrScene.vrInputModule = vrInput;
        vrScene.standaloneInputModule = standalone;
        // The three cameras are children of VRCamera, so they turn with the rotation that
        // VRCamera.Update writes from the gyroscope.
        Transform rig = Plain("CameraRig", vrGo.transform);
        Transform vrCam = Plain("VRCamera", rig);
        vrScene.vrCamera = vrCam.gameObject.AddComponent<VRCamera>();
        vrScene.vrCameraTransform = vrCam;
        vrScene.leftCamera = Plain("LeftCamera", vrCam, typeof(Camera)).gameObject;
        vrScene.rightCamera = Plain("RightCamera", vrCam, typeof(Camera)).gameObject;
        vrScene.dummyCamera = Plain("DummyCamera", vrCam, typeof(Camera)).gameObject;
        // Only the dummy camera stays active at start.
        vrScene.leftCamera.SetActive(false);
        vrScene.rightCamera.SetActive(false);
        Transform pano = Plain("Panorama", vrGo.transform);
        var loader = vrScene.panoramaLoader = pano.gameObject.AddComponent<PanoramaLoader>();
        loader.material = new Material(Shader.Find("Unlit/Texture"));
        loader.vrScene = vrScene;
        loader.soundLoader = main.soundLoader;
        // An empty 2048 x 1024 texture, a 2:1 shape, is given as defaultPanorama.
        loader.defaultPanorama = new Texture2D(2048, 1024) { name = "defaultPanorama" };
        vrScene.fingerController = pano.gameObject.AddComponent<FingerEulerController>();
        // VRMessages has its own Canvas, so the VR scene's messages are drawn apart from the main
        // Canvas and go inactive with vrGo.
        RectTransform vrMessages = Ui("VRMessages", vrGo.transform, 750, 1334, 375, 667);
        vrMessages.gameObject.AddComponent<Canvas>();
        vrScene.messages = Messages(vrMessages);
        // The whole VR branch starts inactive, so Awake on its components waits until it is first
        // activated.
        vrGo.SetActive(false);

        // Canvas: status first (drawn under the pages), then the pages, messages and fade on top
        RectTransform canvas = Ui("Canvas", null, 750, 1334, 375, 667);
        canvas.gameObject.AddComponent<Canvas>();
        // Positions are centres: Debug, 360 wide at x -195, reaches from -375, the screen's left
        // edge, to -15; 140 high at y -590, it spans -660 to -520, just above the bottom at -667.
        main.debugText = TextObj("Debug", canvas, "", 360, 140, -195, -590);
        fps.fpsText = TextObj("FPS", canvas, "", 150, 40, 290, -645);
        main.noInternetImages = new[] { Img("NoInternet", canvas, 40, 40, 345, -600) };

        // The intro is made with Slider and keeps taking swipes; the five pages come from Page,
        // which sets ignoreInput and deactivates them.
        var intro = main.intro = Slider("Intro", canvas);
        var kPage = main.komplexesPage = Page("KomplexesPage", canvas);
        var aPage = main.apartmentsPage = Page("ApartmentsPage", canvas);
        var vrui = main.vrui = Page("VRUI", canvas);
        var vrui2 = main.vrui2 = Page("VRUI2", canvas);
        var vrPlan = main.vrPlan = Page("VRPlan", canvas);
        var vrPlanPreview = main.vrPlanPreview = Page("VRPlanPreview", canvas);
        main.messages = Messages(canvas);
        // The activity indicator is a centred 100 x 100 image and starts hidden.
        main.activitiIndicator = Img("ActivityIndicator", canvas, 100, 100).gameObject;
        main.activitiIndicator.SetActive(false);
        // The fade panel starts invisible in two ways, alpha 0 on its CanvasGroup and its object
        // inactive, while the FadeController's object stays active.
        var fade = Ui("Fade", canvas, 750, 1334).gameObject.AddComponent<FadeController>();
        Image fadePanel = Img("FadePanel", fade.transform, 750, 1334);
        fadePanel.color = Color.black;
        fade.panel = fadePanel.gameObject.AddComponent<CanvasGroup>();
        fade.panel.alpha = 0;
        fadePanel.gameObject.SetActive(false);

        // Prefabs (an inactive root: not part of the screen)
        RectTransform prefabs = Ui("Prefabs", null, 750, 1334, 375, 667);
        prefabs.gameObject.SetActive(false);

        // List elements are placed from the top of their list's content.
        Image ke = Img("KomplexElement", prefabs, 750, 500, 0, -250);
        ke.gameObject.AddComponent<Button>();
        var kel = ke.gameObject.AddComponent<ListKomplexDataElement>();
        kel.imageLoader = Picture(ke.transform);
        kel.label = TextObj("Label", ke.transform, "", 500, 40, -100, -100);
        kel.label2 = TextObj("Label2", ke.transform, "", 500, 40, -100, -140);
        kel.adres = TextObj("Adres", ke.transform, "", 500, 40, -100, -180);
        kel.year = TextObj("Year", ke.transform, "", 150, 40, 280, -100);
        kel.clip = Img("Clip", ke.transform, 40, 40, 330, 200);

        Image ae = Img("ApartmentElement", prefabs, 750, 500, 0, -250);
        ae.gameObject.AddComponent<Button>();
        var ael = ae.gameObject.AddComponent<ListApartmentDataElement>();
        ael.imageLoader = Picture(ae.transform);
        ael.label = TextObj("Label", ae.transform, "", 400, 40, -150, -100);
        ael.section = TextObj("Section", ae.transform, "", 400, 40, -150, -140);
        ael.style = TextObj("Style", ae.transform, "", 400, 40, -150, -180);
        ael.area = TextObj("Area", ae.transform, "", 200, 40, 250, -100);
        ael.floor = TextObj("Floor", ae.transform, "", 400, 40, 150, -140);
        // PlanButton gets no click listener here, as Btn is called without actions.
        ael.planeButton = Btn("PlanButton", ae.transform, "План", 150, 60, 280, -200);

        // The label is an empty string, not null, so ToggleObj still makes a Text child and
        // returns it in seLabel.
        Toggle se = ToggleObj("SectionElement", prefabs, "", 100, 60, 0, 0, out Text seLabel);
        se.isOn = true;
        var sel = se.gameObject.AddComponent<SectionElement>();
        sel.toggle = se;
        sel.label = seLabel;

        // One pin prefab serves both plan pages built by Plan at the end.
        Image planPin = Img("PlanPin", prefabs, 60, 60);
        var upc = planPin.gameObject.AddComponent<UIPinController>();
        upc.pinButton = planPin.gameObject.AddComponent<Button>();
        upc.canvasGroup = planPin.gameObject.AddComponent<CanvasGroup>();

        // A world-space canvas seen by the VR scene's camera: 100 units make 0.5 at the pins' distance of 3.
        RectTransform panoPin = Ui("PanoramaPin", prefabs, 100, 100);
        panoPin.localScale = Vector3.one * 0.005f;
        var pc = panoPin.gameObject.AddComponent<PinController>();
        // With worldCamera set, VRInputModule.handlerAt treats a hit on a pin from this prefab as
        // world, not screen UI, so in VR mode a tap reaches it only through the gaze at the
        // screen's centre.
        var panoPinCanvas = panoPin.gameObject.AddComponent<Canvas>();
        panoPinCanvas.renderMode = RenderMode.WorldSpace;
        panoPinCanvas.worldCamera = vrScene.dummyCamera.GetComponent<Camera>();
        pc.canvasGroup = panoPin.gameObject.AddComponent<CanvasGroup>();
        Image pinButton = Img("PinButton", panoPin, 100, 100);
        pc.pinButton = pinButton.gameObject.AddComponent<Button>();
        // The 10-high bar at y -60 spans -65 to -55, just below the 100-high button's edge at -50;
        // fillAmount 0 starts it empty.
        pc.progressBar = Img("PinProgress", panoPin, 100, 10, 0, -60);
        pc.progressBar.fillAmount = 0;
        vrScene.pinPrefab = pc;

        // Intro: three pages swiped by touch; inactive at start (Main.displayClipState shows it)
        intro.ignoreInput = false;
        // Slider hooked OnEndHide to showNextSlider, so the end of the intro's hide leads to that
        // call with kPage as nextSlider.
        intro.nextSlider = kPage;
        string[] introTexts = { "Квартиры в 360°", "Выберите квартиру", "Осмотритесь вокруг" };
        intro.pages = new RectTransform[3];
        for (int i = 0; i < 3; i++)
        {
            // Page i sits at x = i * 750: 0, 750 and 1500 lay them side by side, and only the
            // first is on the 750-wide screen.
            intro.pages[i] = Ui("IntroPage" + (i + 1), intro.transform, 750, 1334, i * 750, 0);
            TextObj("Text", intro.pages[i], introTexts[i], 600, 200, 0, -100);
        }
        // The icon's starting position (0, 250) equals minPagePosition.
        Image icon = Img("IntroIcon", intro.transform, 200, 200, 0, 250);
        var iconAnimator = icon.gameObject.AddComponent<IntroIconAnimator>();
        iconAnimator.group = icon.gameObject.AddComponent<CanvasGroup>();
        iconAnimator.slider = intro;
        iconAnimator.minPagePosition = new Vector3(0, 250, 0);
        iconAnimator.maxPagePosition = new Vector3(-250, 450, 0);
        iconAnimator.maxPageAngle = 30;
        intro.dots = new Toggle[3];
        // Dots at x -60, 0 and 60, 40 wide with 20 between; with a null label they get no Text.
        for (int i = 0; i < 3; i++) intro.dots[i] = ToggleObj("Dot" + (i + 1), intro.transform, null, 40, 40, -60 + 60 * i, -420, out _);
        Btn("BackButton", intro.transform, "Назад", 200, 80, -250, -520, intro.previewPageOrExit);
        Button nextButton = Btn("NextButton", intro.transform, "Далее", 200, 80, 250, -520, intro.ClickNextButton);
        // The CanvasGroup added to the next button is the one NextButtonFadeController gets.
        intro.gameObject.AddComponent<NextButtonFadeController>().buttonGroup = nextButton.gameObject.AddComponent<CanvasGroup>();
        intro.gameObject.SetActive(false);

        // Complexes
        RectTransform kBody = kPage.pages[0];
        var k = ListParts("Komplexes", kBody, 1000);
        var kList = main.komplexesList = k.content.gameObject.AddComponent<ListKomplexDataController>();
        kList.elementPrefab = kel;
        // Chained assignments: content and rectTransform are the same object, as are
        // displayViewport and clearViewport.
        kList.content = kList.rectTransform = k.content;
        kList.displayViewport = kList.clearViewport = k.viewport;
        kList.fadeGroup = k.group;
        kList.nothingObject = k.nothing;
        kList.reloadingIcon = k.reload;
        // updateReloading runs on each OnScroll of the viewport's ScrollController,
        // performInitializing whenever kPage raises OnStartShow.
        k.scroll.OnScroll.AddListener(kList.updateReloading);
        kPage.OnStartShow.AddListener(kList.performInitializing);
        // The search box, 70 high at y 590, spans 555 to 625, above the list's top at 500.
        Image search = Img("Search", kBody, 650, 70, 0, 590);
        var input = search.gameObject.AddComponent<InputField>();
        search.gameObject.AddComponent<SearchKomplexController>().inputField = input;

        // Apartments: the list, then the filters above it
        RectTransform aBody = aPage.pages[0];
        // 600 high, the list spans 300 to -300, leaving the band above for the header at 620,
        // rooms at 530, sections at 440 and floors at 350.
        var a = ListParts("Apartments", aBody, 600);
        var aList = main.apartmentsList = a.content.gameObject.AddComponent<ListApartmentDataController>();
        aList.elementPrefab = ael;
        aList.content = aList.rectTransform = a.content;
        aList.displayViewport = aList.clearViewport = a.viewport;
        aList.fadeGroup = a.group;
        aList.nothingObject = a.nothing;
        aList.reloadingIcon = a.reload;
        a.scroll.OnScroll.AddListener(aList.updateReloading);
        aPage.OnStartShow.AddListener(aList.performInitializing);
        aList.headerLabel = TextObj("Header", aBody, "", 600, 60, -60, 620);
        // ClipController's Awake looks up the Toggle that ToggleObj already added; as aPage is
        // inactive, that Awake waits until aPage becomes active.
        Toggle clip = ToggleObj("Clip", aBody, null, 60, 60, 330, 620, out _);
        main.clipController = clip.gameObject.AddComponent<ClipController>();
        aList.roomToggles = new Toggle[5];
        for (int i = 0; i < 5; i++)
        {
            // Labels 1 to 4 and 5+, at x -260, -130, 0, 130 and 260: 110 wide with 20 between.
            Toggle room = aList.roomToggles[i] = ToggleObj("Rooms" + (i + 1), aBody, i < 4 ? (i + 1).ToString() : "5+", 110, 60, -260 + 130 * i, 530, out Text roomLabel);
            // All start on; any change calls applyFilterLater, and the new value is not passed on.
            room.isOn = true;
            var colors = room.gameObject.AddComponent<ToggleColors>();
            colors.toggle = room;
            colors.label = roomLabel;
            room.onValueChanged.AddListener(value => aList.applyFilterLater());
        }
        // The label, 150 wide at -290, spans -365 to -215; the 560-wide SectionList at 85 spans
        // -195 to 365, leaving 20 between.
        RectTransform sections = Ui("Sections", aBody, 750, 80, 0, 440);
        var sc = main.sectionController = sections.gameObject.AddComponent<SectionController>();
        sc.fadeGroup = sections.gameObject.AddComponent<CanvasGroup>();
        sc.labelObject = TextObj("SectionsLabel", sections, "Секции", 150, 40, -290, 0).gameObject;
        sc.collectionContainer = Ui("SectionList", sections, 560, 80, 85, 0).gameObject.AddComponent<CollectionLayout>();
        sc.elementPrefab = sel;
        RectTransform floors = Ui("Floors", aBody, 560, 60, 0, 350);
        var fc = main.floorsController = floors.gameObject.AddComponent<FloorsController>();
        // The 280-wide sliders at -140 and 140 fill the 560-wide strip; the 80-wide labels at -330
        // and 330 lie just outside it.
        fc.minSlider = SliderObj("MinFloor", floors, 280, 40, -140);
        fc.maxSlider = SliderObj("MaxFloor", floors, 280, 40, 140);
        fc.minLabel = TextObj("MinLabel", floors, "", 80, 40, -330, 0);
        fc.maxLabel = TextObj("MaxLabel", floors, "", 80, 40, 330, 0);
        // Listeners run in the order given: rooms filter, then sections, then floors are reset.
        Btn("ResetFilters", aBody, "Сбросить фильтры", 300, 70, 0, -600,
            () => aList.resetRoomsFilter(true), () => sc.reset(), () => fc.reset());

        // VR page (touch mode)
        RectTransform vBody = vrui.pages[0];
        // Touch mode passes false to vrScene.show; the VR-mode page below passes true.
        vrui.OnStartShow.AddListener(() => vrScene.show(false));
        // A fully transparent Image draws nothing but still takes UI raycasts, so this full-screen
        // layer still receives pointer events.
        Image touchArea = Img("TouchArea", vBody, 750, 1334);
        touchArea.color = new Color(1, 1, 1, 0);
        touchArea.gameObject.AddComponent<PinRaycaster>();
        // In order: hide the VR scene, choose aPage as next, hide this page; showNextSlider,
        // hooked in Slider, runs when the hide ends.
        Button vrBack = Btn("BackButton", vBody, "Назад", 140, 80, -290, 610,
            vrScene.hide, () => vrui.setNextSlider(aPage), vrui.hide);
        // The back button also carries the ButtonEvent that loader.errorButtonEvent refers to.
        loader.errorButtonEvent = vrBack.gameObject.AddComponent<ButtonEvent>();
        Btn("PlanButton", vBody, "План", 140, 80, -120, 610, () => vrui.setNextSlider(vrPlan), vrui.hide);
        Btn("VRButton", vBody, "VR", 140, 80, 50, 610, () => vrui.setNextSlider(vrui2), vrui.hide);
        // Through ToggleEvents, selecting the sound toggle unmutes and deselecting mutes.
        Toggle soundToggle = main.soundToggle = ToggleObj("SoundToggle", vBody, null, 80, 80, 300, 610, out _);
        var soundEvents = soundToggle.gameObject.AddComponent<ToggleEvents>();
        soundEvents.OnSelected.AddListener(() => main.setSoundMute(false));
        soundEvents.OnDeSelected.AddListener(() => main.setSoundMute(true));
        main.gyroToggle = ToggleObj("GyroToggle", vBody, null, 80, 80, 300, 510, out _);
        // The gyro toggle's ToggleEvents gets no listeners here.
        main.gyroToggle.gameObject.AddComponent<ToggleEvents>();
        // One Image is both the loader's progress bar and the VR scene's touch-mode bar.
        loader.progressBar = vrScene.panoramaProgressBar = Progress("Progress", "ProgressBar", vBody);
        // vrui has a CanvasGroup because Slider adds one to every page.
        vrScene.groupToIgnore = new[] { vrui.GetComponent<CanvasGroup>() };

        // VR page (VR mode)
        vrui2.OnStartShow.AddListener(() => vrScene.show(true));
        Btn("ExitVRButton", vrui2.pages[0], "Выход", 140, 80, -290, 610, () => vrui2.setNextSlider(vrui), vrui2.hide);
        vrScene.panoramaProgressBarVR = Progress("ProgressVR", "ProgressBarVR", vrui2.pages[0]);

        // Plans
        main.planeController = Plan(vrPlan, upc, out ImageLoader planLoader);
        main.planLoader = planLoader;
        vrPlan.OnStartShow.AddListener(() => planLoader.loadImage());
        Btn("BackButton", vrPlan.pages[0], "Назад", 140, 80, -290, 610, () => vrPlan.setNextSlider(vrui), vrPlan.hide);
        main.planeControllerPreview = Plan(vrPlanPreview, upc, out ImageLoader previewLoader);
        // Only the preview controller is given its page.
        main.planeControllerPreview.page = vrPlanPreview;
        vrPlanPreview.OnStartShow.AddListener(() => previewLoader.loadImage());
        // The preview's back button only hides it and sets no next page.
        Btn("BackButton", vrPlanPreview.pages[0], "Назад", 140, 80, -290, 610, vrPlanPreview.hide);
        return main;
    }

    // A UI object (RectTransform) of that size at (x, y) from its parent's centre.
    static RectTransform Ui(string name, Transform parent, float w, float h, float x = 0, float y = 0)
    {
        // Passing typeof(RectTransform) makes the transform a RectTransform, so the cast holds;
        // SetParent with false leaves local values alone, and a null parent leaves a root object.
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        if (parent != null) rt.SetParent(parent, false);
        // With the default anchors, both at the parent's centre, sizeDelta is the full size and
        // anchoredPosition the pivot's offset from that centre.
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    static Transform Plain(string name, Transform parent, params Type[] components)
    {
        // Components given by type are added as the object is made.
        Transform t = new GameObject(name, components).transform;
        t.SetParent(parent, false);
        return t;
    }

    static Text TextObj(string name, Transform parent, string text, float w, float h, float x = 0, float y = 0)
    {
        var t = Ui(name, parent, w, h, x, y).gameObject.AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Image Img(string name, Transform parent, float w, float h, float x = 0, float y = 0)
    {
        return Ui(name, parent, w, h, x, y).gameObject.AddComponent<Image>();
    }

    static Button Btn(string name, Transform parent, string label, float w, float h, float x, float y, params UnityAction[] onClick)
    {
        Image img = Img(name, parent, w, h, x, y);
        var b = img.gameObject.AddComponent<Button>();
        // A null label makes no Text child; the Text fills the whole button.
        if (label != null) TextObj("Text", img.transform, label, w, h);
        // Listeners are added in argument order; no arguments leaves the button with none.
        foreach (UnityAction call in onClick) b.onClick.AddListener(call);
        return b;
    }

    static Toggle ToggleObj(string name, Transform parent, string label, float w, float h, float x, float y, out Text text)
    {
        Image img = Img(name, parent, w, h, x, y);
        var t = img.gameObject.AddComponent<Toggle>();
        text = label == null ? null : TextObj("Label", img.transform, label, w, h);
        return t;
    }

    static Slider SliderObj(string name, Transform parent, float w, float h, float x)
    {
        // Sliders always sit at y 0 of their parent.
        return Img(name, parent, w, h, x, 0).gameObject.AddComponent<Slider>();
    }

    // A CustomSlider with its CanvasGroup; its width and hit area are its own rect.
    static CustomSlider Slider(string name, Transform parent)
    {
        RectTransform rt = Ui(name, parent, 750, 1334);
        rt.gameObject.AddComponent<CanvasGroup>();
        var s = rt.gameObject.AddComponent<CustomSlider>();
        s.widthPageObject = s.hitTestObject = rt;
        // When any slider made here ends hiding it calls its own showNextSlider; the page chaining
        // in Build relies on this hook.
        s.OnEndHide.AddListener(s.showNextSlider);
        return s;
    }

    // A page: inactive, not swiped (no exit page), one page child ("Page") holding its content.
    static CustomSlider Page(string name, Transform parent)
    {
        CustomSlider s = Slider(name, parent);
        s.ignoreInput = true;
        s.useExitPage = false;
        s.pages = new[] { Ui("Page", s.transform, 750, 1334) };
        s.gameObject.SetActive(false);
        return s;
    }

    static GameObject[] Messages(Transform parent)
    {
        // Main and the VR scene each get three separate objects in this order: NoDataMessage,
        // NoPanoramasMessage, NoPlanMessage.
        return new[]
        {
            Message("NoDataMessage", parent, "Нет данных"),
            Message("NoPanoramasMessage", parent, "Нет панорам"),
            Message("NoPlanMessage", parent, "Нет плана"),
        };
    }

    static GameObject Message(string name, Transform parent, string text)
    {
        Text t = TextObj(name, parent, text, 600, 300);
        // Close calls off on the message's own SimpleBehaviour; the message starts inactive.
        var sb = t.gameObject.AddComponent<SimpleBehaviour>();
        Btn("Close", t.transform, "Закрыть", 200, 80, 0, -100, sb.off);
        t.gameObject.SetActive(false);
        return t.gameObject;
    }

    // A progress holder (inactive) with its bar and the sound bar (both hidden, empty); returns the bar.
    static Image Progress(string name, string barName, Transform parent)
    {
        // Holder 50 high at y -600; the bar at y 10 spans 0 to 20 and the sound bar at -15 spans
        // -25 to -5, both inside it.
        RectTransform holder = Ui(name, parent, 500, 50, 0, -600);
        Image bar = Img(barName, holder, 500, 20, 0, 10);
        Image soundBar = Img("soundprogressbar", holder, 500, 20, 0, -15);
        foreach (Image i in new[] { bar, soundBar })
        {
            i.fillAmount = 0;
            i.enabled = false;
        }
        holder.gameObject.SetActive(false);
        // Only the main bar is returned; the sound bar is reachable as the holder's child named
        // soundprogressbar.
        return bar;
    }

    // A list element's picture: RawImage + ImageLoader, with Progress/ProgressImage.
    static ImageLoader Picture(Transform parent)
    {
        // The picture is 300 high, centred 75 up, with a centred 300 x 20 progress strip that
        // starts inactive and empty.
        RectTransform rt = Ui("Image", parent, 750, 300, 0, 75);
        var l = rt.gameObject.AddComponent<ImageLoader>();
        l.target = rt.gameObject.AddComponent<RawImage>();
        rt.gameObject.AddComponent<AspectRatioFitter>();
        RectTransform progress = Ui("Progress", rt, 300, 20);
        l.progressImage = Img("ProgressImage", progress, 300, 20);
        l.progressImage.fillAmount = 0;
        l.progressImage.enabled = false;
        progress.gameObject.SetActive(false);
        return l;
    }

    static (RectTransform viewport, RectTransform content, CanvasGroup group, RectTransform reload, CanvasGroup nothing, ScrollController scroll)
        ListParts(string prefix, Transform body, float height)
    {
        // As Unity's scroll view: the viewport fills it; the view, the viewport and the content have their pivots at the top.
        RectTransform view = Ui(prefix + "ScrollView", body, 750, height, 0, height / 2);
        RectTransform viewport = Ui(prefix + "Viewport", view, 750, height);
        var scroll = viewport.gameObject.AddComponent<ScrollController>();
        // The content starts 2000 high, whatever the view height.
        RectTransform content = Ui(prefix + "Content", viewport, 750, 2000);
        foreach (RectTransform rt in new[] { view, viewport, content }) rt.pivot = new Vector2(0.5f, 1f);
        var group = content.gameObject.AddComponent<CanvasGroup>();
        scroll.target = content;
        scroll.viewport = scroll.hitArea = viewport;
        scroll.blockGroup = group;
        Image bar = Img("Scrollbar", viewport, 20, height, 365, -height / 2);
        scroll.scrollBar = bar.gameObject.AddComponent<Scrollbar>();
        // The reload icon sits in a zero-height ReloadArea at the viewport's centre and starts
        // hidden.
        Image reload = Img("ReloadIcon", Ui("ReloadArea", viewport, 750, 0), 60, 60);
        reload.gameObject.AddComponent<Animator>();
        reload.gameObject.SetActive(false);
        // NothingFound hangs from the body, outside the scrolling content; its CanvasGroup is
        // added at the return.
        Text nothing = TextObj("NothingFound", body, "Ничего не найдено", 600, 100);
        nothing.gameObject.SetActive(false);
        return (viewport, content, group, reload.rectTransform, nothing.gameObject.AddComponent<CanvasGroup>(), scroll);
    }

    // A plan page: PlanViewport (MoveController) / Plan (RawImage + ImageLoader + CanvasGroup) / Pins,
    // and the page's PlaneController.
    static PlaneController Plan(CustomSlider page, UIPinController pinPrefab, out ImageLoader loader)
    {
        // Pins is the plan's child with its 700 x 700 size, so pins move with the plan that
        // MoveController drags inside the viewport.
        RectTransform viewport = Ui("PlanViewport", page.pages[0], 750, 1000);
        RectTransform plan = Ui("Plan", viewport, 700, 700);
        loader = plan.gameObject.AddComponent<ImageLoader>();
        loader.target = plan.gameObject.AddComponent<RawImage>();
        var group = loader.fadeGroup = plan.gameObject.AddComponent<CanvasGroup>();
        plan.gameObject.AddComponent<AspectRatioFitter>();
        RectTransform pins = Ui("Pins", plan, 700, 700);
        var move = viewport.gameObject.AddComponent<MoveController>();
        move.target = plan;
        move.hitArea = move.positionMinMax = viewport;
        // The plan's CanvasGroup is both the loader's fadeGroup and MoveController's blockGroup.
        move.blockGroup = group;
        var pc = page.gameObject.AddComponent<PlaneController>();
        pc.pinPrefab = pinPrefab;
        pc.pinsContainer = pins;
        pc.planeLoader = loader;
        return pc;
    }
}
