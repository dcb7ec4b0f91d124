// Jobs 4 (complexes list), 5 (apartments list), 12 (scrolling) and the rules they rest on.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ListTests
{
    /// <summary>
    /// Labels of complex 21's five apartments in list order; Flats equals this whenever no filter
    /// hides anything.
    /// </summary>
    const string AllFlats = "Flat 392,Flat 401,Flat 403,Flat 405,Flat 406";

    /// <summary>
    /// Joins the labels of the active elements only, in element order, so a filter that deactivates
    /// elements shows up as missing labels and a fully filtered list as "".
    /// </summary>
    static string Flats(App app) =>
        string.Join(",", app.main.apartmentsList.elements.Where(e => e.gameObject.activeSelf).Select(e => e.label.text));

    static string Komplexes(App app) =>
        string.Join(",", app.main.komplexesList.elements.Where(e => e.gameObject.activeSelf).Select(e => e.label.text));

    // The complexes page alone on the screen (the app itself always leaves it at once for the apartments), as
    // already shown: its show() on being enabled does not initialize the list again.
    static void ShowKomplexes(App app)
    {
        // The apartments page goes off first so the complexes page is the only page active,
        // wantsShow is set before activation so it is in place when the page's enable handling
        // runs, and the short wait lets a frame run.
        app.main.apartmentsPage.gameObject.SetActive(false);
        app.main.komplexesPage.wantsShow = true;
        app.main.komplexesPage.gameObject.SetActive(true);
        app.Wait(0.05f);
    }

    /// <summary>
    /// Scroll offset of the named list's content: it grows as the content is dragged upward, and
    /// the bounce test takes 0 as the top and 1400 as the end.
    /// </summary>
    static float ContentY(App app, string list) => app.Find(list + "Content").GetComponent<RectTransform>().anchoredPosition.y;

    /// <summary>
    /// The scrollbar is found as a sibling of the content under their common parent.
    /// </summary>
    static Scrollbar Bar(App app) => app.main.apartmentsList.content.parent.Find("Scrollbar").GetComponent<Scrollbar>();

    // Hands the apartments list other apartments, as Main.clickOnKomplex does for a complex.
    static void UseFlats(App app, params (string label, string section, float area, int rooms)[] flats)
    {
        // Every flat gets floor 2, style "S" and the same picture, so only label, section, area
        // and rooms vary between cases; the label doubles as id.
        var data = flats.Select(f => new Main.ApartmentData { id = f.label, label = f.label, section = f.section, style = "S",
            area = f.area, floor = 2, rooms = f.rooms, imageId = "files/flat.png" }).ToArray();
        // One array goes to the list and to the section and area controllers, which set up their
        // own controls from it; performInitializing then builds the elements, and the 1.2 s wait
        // lets them appear.
        app.main.apartmentsList.initialize(data);
        app.main.sectionController.init(data);
        app.main.floorsController.init(data);
        app.main.apartmentsList.performInitializing();
        app.Wait(1.2f);
    }

    [Fact]
    public void ComplexesListShowsTheComplexWithItsTextsAndPicture()
    {
        var app = new App();
        app.OpenApartments();
        ShowKomplexes(app);
        // Complex 21 is the only complex served, so the list has one element, and that element is
        // also the selected complex.
        ListKomplexDataElement e = Assert.Single(app.main.komplexesList.elements);
        Assert.Same(e, app.main.selectedKomplex);
        Assert.Equal(new[] { "Park House", "Business class", "1 Park Street", "2019" },
            new[] { e.label.text, e.label2.text, e.adres.text, e.year.text });
        app.Until(() => e.imageLoader.target.texture != null, 3f, "picture");
        Assert.Equal("k21.png", e.imageLoader.target.texture.name);
    }

    [Fact]
    public void ComplexPictureIsClearedOutOfViewAndLoadedAgainInView()
    {
        var app = new App();
        app.OpenApartments();
        ShowKomplexes(app);
        RawImage picture = app.main.komplexesList.elements[0].imageLoader.target;
        app.Until(() => picture.texture != null, 3f, "picture");
        // A 700 px drag moves the picture out of view and its loader drops the texture; dragging
        // back by the same amount loads it again.
        app.Do("drag 375 300 375 1000");
        app.Until(() => picture.texture == null, 3f, "cleared out of view");
        app.Do("drag 375 1000 375 300");
        app.Until(() => picture.texture != null, 3f, "loaded in view");
    }

    [Fact]
    public void SearchFiltersComplexesByLabelsAndAddress()
    {
        var app = new App();
        app.OpenApartments();
        // A second complex with no apartments: "road" matches it only through its address, and
        // "Business" does not match its second label.
        var river = new Main.KomplexData { id = "22", label = "River Side", label2 = "Comfort class", adres = "2 River Road",
            year = 2021, imageId = "files/k22.png", apartments = new Main.ApartmentData[0] };
        app.main.komplexesList.initialize(new[] { app.main.DATA[0], river }, true);
        Assert.Equal(2, app.main.komplexesList.elements.Length);
        GameObject nothing = app.main.komplexesList.nothingObject.gameObject;

        ShowKomplexes(app);
        app.Get<InputField>("Search").text = "road";
        // 0.6 s after the text is set directly both complexes still show; the filter comes later,
        // within the 2 s that Until allows.
        app.Wait(0.6f);
        Assert.Equal("Park House,River Side", Komplexes(app));
        app.Until(() => Komplexes(app) == "River Side", 2f, "filter after typing");

        ShowKomplexes(app);
        // The type command ends the edit, and the filter then applies within 0.8 s.
        app.Do("type Search Business");
        app.Until(() => Komplexes(app) == "Park House", 0.8f, "filter at the end of the edit");

        ShowKomplexes(app);
        app.Do("type Search zzz");
        // A term that matches nothing hides every element and turns the nothing object on; the
        // next search turns it off once something matches.
        app.Until(() => Komplexes(app) == "" && nothing.activeSelf, 2f, "nothing found");

        ShowKomplexes(app);
        app.Do("type Search street");
        app.Until(() => Komplexes(app) == "Park House" && !nothing.activeSelf, 2f, "address found");

        // An empty array leaves no elements and the nothing object on, with no search involved.
        app.main.komplexesList.initialize(new Main.KomplexData[0], true);
        Assert.Empty(app.main.komplexesList.elements);
        Assert.True(nothing.activeSelf);
    }

    [Fact]
    public void PullingEitherListDownPastTheThresholdReloadsTheData()
    {
        var app = new App();
        app.OpenApartments();
        Main.KomplexData old = app.main.DATA[0];
        // A 600 px pull stays below the reload threshold, so DATA[0] is still the same object; a
        // 1260 px pull passes it and the reload puts a new object there.
        app.Do("drag 375 960 375 360", "wait 0.5");
        Assert.Same(old, app.main.DATA[0]);
        app.Do("drag 375 960 375 -300");
        app.Until(() => app.main.DATA[0] != old, 5f, "apartments reload");
        app.Until(() => app.main.status == Main.LoadingStatus.COMPLETE, 5f, "loaded");
        // After the reload the status returns to COMPLETE and the list is rebuilt from the new
        // apartments, compared by reference.
        app.Until(() => app.main.apartmentsList.elements[0].data == app.main.DATA[0].apartments[0], 3f, "list of the new data");

        app.Wait(1f);
        old = app.main.DATA[0];
        ShowKomplexes(app);
        // The complexes list reloads on the same 1260 px pull, started 200 px higher.
        app.Do("drag 375 1160 375 -100");
        app.Until(() => app.main.DATA[0] != old, 5f, "complexes reload");
    }

    [Fact]
    public void ApartmentsListShowsTheComplexsApartments()
    {
        var app = new App();
        app.OpenApartments();
        Assert.Equal("Park House", app.main.apartmentsList.headerLabel.text);
        Assert.Equal(AllFlats, Flats(app));
        ListApartmentDataElement e = app.main.apartmentsList.elements[1];
        // The floor text puts floor and room count after " / ", and the room noun changes with the
        // count: 2 and 5 give different forms.
        Assert.Equal(new[] { "Flat 401", "Секция 1", "Classic", " / этаж 5 / комнаты 2", "48м" },
            new[] { e.label.text, e.section.text, e.style.text, e.floor.text, e.area.text });
        Assert.Equal(" / этаж 12 / комнат 5", app.main.apartmentsList.elements[3].floor.text);
        app.Until(() => e.imageLoader.target.texture != null, 3f, "picture");
        Assert.Equal("flat.png", e.imageLoader.target.texture.name);
    }

    [Fact]
    public void RoomTogglesFilterApartmentsFiveMeaningFiveAndMore()
    {
        var app = new App();
        app.OpenApartments();
        UseFlats(app, ("A", "1", 10, 1), ("B", "1", 20, 4), ("C", "1", 30, 5), ("D", "1", 40, 7), ("E", "1", 50, 21), ("F", "1", 60, 0));
        var els = app.main.apartmentsList.elements;
        // More forms of the room noun: 7 takes the form of 5, 21 a third form, and 0 rooms drops
        // the rooms part.
        Assert.Equal(new[] { " / этаж 2 / комнат 7", " / этаж 2 / комната 21", " / этаж 2" }, new[] { els[3].floor.text, els[4].floor.text, els[5].floor.text });
        // With every room toggle on, F with 0 rooms is hidden while the others show.
        Assert.Equal("A,B,C,D,E", Flats(app));
        GameObject nothing = app.main.apartmentsList.nothingObject.gameObject;

        // Turning off the five toggle hides C, D and E with 5, 7 and 21 rooms, so it covers five
        // and more.
        app.Do("click Rooms5");
        app.Until(() => Flats(app) == "A,B", 3f, "five and more hidden");
        // With all five toggles off no room filter applies and every flat shows, F included.
        app.Do("click Rooms1", "click Rooms2", "click Rooms3", "click Rooms4");
        app.Until(() => Flats(app) == "A,B,C,D,E,F", 3f, "no room toggle: all shown");
        Assert.False(nothing.activeSelf);
        // Only the two toggle on, and no flat has exactly two rooms, so the list is empty.
        app.Do("click Rooms2");
        app.Until(() => Flats(app) == "" && nothing.activeSelf, 3f, "nothing found");
    }

    [Fact]
    public void SectionTogglesFilterApartmentsAndOneSectionCannotBeChosen()
    {
        var app = new App();
        app.OpenApartments();
        SectionController sections = app.main.sectionController;
        // The second section toggle; turning it off hides Flat 403 and Flat 405.
        app.Do("click SectionElement(Clone)#2");
        app.Until(() => Flats(app) == "Flat 392,Flat 401,Flat 406", 3f, "section 2 hidden");
        Assert.True(sections.labelObject.activeSelf && sections.fadeGroup.interactable);

        // " 1 " is trimmed to "1", so both flats share one section: its toggle starts off and the
        // controls are not interactable, yet both flats show.
        UseFlats(app, ("A", "1", 10, 1), ("B", " 1 ", 20, 2));
        Assert.Equal("1", Assert.Single(sections.elements).label.text);
        Assert.False(sections.elements[0].toggle.isOn);
        Assert.True(sections.labelObject.activeSelf);
        Assert.False(sections.fadeGroup.interactable);
        Assert.Equal("A,B", Flats(app));

        // Empty and blank sections make no toggles, and the section label hides too.
        UseFlats(app, ("A", "", 10, 1), ("B", " ", 20, 2));
        Assert.Empty(sections.elements);
        Assert.False(sections.labelObject.activeSelf || sections.fadeGroup.interactable);
        Assert.Equal("A,B", Flats(app));
    }

    [Fact]
    public void AreaSlidersFilterApartmentsAndResetClearsAllFilters()
    {
        var app = new App();
        app.OpenApartments();
        // MaxFloor filters by area: at 70, Flat 405 and Flat 406 drop out.
        app.Do("slide MaxFloor 70");
        app.Until(() => Flats(app) == "Flat 392,Flat 401,Flat 403", 3f, "max area");
        Assert.Equal("70", app.Get<Text>("MaxLabel").text);
        // The min slider moves one unit per frame from 2 to 36; at 36, Flat 392 drops out as well.
        for (int v = 2; v <= 36; v++) { app.Do("slide MinFloor " + v); EngineHost.Frame(); }
        app.Until(() => Flats(app) == "Flat 401,Flat 403", 3f, "min area");
        Assert.Equal("36", app.Get<Text>("MinLabel").text);

        app.Do("click Rooms3", "click SectionElement(Clone)#1");
        app.Until(() => Flats(app) == "", 3f, "rooms and section filters");
        // Reset restores every flat, the sliders to 1 and 120, and every toggle to on.
        app.Do("click ResetFilters");
        app.Until(() => Flats(app) == AllFlats, 3f, "reset");
        Assert.Equal(new[] { 1f, 120f }, new[] { app.Get<Slider>("MinFloor").value, app.Get<Slider>("MaxFloor").value });
        Assert.True(app.main.apartmentsList.roomToggles.All(t => t.isOn) && app.main.sectionController.elements.All(s => s.toggle.isOn));

        // With areas of only 1 and 2 the area controller hides itself.
        UseFlats(app, ("A", "1", 1, 1), ("B", "1", 2, 2));
        Assert.False(app.main.floorsController.gameObject.activeSelf);
    }

    [Fact]
    public void DraggingAListScrollsItWithInertiaAndAScrollBar()
    {
        var app = new App();
        app.OpenApartments();
        float y0 = ContentY(app, "Apartments");
        app.Do("drag 375 450 375 750");
        float y1 = ContentY(app, "Apartments");
        // A 300 px drag moves the content by 290 to 330 px, and after release it drifts more than
        // 10 px further within 0.5 s.
        Assert.InRange(y1 - y0, 290f, 330f);
        app.Wait(0.5f);
        float y2 = ContentY(app, "Apartments");
        Assert.True(y2 > y1 + 10, "inertia: " + y1 + " -> " + y2);
        Scrollbar bar = Bar(app);
        // The bar value falls linearly from 1 at the top to 0 at 1400; an offset of 700 gives 0.5.
        Assert.Equal(1 - y2 / 1400f, bar.value, 2);
        Assert.Equal(0.3f, bar.size, 3);
    }

    [Fact]
    public void ScrollingBouncesBackBlocksClicksAndHidesTheBarOfAShortList()
    {
        var app = new App();
        app.OpenApartments();
        // A 100 px drag and release selects nothing, while a tap at the same point selects Flat
        // 406.
        app.Do("drag 375 600 375 700", "wait 0.5");
        Assert.Null(app.main.selectedApartment);
        app.Do("tap 375 700");
        Assert.Equal("Flat 406", app.main.selectedApartment.data.label);

        // Dragged far past the end the offset exceeds 1500 and springs back to 1400 with the bar
        // at 0; past the start it goes below -100 and returns to 0 with the bar at 1.
        app.Do("drag 375 380 375 2000");
        Assert.True(ContentY(app, "Apartments") > 1500);
        app.Until(() => Mathf.Abs(ContentY(app, "Apartments") - 1400) < 1, 3f, "bounce at the end");
        Assert.Equal(0f, Bar(app).value, 2);
        app.Do("drag 375 960 375 -700");
        Assert.True(ContentY(app, "Apartments") < -100);
        app.Until(() => Mathf.Abs(ContentY(app, "Apartments")) < 1, 3f, "bounce at the start");
        Assert.Equal(1f, Bar(app).value, 2);

        // A 500-high content makes the list short: it returns to the top after a drag, and the
        // scrollbar hides.
        app.Find("ApartmentsContent").GetComponent<RectTransform>().sizeDelta = new Vector2(750, 500);
        app.Do("drag 375 500 375 800");
        app.Until(() => Mathf.Abs(ContentY(app, "Apartments")) < 1, 3f, "short list back at the top");
        Assert.False(Bar(app).gameObject.activeSelf);
    }
}
