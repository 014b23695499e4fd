/*
 * xUnit tests for the geotagging program. Each test makes its own temp directory, copies the
 * photo.jpg fixture into it and writes NMEA logs built by Fixture. They then check, in turn, RMC
 * log parsing, EXIF reading, photo-to-log matching and SaveAs, the map page MapBrowser writes, and
 * the program's entry point end to end. Process-wide state is swapped and always restored in
 * finally blocks: CurrentCulture in InGermanCulture, Console.Out in the Main test, and an
 * Application.Idle handler in RunMain.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GpsLogger;
using Xunit;

// MapBrowser is a Form: one at a time under Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the inputs shared by the tests. PhotoUtc is the photo's EXIF time converted to UTC the
/// same way MatchRMCItem converts it, so expected times hold in any machine time zone.
/// </summary>
static class Fixture
{
    // photo.jpg: DateTimeOriginal 2024:05:01 10:20:30 (local time), GPS N 25 2 34.5, E 121 33 52.2.
    public static readonly DateTime PhotoUtc = new DateTime(2024, 5, 1, 10, 20, 30, DateTimeKind.Local).ToUniversalTime();

    public static string TempDir()
    {
        // A fresh GUID-named directory per call keeps tests from reading or overwriting each
        // other's photo, log or saved copy.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Photo(string dir)
    {
        string path = Path.Combine(dir, "photo.jpg");
        // The fixture is read from the test output directory and copied, so SaveAs writes
        // photo_GPS.jpg beside a private copy rather than the shared original.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "photo.jpg"), path);
        return path;
    }

    public static string Rmc(DateTime utc, string position)
    {
        // Field 9 is the ddMMyy date the loader reads. Fractional seconds are fixed at .000
        // because the loader keeps only the first six time digits. The "*00" checksum is never
        // examined by the loader.
        return "$GPRMC," + utc.ToString("HHmmss") + ".000,A," + position + ",0.0,0.0," + utc.ToString("ddMMyy") + ",,,A*00";
    }

    // Runs the checks in a culture with a decimal comma: the map page needs a decimal point in any culture.
    public static void InGermanCulture(Action checks)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            checks();
        }
        finally
        {
            // Restored even when an assertion inside checks throws, so later tests run in the
            // original culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    public static string Log(string dir, params string[] lines)
    {
        string path = Path.Combine(dir, "log.nmea");
        File.WriteAllLines(path, lines);
        return path;
    }

    // Around the photo's time: the item 1 s before it is the nearest.
    public static string LogAroundPhoto(string dir)
    {
        // The items sit at -10 s, -1 s and +20 s around PhotoUtc, so the photo lies inside the
        // log's time range. The nearest item (1 s off) carries the southern, western position the
        // match tests expect.
        return Log(dir, Rmc(PhotoUtc.AddSeconds(-10), "2503.1234,N,12134.5678,E"), Rmc(PhotoUtc.AddSeconds(-1), "2503.2000,S,07039.0500,W"),
            Rmc(PhotoUtc.AddSeconds(20), "2503.9999,N,12134.0500,E"));
    }
}

public class NMEALogFileItemTests
{
    [Fact]
    public void LoadNMEALogFile_ReadsValidRMCSentencesOnly()
    {
        // GGA is skipped by its first field, V by its status, and "$GPRMC,1020" by having fewer
        // than 10 fields. Only the two A sentences survive, in file order.
        string log = Fixture.Log(Fixture.TempDir(),
            "$GPGGA,102020,2503.1234,N,12134.5678,E,1,08,0.9,545.4,M,46.9,M,,*47",
            "$GPRMC,102020.250,A,2503.1234,N,12134.5678,E,0.0,0.0,010524,,,A*6C",
            "$GPRMC,102040,V,2503.3000,N,12134.7000,E,0.0,0.0,010524,,,N*6C",
            "$GPRMC,1020",
            "$GPRMC,235959,A,3351.9000,S,07039.0500,W,0.0,0.0,311299,,,A*6C");
        NMEALogFileItem logFile = new NMEALogFileItem();
        Assert.True(logFile.LoadNMEALogFile(log));
        Assert.Equal(2, logFile.m_ary_ListRMCItems.Count);

        NMEALogRMCItem ne = (NMEALogRMCItem)logFile.m_ary_ListRMCItems[0];
        Assert.Same(logFile, ne.m_parentLogFileIndex);
        Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 20, DateTimeKind.Utc), ne.m_RMCDateTime);
        // 2503.1234 gives 25 degrees, 3 minutes and raw 1234, and (1234*6+50)/100 = 74, that is
        // 7.4 s.
        Assert.Equal(new object[] { 25, 3u, 1234u, 74u }, new object[] { ne.m_ulRMCDegree_Latitude, ne.m_ulRMCMin_Latitude, ne.m_ulRaw_RMCSec_Latitude, ne.m_ulRMCSec_Latitude });
        // 5678 gives (34068+50)/100 = 341, that is 34.1 s.
        Assert.Equal(new object[] { 121, 34u, 5678u, 341u }, new object[] { ne.m_ulRMCDegree_Longitude, ne.m_ulRMCMin_Longitude, ne.m_ulRaw_RMCSec_Longitude, ne.m_ulRMCSec_Longitude });

        NMEALogRMCItem sw = (NMEALogRMCItem)logFile.m_ary_ListRMCItems[1];
        // The two-digit year 99 becomes 2000+99 = 2099.
        Assert.Equal(new DateTime(2099, 12, 31, 23, 59, 59, DateTimeKind.Utc), sw.m_RMCDateTime);
        // S negates only the degree: -33. Raw 9000 gives (54000+50)/100 = 540.
        Assert.Equal(new object[] { -33, 51u, 9000u, 540u }, new object[] { sw.m_ulRMCDegree_Latitude, sw.m_ulRMCMin_Latitude, sw.m_ulRaw_RMCSec_Latitude, sw.m_ulRMCSec_Latitude });
        // Fraction "0500" keeps its leading zero as 500, giving (3000+50)/100 = 30.
        Assert.Equal(new object[] { -70, 39u, 500u, 30u }, new object[] { sw.m_ulRMCDegree_Longitude, sw.m_ulRMCMin_Longitude, sw.m_ulRaw_RMCSec_Longitude, sw.m_ulRMCSec_Longitude });
    }

    [Fact]
    public void LoadNMEALogFile_FailsOnMissingFileOrNoValidRMC()
    {
        string dir = Fixture.TempDir();
        Assert.False(new NMEALogFileItem().LoadNMEALogFile(Path.Combine(dir, "missing.nmea")));
        // A log whose only RMC has status V yields zero items, so the load reports false just like
        // a missing file.
        Assert.False(new NMEALogFileItem().LoadNMEALogFile(Fixture.Log(dir, "$GPRMC,102040,V,2503.3000,N,12134.7000,E,0.0,0.0,010524,,,N*6C")));
    }
}

public class DSCIMGGPSTests
{
    [Fact]
    public void LoadDSCIMG_ReadsExifTimeAndGPSInBothLanguages()
    {
        string photo = Fixture.Photo(Fixture.TempDir());
        DSCIMGGPS english = new DSCIMGGPS();
        Assert.True(english.LoadDSCIMG(photo, 0));
        Assert.Equal("2024:05:01 10:20:30", english.get_ExifOrgDateTime());
        Assert.Equal(new DateTime(2024, 5, 1, 10, 20, 30), english.get_ExifOrg_DateTime());
        Assert.Equal("2024/05/01 10:20:30", english.get_ExifOrgDateTimeTrans());
        Assert.True(english.hasGPSTag());
        Assert.Equal("N 25 deg. 2 min. 34.5 sec. ", english.get_ExifGpsLatitude());
        Assert.Equal("E 121 deg. 33 min. 52.2 sec. ", english.get_ExifGpsLongitude());
        Fixture.InGermanCulture(() =>
        {
            // 25 + 2/60 + 34.5/3600 = 25.042917 and 121 + 33/60 + 52.2/3600 = 121.5645, both with
            // a decimal point under de-DE.
            Assert.Equal("25.042917", english.get_DwExifGPS_Latitude());
            Assert.Equal("121.5645", english.get_DwExifGPS_Longitude());
        });
        english.Dispose();

        DSCIMGGPS chinese = new DSCIMGGPS();
        // The second argument 1 selects the labels asserted below instead of the "deg./min./sec."
        // ones.
        Assert.True(chinese.LoadDSCIMG(photo, 1));
        Assert.Equal("北 25度 2分 34.5秒 ", chinese.get_ExifGpsLatitude());
        Assert.Equal("東 121度 33分 52.2秒 ", chinese.get_ExifGpsLongitude());
        chinese.Dispose();
    }

    [Fact]
    public void LoadDSCIMG_FailsOnAFileThatIsNotAnImage()
    {
        string text = Path.Combine(Fixture.TempDir(), "text.jpg");
        File.WriteAllText(text, "not an image");
        Assert.False(new DSCIMGGPS().LoadDSCIMG(text, 0));
    }

    [Fact]
    public void MatchRMCItem_TakesTheNearestItemAndSaveAsWritesTheCopy()
    {
        string dir = Fixture.TempDir();
        NMEALogFileItem logFile = new NMEALogFileItem();
        Assert.True(logFile.LoadNMEALogFile(Fixture.LogAroundPhoto(dir)));
        DSCIMGGPS dscImg = new DSCIMGGPS();
        Assert.True(dscImg.LoadDSCIMG(Fixture.Photo(dir), 0));

        Assert.True(logFile.MatchRMCItem(dscImg));
        Assert.Equal(Fixture.PhotoUtc.AddSeconds(-1).ToString("yyyy'/'MM'/'dd HH':'mm':'ss"), dscImg.get_strRMCDateTime());
        // Raw 2000 gives (12000+50)/100 = 120, printed as 12 s.
        Assert.Equal("S 25 deg. 3 min. 12 sec. ", dscImg.get_strRMCLatitude());
        Assert.Equal("W 70 deg. 39 min. 3 sec. ", dscImg.get_strRMCLongitude());
        Fixture.InGermanCulture(() =>
        {
            // -(25 + 3.2/60) = -25.053333 and -(70 + 39.05/60) = -70.650833.
            Assert.Equal("-25.053333", dscImg.get_DwRMCLatitude());
            Assert.Equal("-70.650833", dscImg.get_DwRMCLongitude());
        });

        string copy = Path.Combine(dir, "photo_GPS.jpg");
        Assert.True(dscImg.SaveAs(copy));
        using (Image saved = Image.FromFile(copy))
        {
            Assert.Equal(new Size(64, 48), saved.Size);
        }
        dscImg.Dispose();
        logFile.Dispose();
    }

    [Fact]
    public void MatchRMCItem_LeavesAPhotoOutsideTheLogUnmatched()
    {
        string dir = Fixture.TempDir();
        NMEALogFileItem logFile = new NMEALogFileItem();
        // The first item is 1 s after the photo, so the photo falls before the log's range and
        // MatchRMCItem returns false without touching any RMC field.
        Assert.True(logFile.LoadNMEALogFile(Fixture.Log(dir, Fixture.Rmc(Fixture.PhotoUtc.AddSeconds(1), "2503.1234,N,12134.5678,E"),
            Fixture.Rmc(Fixture.PhotoUtc.AddSeconds(60), "2503.1234,N,12134.5678,E"))));
        DSCIMGGPS dscImg = new DSCIMGGPS();
        Assert.True(dscImg.LoadDSCIMG(Fixture.Photo(dir), 0));

        Assert.False(logFile.MatchRMCItem(dscImg));
        Assert.Null(dscImg.get_strRMCDateTime());
        // With no matched item SaveAs reports false.
        Assert.False(dscImg.SaveAs(Path.Combine(dir, "photo_GPS.jpg")));
    }
}

public class MapBrowserTests
{
    [Fact]
    public void CreateGoogleMapFileFromList_WritesMarkersPhotoSizeAndPicNum()
    {
        string dir = Fixture.TempDir();
        ArrayList list = new ArrayList();
        foreach (string[] pic in new[] { new[] { "a.jpg", "25.042917", "121.5645" }, new[] { "b.jpg", "-33.865", "-70.65" } })
        {
            GoogleMapPicsItem item = new GoogleMapPicsItem();
            item.m_strDSCIMGFIlename = Path.Combine(dir, pic[0]);
            item.m_strExifGPS_dwLatitude = pic[1];
            item.m_strExifGPS_dwLongitude = pic[2];
            list.Add(item);
        }
        string page = Path.Combine(dir, "GoogleMap.htm");
        using (MapBrowser mapBrowser = new MapBrowser())
        {
            mapBrowser.m_ary_ListPicsOfGPSGoogleMap = list;
            // A ratio of 3 is expected to appear as width 500, height 375 in the page.
            mapBrowser.photoRatio = 3;
            mapBrowser.m_CurPicCNum = 1;
            mapBrowser.CreateGoogleMapFileFromList(page);
        }
        string html = File.ReadAllText(page);
        // Photo paths are written as file URIs, so the expected text is built with Uri.AbsoluteUri
        // the same way.
        Assert.Contains("[25.042917, 121.5645, \"" + new Uri(Path.Combine(dir, "a.jpg")).AbsoluteUri + "\"]", html);
        Assert.Contains("[-33.865, -70.65, \"" + new Uri(Path.Combine(dir, "b.jpg")).AbsoluteUri + "\"]", html);
        Assert.Contains("width=\"500\" height=\"375\"", html);
        Assert.Contains("var picNum = 1;", html);
        Assert.Contains("function myGetPicNum() { return picNum; }", html);
    }
}

public class ProgramTests
{
    /// <summary>
    /// Calls the program's entry point by reflection. The Idle handler closes the first open form
    /// so the message loop returns and the int exit code comes back. The handler is removed
    /// afterwards so it cannot close forms in later tests.
    /// </summary>
    static int RunMain(params string[] args)
    {
        // The map window closes as soon as it is idle.
        EventHandler close = (s, e) => { if (Application.OpenForms.Count > 0) Application.OpenForms[0].Close(); };
        Application.Idle += close;
        try
        {
            return (int)typeof(MapBrowser).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Application.Idle -= close;
        }
    }

    [Fact]
    public void Main_GeotagsThePhotoAndWritesTheMapPage()
    {
        string dir = Fixture.TempDir();
        string photo = Fixture.Photo(dir);
        string text = Path.Combine(dir, "text.jpg");
        File.WriteAllText(text, "not an image");
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Arguments are the log and then the photos. The text file must be reported and
            // skipped without turning the exit code to non-zero.
            Assert.Equal(0, RunMain(Fixture.LogAroundPhoto(dir), photo, text));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains(photo + " 2024/05/01 10:20:30 -> ", output.ToString());
        Assert.Contains("S 25 deg. 3 min. 12 sec. W 70 deg. 39 min. 3 sec. -> " + Path.Combine(dir, "photo_GPS.jpg"), output.ToString());
        Assert.Contains(text + ": not a readable image", output.ToString());
        Assert.True(File.Exists(Path.Combine(dir, "photo_GPS.jpg")));
        // The map page is written to the system temp directory, not to the test's own directory.
        Assert.Contains("[-25.053333, -70.650833, \"" + new Uri(photo).AbsoluteUri + "\"]", File.ReadAllText(Path.Combine(Path.GetTempPath(), "GoogleMap.htm")));
    }

    [Fact]
    public void Main_RefusesTooFewArgumentsAndALogWithoutRMC()
    {
        string dir = Fixture.TempDir();
        string photo = Fixture.Photo(dir);
        // A single argument is too few and gives exit code 1.
        Assert.Equal(1, RunMain(photo));
        // A log with no RMC sentence also gives exit code 1, even though the photo is valid.
        Assert.Equal(1, RunMain(Fixture.Log(dir, "$GPGGA,102020,2503.1234,N,12134.5678,E,1,08,0.9,545.4,M,46.9,M,,*47"), photo));
    }
}
