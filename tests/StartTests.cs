using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartLoadsComplex21AndHandsItToTheLists()
    {
        var app = new App();
        app.Until(() => app.main.dataReaded, what: "data read");

        Assert.Equal(Main.LoadingStatus.COMPLETE, app.main.status);
        Assert.True(File.Exists(Path.Combine(app.dataPath, "data.txt")));
        Main.KomplexData komplex = Assert.Single(app.main.DATA);
        Assert.Equal("21", komplex.id);
        Assert.Equal(5, komplex.apartments.Length);
        Assert.Same(app.main.DATA, app.main.komplexesList.elementsData);
        Assert.Contains("STATUS: COMPLETE", app.main.debugText.text);
        Assert.Contains("http: 200", app.main.debugText.text);
        Assert.Equal(app.main.internetActivity, app.main.noInternetImages[0].color);
    }
}
