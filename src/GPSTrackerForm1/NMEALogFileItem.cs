using System;
using System.Collections;
using System.IO;

class NMEALogFileItem : IDisposable
{
    public string m_strNMEALogFilename;
    public ArrayList m_ary_ListRMCItems;

    public NMEALogFileItem()
    {
        this.m_ary_ListRMCItems = new ArrayList();
    }

    // Reads an NMEA 0183 log: each "$GPRMC" sentence with status A becomes one NMEALogRMCItem, in file order.
    public bool LoadNMEALogFile(string strFileName)
    {
        string[] strLines;
        try
        {
            strLines = File.ReadAllLines(strFileName);
        }
        catch (Exception)
        {
            // Any read failure returns false before the file name is stored.
            return false;
        }
        m_strNMEALogFilename = strFileName;
        foreach (string strLine in strLines)
        {
            // $GPRMC,hhmmss.ss,A,ddmm.mmmm,N,dddmm.mmmm,E,speed,course,ddmmyy,...
            string[] strFields = strLine.Trim().Split(',');
            // At least 10 fields makes strFields[9], the date, safe to index. Status V sentences
            // and other sentence types are dropped.
            if ((strFields.Length < 10) || (strFields[0] != "$GPRMC") || (strFields[2] != "A"))
            {
                continue;
            }
            try
            {
                NMEALogRMCItem rmcItem = new NMEALogRMCItem();
                string strTime = strFields[1];
                string strDate = strFields[9];
                // The year is 2000 + yy, so 311299 gives 2099-12-31, and the fraction of hhmmss.ss
                // is dropped. A field that is too short throws, and the catch skips the line.
                rmcItem.m_RMCDateTime = new DateTime(2000 + int.Parse(strDate.Substring(4, 2)), int.Parse(strDate.Substring(2, 2)), int.Parse(strDate.Substring(0, 2)),
                    int.Parse(strTime.Substring(0, 2)), int.Parse(strTime.Substring(2, 2)), int.Parse(strTime.Substring(4, 2)), DateTimeKind.Utc);
                // Degree : +  N / E     -  S / W
                ParseRMCPosition(strFields[3], strFields[4] == "S", out rmcItem.m_ulRMCDegree_Latitude, out rmcItem.m_ulRMCMin_Latitude,
                    out rmcItem.m_ulRaw_RMCSec_Latitude, out rmcItem.m_ulRMCSec_Latitude);
                ParseRMCPosition(strFields[5], strFields[6] == "W", out rmcItem.m_ulRMCDegree_Longitude, out rmcItem.m_ulRMCMin_Longitude,
                    out rmcItem.m_ulRaw_RMCSec_Longitude, out rmcItem.m_ulRMCSec_Longitude);
                rmcItem.m_parentLogFileIndex = this;
                m_ary_ListRMCItems.Add(rmcItem);
            }
            catch (Exception)
            {
                // a line that doesn't parse is skipped
            }
        }
        return (m_ary_ListRMCItems.Count > 0);
    }

    // "ddmm.mmmm" : Raw_Sec in 1/10000 minute, Sec in 1/10 second (rounded).
    private static void ParseRMCPosition(string strValue, bool bNegative, out int nDegree, out uint ulMin, out uint ulRawSec, out uint ulSec)
    {
        string[] strParts = strValue.Split('.');
        // uint.Parse throws on an empty or signed field, and the caller's catch then skips the
        // sentence.
        uint ulDegreeMin = uint.Parse(strParts[0]);
        string strFraction = (strParts.Length > 1) ? strParts[1] : "";
        // This works for both ddmm and dddmm: 12134 / 100 = 121 and 12134 % 100 = 34.
        nDegree = (int)(ulDegreeMin / 100);
        if (bNegative)
        {
            // Only the degrees carry the sign; minutes and seconds stay unsigned.
            nDegree = -nDegree;
        }
        ulMin = ulDegreeMin % 100;
        // Pads or cuts the fraction to 4 digits: ".5" gives 5000 and ".12345" gives 1234.
        ulRawSec = uint.Parse((strFraction + "0000").Substring(0, 4));
        // Converts ten-thousandths of a minute to tenths of a second, rounded: 1234 * 6 = 7404,
        // and (7404 + 50) / 100 = 74, i.e. 7.4 s.
        ulSec = (ulRawSec * 6 + 50) / 100;
    }

    // Matches the photo's EXIF original time (local time) to the RMC item nearest in time (UTC).
    public bool MatchRMCItem(DSCIMGGPS dscImg)
    {
        if ((dscImg.get_ExifOrgDateTime() == null) || (m_ary_ListRMCItems.Count == 0))
        {
            return false;
        }
        // The EXIF time is read as this machine's local time before it is compared with the UTC
        // log times.
        DateTime imgDateTime = DateTime.SpecifyKind(dscImg.get_ExifOrg_DateTime(), DateTimeKind.Local).ToUniversalTime();
        NMEALogRMCItem firstItem = (NMEALogRMCItem)m_ary_ListRMCItems[0];
        NMEALogRMCItem lastItem = (NMEALogRMCItem)m_ary_ListRMCItems[m_ary_ListRMCItems.Count - 1];
        // File order is taken as time order. A photo before the first item or after the last is
        // never matched, however close it is.
        if ((imgDateTime < firstItem.m_RMCDateTime) || (imgDateTime > lastItem.m_RMCDateTime))
        {
            return false;
        }
        NMEALogRMCItem matchItem = firstItem;
        foreach (NMEALogRMCItem rmcItem in m_ary_ListRMCItems)
        {
            // Strict less-than, so on a tie the earlier item is kept.
            if (Math.Abs((rmcItem.m_RMCDateTime - imgDateTime).Ticks) < Math.Abs((matchItem.m_RMCDateTime - imgDateTime).Ticks))
            {
                matchItem = rmcItem;
            }
        }
        dscImg.m_bhasMatchRMCItem = true;
        dscImg.m_RMCDateTime = matchItem.m_RMCDateTime;
        dscImg.m_ulRMCDegree_Latitude = matchItem.m_ulRMCDegree_Latitude;
        dscImg.m_ulRMCMin_Latitude = matchItem.m_ulRMCMin_Latitude;
        dscImg.m_ulRMCSec_Latitude = matchItem.m_ulRMCSec_Latitude;
        dscImg.m_ulRaw_RMCSec_Latitude = matchItem.m_ulRaw_RMCSec_Latitude;
        dscImg.m_ulRMCDegree_Longitude = matchItem.m_ulRMCDegree_Longitude;
        dscImg.m_ulRMCMin_Longitude = matchItem.m_ulRMCMin_Longitude;
        dscImg.m_ulRMCSec_Longitude = matchItem.m_ulRMCSec_Longitude;
        dscImg.m_ulRaw_RMCSec_Longitude = matchItem.m_ulRaw_RMCSec_Longitude;
        return true;
    }

    // Note: your class can override the Dispose that can be
    // called to clean up resources and 
    // avoid waiting for the garbage collector to call the destructor. 
    protected virtual void Dispose(bool disposing)
    {
        // If disposing equals true, dispose of all owned managed resources.
        if (disposing)
        {
            foreach (NMEALogRMCItem rmcItem in m_ary_ListRMCItems)
            {
                rmcItem.Dispose();
            }
            m_ary_ListRMCItems.Clear();
        }
    }

    public void Dispose()
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be allowed
        // to override this method.
    {
        Dispose(true);
        // Take yourself off the Finalization queue to prevent finalization code for this object from calling
        // the destructor the second time.
        GC.SuppressFinalize(this);
    }
}
