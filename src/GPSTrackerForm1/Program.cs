/*
 * Geotags photos from a GPS log given on the command line and then shows them on a map window. The
 * log is loaded once and stays open until the window closes. Each photo is checked against the
 * log. On a match, a copy is saved with a "_GPS" suffix and the log's coordinates are used;
 * otherwise any coordinates already in the photo are used. Photos that end up with coordinates are
 * handed to a MapBrowser form, which writes a map page to the temp folder before it is shown.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GpsLogger
{
    static class Program
    {
        // GPSTrackerForm1.exe LOG.nmea PHOTO.jpg [PHOTO.jpg ...] : geotags each photo from the log, then shows them on the map.
        [STAThread]
        static int Main(string[] args)
        {
            // The log plus at least one photo are required; exit code 1 marks a usage or load
            // failure.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: GPSTrackerForm1.exe LOG.nmea PHOTO.jpg [PHOTO.jpg ...]");
                return 1;
            }
            NMEALogFileItem logFile = new NMEALogFileItem();
            if (!logFile.LoadNMEALogFile(args[0]))
            {
                Console.WriteLine(args[0] + ": no RMC item in this GPS log");
                logFile.Dispose();
                return 1;
            }
            // Language : 0 : English, otherwise Chinese
            int SelectLanguage = (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh") ? 1 : 0;
            ArrayList listPicsOfGPSGoogleMap = new ArrayList();
            // Starts at 1 because args[0] is the log.
            for (int i = 1; i < args.Length; i++)
            {
                DSCIMGGPS dscImg = new DSCIMGGPS();
                // An unreadable photo is skipped and the loop goes on with the rest.
                if (!dscImg.LoadDSCIMG(args[i], SelectLanguage))
                {
                    Console.WriteLine(args[i] + ": not a readable image");
                    dscImg.Dispose();
                    continue;
                }
                GoogleMapPicsItem picsItem = new GoogleMapPicsItem();
                picsItem.m_strDSCIMGFIlename = Path.GetFullPath(args[i]);
                if (logFile.MatchRMCItem(dscImg))
                {
                    // For example, "pics/a.jpg" becomes "pics/a_GPS.jpg", and a bare "a.jpg"
                    // becomes "a_GPS.jpg" in the working directory.
                    string strSaveName = Path.Combine(Path.GetDirectoryName(args[i]), Path.GetFileNameWithoutExtension(args[i]) + "_GPS.jpg");
                    // A failed save changes only the message; the matched coordinates are still
                    // mapped.
                    if (!dscImg.SaveAs(strSaveName))
                    {
                        strSaveName = "not saved";
                    }
                    Console.WriteLine(args[i] + " " + dscImg.get_ExifOrgDateTimeTrans() + " -> " + dscImg.get_strRMCDateTime() + " "
                        + dscImg.get_strRMCLatitude() + dscImg.get_strRMCLongitude() + "-> " + strSaveName);
                    picsItem.m_strExifGPS_dwLatitude = dscImg.get_DwRMCLatitude();
                    picsItem.m_strExifGPS_dwLongitude = dscImg.get_DwRMCLongitude();
                }
                else
                {
                    Console.WriteLine(args[i] + " " + dscImg.get_ExifOrgDateTimeTrans() + ": no match in the GPS log "
                        + dscImg.get_ExifGpsLatitude() + dscImg.get_ExifGpsLongitude());
                    if (dscImg.hasGPSTag())
                    {
                        picsItem.m_strExifGPS_dwLatitude = dscImg.get_DwExifGPS_Latitude();
                        picsItem.m_strExifGPS_dwLongitude = dscImg.get_DwExifGPS_Longitude();
                    }
                }
                // A null latitude means the photo had neither a log match nor its own GPS tag, so
                // it is left off the map.
                if (picsItem.m_strExifGPS_dwLatitude != null)
                {
                    listPicsOfGPSGoogleMap.Add(picsItem);
                }
                else
                {
                    picsItem.Dispose();
                }
                dscImg.Dispose();
            }
            MapBrowser mapBrowser = new MapBrowser();
            mapBrowser.m_ary_ListPicsOfGPSGoogleMap = listPicsOfGPSGoogleMap;
            mapBrowser.m_strGoogleMapFileUrl = Path.Combine(Path.GetTempPath(), "GoogleMap.htm");
            mapBrowser.CreateGoogleMapFileFromList(mapBrowser.m_strGoogleMapFileUrl);
            // Application.Run blocks until the form closes, so the log is disposed only
            // afterwards.
            Application.Run(mapBrowser);
            logFile.Dispose();
            return 0;
        }
    }
}
