/*
 * Reads the original capture time and GPS position from a photo's EXIF tags and formats them as
 * text in English or Chinese. It also writes a matched track point back into a copy of the photo
 * as EXIF GPS tags. LoadDSCIMG must run first: it records the filename and language that the
 * getters and SaveAs rely on, and it opens and disposes the image without keeping it. The public
 * RMC fields and m_bhasMatchRMCItem are filled in by callers. Until that flag is set, SaveAs and
 * the RMC getters that test it return false, null or a default DateTime.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Globalization;

class DSCIMGGPS : IDisposable
{
    /// <summary>
    /// True only when LoadDSCIMG found all four position tags 1 to 4; the other EXIF GPS fields are
    /// meaningful only then.
    /// </summary>
    private bool m_bhasGPSTag;
    /// <summary>
    /// 0 selects English labels; any other value selects the Chinese direction characters and unit
    /// labels. It is set by LoadDSCIMG and read by every text getter.
    /// </summary>
    private int m_SelectLanguage;
    private string m_strDSCIMGFIlename;
    /// <summary>
    /// Keeps its default DateTime when the tag is absent or does not parse, and the two string
    /// forms below then stay null.
    /// </summary>
    private DateTime m_ExifOrgDateTime;
    private string m_strExifOrgDateTime;
    private string m_strExifOrgDateTimeTrans;
    /// <summary>
    /// Stays null when the image has no tag 0, even if the position tags are present.
    /// </summary>
    private string m_strExifGpsVersion;
    // Latitude
    private int m_ulExifGPS_Degree_Latitude;
    /// <summary>
    /// Whole minutes from integer division of the stored rational; a fractional part is dropped
    /// here but still counted in the decimal value.
    /// </summary>
    private uint m_ulExifGPS_Min_Latitude;
    /// <summary>
    /// Seconds numerator and denominator exactly as stored in the file; the real seconds value is
    /// their quotient.
    /// </summary>
    private uint m_ulExifGPS_Sec_Latitude;
    private uint m_ulExifGPS_Sec_Latitude_Ratio;
    /// <summary>
    /// Signed decimal degrees, negative for S; get_DwExifGPS_Latitude rounds it for output.
    /// </summary>
    private double m_dwExifGPS_Latitude;
    private string m_strExifNorSLatitude;
    private string m_strExifGpsLatitude;
    // Longitude
    private int m_ulExifGPS_Degree_Longitude;
    private uint m_ulExifGPS_Min_Longitude;
    private uint m_ulExifGPS_Sec_Longitude;
    private uint m_ulExifGPS_Sec_Longitude_Ratio;
    private double m_dwExifGPS_Longitude;
    private string m_strExifEorWLongitude;
    private string m_strExifGpsLongitude;

    /// <summary>
    /// Opened inside SaveAs and released there; ReleaseImages covers whatever a caller leaves in
    /// these public fields.
    /// </summary>
    public Image m_imgSourceImage;
    public Image m_imgSourceThumbnailImage;
    /// <summary>
    /// Never set by this class; callers set it along with the RMC fields below, and SaveAs writes
    /// nothing until it is true.
    /// </summary>
    public bool m_bhasMatchRMCItem;
    public DateTime m_RMCDateTime;
    // Latitude
    public int m_ulRMCDegree_Latitude;
    public uint m_ulRMCMin_Latitude;
    /// <summary>
    /// Seconds in tenths: the getters divide by 10 and SaveAs writes it over a denominator of 10,
    /// so 345 means 34.5 seconds.
    /// </summary>
    public uint m_ulRMCSec_Latitude;
    public uint m_ulRaw_RMCSec_Latitude;
    // Longitude
    public int m_ulRMCDegree_Longitude;
    public uint m_ulRMCMin_Longitude;
    public uint m_ulRMCSec_Longitude;
    public uint m_ulRaw_RMCSec_Longitude;

    public DSCIMGGPS()
        // Note: constructor has an empty body.
    {
    }

    // If the class contains any disposable member variables,
    // make sure the Dispose method calls their Dispose methods.
    private void ReleaseImages()
    {
        // Each image is disposed and nulled, so a second Dispose call finds nothing left to
        // release.
        if (m_imgSourceImage != null)
        { m_imgSourceImage.Dispose(); m_imgSourceImage = null; }
        if (m_imgSourceThumbnailImage != null)
        { m_imgSourceThumbnailImage.Dispose(); m_imgSourceThumbnailImage = null; }
    }
    // Note: your class can override the Dispose that can be
    // called to clean up resources and 
    // avoid waiting for the garbage collector to call the destructor. 
    protected virtual void Dispose(bool disposing)
    {
        // If disposing equals true, dispose of all owned managed resources.
        if (disposing)
        {
            ReleaseImages();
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

    // Language : 0 : English, otherwise Chinese
    public bool LoadDSCIMG(string strFileName, int SelectLanguage)
    {
        // Recorded before the load attempt so SaveAs can reopen the file later, because the image
        // itself is not kept.
        m_strDSCIMGFIlename = strFileName;
        m_SelectLanguage = SelectLanguage;
        Image tmpImage;
        try
        {
            // Any exception from opening the file becomes a false result; the filename and
            // language have already been replaced by then.
            tmpImage = Image.FromFile(strFileName);
        }
        catch (Exception)
        {
            return false;
        }
        try
        {
            // The id list is checked before each GetPropertyItem call because GetPropertyItem
            // throws when the id is absent.
            int[] propIds = tmpImage.PropertyIdList;
            if (Array.IndexOf(propIds, 36867) >= 0)     // DateTimeOriginal "yyyy:MM:dd HH:mm:ss"
            {
                // EXIF ASCII values end in a null byte, which is trimmed so the exact-format parse
                // sees only the text.
                string strDateTime = System.Text.Encoding.ASCII.GetString(tmpImage.GetPropertyItem(36867).Value).TrimEnd('\0');
                // The colons are quoted so they match literally, whatever time separator the
                // culture uses.
                if (DateTime.TryParseExact(strDateTime, "yyyy':'MM':'dd HH':'mm':'ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out m_ExifOrgDateTime))
                {
                    m_strExifOrgDateTime = strDateTime;
                    // The same instant with slashes between the date fields, the layout
                    // get_strRMCDateTime also produces.
                    m_strExifOrgDateTimeTrans = m_ExifOrgDateTime.ToString("yyyy'/'MM'/'dd HH':'mm':'ss", DateTimeFormatInfo.InvariantInfo);
                }
            }
            // All four position tags must exist; a file with only some of them is treated as
            // having no GPS data.
            m_bhasGPSTag = (Array.IndexOf(propIds, 1) >= 0) && (Array.IndexOf(propIds, 2) >= 0) && (Array.IndexOf(propIds, 3) >= 0) && (Array.IndexOf(propIds, 4) >= 0);
            if (m_bhasGPSTag)
            {
                if (Array.IndexOf(propIds, 0) >= 0)
                {
                    byte[] bVersion = tmpImage.GetPropertyItem(0).Value;
                    m_strExifGpsVersion = bVersion[0] + "." + bVersion[1] + "." + bVersion[2] + "." + bVersion[3];
                }
                // Only the first byte of each reference is kept, giving the single letter that
                // ReadExifGPSPosition compares to set the sign.
                m_strExifNorSLatitude = System.Text.Encoding.ASCII.GetString(tmpImage.GetPropertyItem(1).Value, 0, 1);
                m_strExifEorWLongitude = System.Text.Encoding.ASCII.GetString(tmpImage.GetPropertyItem(3).Value, 0, 1);
                m_strExifGpsLatitude = ReadExifGPSPosition(tmpImage.GetPropertyItem(2).Value, m_strExifNorSLatitude, out m_ulExifGPS_Degree_Latitude,
                    out m_ulExifGPS_Min_Latitude, out m_ulExifGPS_Sec_Latitude, out m_ulExifGPS_Sec_Latitude_Ratio, out m_dwExifGPS_Latitude);
                m_strExifGpsLongitude = ReadExifGPSPosition(tmpImage.GetPropertyItem(4).Value, m_strExifEorWLongitude, out m_ulExifGPS_Degree_Longitude,
                    out m_ulExifGPS_Min_Longitude, out m_ulExifGPS_Sec_Longitude, out m_ulExifGPS_Sec_Longitude_Ratio, out m_dwExifGPS_Longitude);
            }
        }
        finally
        {
            // The image is disposed on success and when a property read throws, so the file is not
            // left open; such exceptions still reach the caller.
            tmpImage.Dispose();
        }
        return true;
    }

    // Three little-endian rationals (degree, minute, second); returns the position as text, as get_strRMCLatitude/Longitude write it.
    private string ReadExifGPSPosition(byte[] bmem, string strRef, out int nDegree, out uint ulMin, out uint ulSec, out uint ulSecRatio, out double dwPosition)
    {
        // Six values: numerator and denominator for degrees, minutes and seconds, read at byte
        // offsets 0, 4, 8, 12, 16 and 20.
        uint[] ulRational = new uint[6];
        for (int c0 = 0; c0 < 6; c0++)
        {
            ulRational[c0] = BitConverter.ToUInt32(bmem, c0 * 4);
        }
        // Example: 25/1, 2/1, 3456/100 gives ulDegree 25, ulMin 2, dwSec 34.56 and dwPosition 25 +
        // 2/60 + 34.56/3600 = 25.0429333.
        uint ulDegree = ulRational[0] / ulRational[1];
        ulMin = ulRational[2] / ulRational[3];
        ulSec = ulRational[4];
        ulSecRatio = ulRational[5];
        double dwSec = (double)ulSec / ulSecRatio;
        // Unlike ulMin, the decimal value uses full division of each rational, so a fractional
        // minute still counts here.
        dwPosition = (double)ulRational[0] / ulRational[1] + (double)ulRational[2] / ulRational[3] / 60.0 + dwSec / 3600.0;
        nDegree = (int)ulDegree;
        // Degree : +  N / E     -  S / W
        if ((strRef == "S") || (strRef == "W"))
        {
            // Only the signed outputs are negated; the returned text prints the unsigned ulDegree
            // after the direction letter.
            nDegree = -nDegree;
            dwPosition = -dwPosition;
        }
        if (m_SelectLanguage == 0)
        {
            return strRef + " " + Convert.ToString(ulDegree) + " deg. " + Convert.ToString(ulMin) + " min. " + Convert.ToString(dwSec) + " sec. ";
        }
        // The reference letter's index in "NSEW" selects the Chinese direction character at the
        // same index.
        return "北南東西".Substring("NSEW".IndexOf(strRef), 1) + " " + Convert.ToString(ulDegree) + "度 " + Convert.ToString(ulMin) + "分 " + Convert.ToString(dwSec) + "秒 ";
    }

    public string get_DSCIMGfilename()
    {
        return m_strDSCIMGFIlename;
    }
    public bool hasGPSTag()
    {
        return m_bhasGPSTag;
    }
    public DateTime get_ExifOrg_DateTime()
    {
        return m_ExifOrgDateTime;
    }
    public string get_ExifOrgDateTime()
    {
        return m_strExifOrgDateTime;
    }
    public string get_ExifOrgDateTimeTrans()
    {
        return m_strExifOrgDateTimeTrans;
    }
    public string get_ExifGpsLatitude()
    {
        return m_strExifGpsLatitude;
    }
    public string get_DwExifGPS_Latitude()
    {
        double tLatitude, ExifGPSLatitude;
        if (m_dwExifGPS_Latitude < 0)
        {
            ExifGPSLatitude = -m_dwExifGPS_Latitude;
        }
        else
        {
            ExifGPSLatitude = m_dwExifGPS_Latitude;
        }
        // Rounds the magnitude half-up to six decimals by adding 0.5 and truncating to uint:
        // 25.0429333 becomes 25042933.8, then 25042933, then 25.042933. The sign is restored
        // afterwards so south values round the same way as north.
        tLatitude = ((uint)(ExifGPSLatitude * 1000000 + 0.5) / 1000000.0);  /// 10 ^ 6
        if (m_dwExifGPS_Latitude < 0)
        {
            tLatitude = -tLatitude;
        }
        // Invariant culture keeps a period as the decimal separator whatever the system locale, so
        // the text can serve as a number literal.
        return Convert.ToString(tLatitude, CultureInfo.InvariantCulture);
    }
    public string get_ExifGpsLongitude()
    {
        return m_strExifGpsLongitude;
    }
    public string get_DwExifGPS_Longitude()
    {
        double tLongitude, ExifGPSLongitude;
        if (m_dwExifGPS_Longitude < 0)
        {
            ExifGPSLongitude = -m_dwExifGPS_Longitude;
        }
        else
        {
            ExifGPSLongitude = m_dwExifGPS_Longitude;
        }
        // Same half-up six-decimal rounding as the latitude getter, applied to the longitude.
        tLongitude = ((uint)(ExifGPSLongitude * 1000000 + 0.5) / 1000000.0);  /// 10 ^ 6
        if (m_dwExifGPS_Longitude < 0)
        {
            tLongitude = -tLongitude;
        }
        return Convert.ToString(tLongitude, CultureInfo.InvariantCulture);
    }
    /// Real time field of GPSMap : BEGIN
    public DateTime get_MatchRMCDateTime()
    {
        if (m_bhasMatchRMCItem == true)
        {
            return m_RMCDateTime;
        }
        // A default DateTime stands for no matched record.
        return new DateTime();
    }

    public string get_strRMCDateTime()
    {
        if (m_bhasMatchRMCItem == true)
        {
            // Same slash layout as m_strExifOrgDateTimeTrans.
            return m_RMCDateTime.ToString("yyyy'/'MM'/'dd HH':'mm':'ss", DateTimeFormatInfo.InvariantInfo);
        }
        return null;
    }
    public string get_strRMCLatitude()
    {
        if (m_bhasMatchRMCItem == true)
        {
            string strReturn;
            // The sign carries the hemisphere; only the magnitude is printed after the letter.
            int tmpDegreeLatitude = m_ulRMCDegree_Latitude;
            string strNInEn, strSInEn, strDegInEn, strMinInEn, strSecInEn;
            if (m_SelectLanguage == 0)
            {
                strNInEn = "N ";
                strSInEn = "S ";
                strDegInEn = " deg. ";
                strMinInEn = " min. ";
                strSecInEn = " sec. ";
            }
            else
            {
                strNInEn = "北 ";
                strSInEn = "南 ";
                strDegInEn = "度 ";
                strMinInEn = "分 ";
                strSecInEn = "秒 ";
            }
            // Degree_Latitude : +  N     -  S
            if (tmpDegreeLatitude > 0)
            { strReturn = strNInEn; }
            else
            { strReturn = strSInEn; tmpDegreeLatitude = -tmpDegreeLatitude; }

            strReturn = strReturn + Convert.ToString((uint)tmpDegreeLatitude);
            strReturn = strReturn + strDegInEn;
            strReturn = strReturn + Convert.ToString(m_ulRMCMin_Latitude);
            strReturn = strReturn + strMinInEn;
            // Tenths converted to seconds, so 345 prints as 34.5.
            strReturn = strReturn + Convert.ToString(m_ulRMCSec_Latitude / 10.0);
            strReturn = strReturn + strSecInEn;
            return strReturn;
        }
        return null;              
    }
    public string get_DwRMCLatitude()
    {
        // Reads the fields whether or not m_bhasMatchRMCItem is set; fields still at zero give
        // "0".
        int tmpdwDegreel = m_ulRMCDegree_Latitude;
        double dwRMCLatitude, tmpdwDegree;
        if (tmpdwDegreel == 0)
        {
            tmpdwDegree = 0;
        }
        else if (tmpdwDegreel < 0)
        {
            tmpdwDegree = -tmpdwDegreel;
        }
        else
        {
            tmpdwDegree = tmpdwDegreel;
        }
        // Example: 25 degrees, 2 minutes and 345 tenths give 25 + 0.0333333 + 0.0095833 =
        // 25.0429167, which the add-0.5-and-truncate step turns into 25.042917.
        dwRMCLatitude = ((int)((((m_ulRMCMin_Latitude) / 60.0) + tmpdwDegree + (m_ulRMCSec_Latitude / 10.0 / 3600.0)) * 1000000 + 0.5) / 1000000.0);
        if (tmpdwDegreel < 0)
        {
            dwRMCLatitude = -dwRMCLatitude;
        }
        return Convert.ToString(dwRMCLatitude, CultureInfo.InvariantCulture);
    }
    public string get_strRMCLongitude()
    {
        if (m_bhasMatchRMCItem == true)
        {
            string strReturn;
            int tmpDegreeLongitude = m_ulRMCDegree_Longitude;
            string strEInEn, strWInEn, strDegInEn, strMinInEn, strSecInEn;
            // Language : 0 : English, otherwise Chinese
            if (m_SelectLanguage == 0)
            {
                strEInEn = "E ";
                strWInEn = "W ";
                strDegInEn = " deg. ";
                strMinInEn = " min. ";
                strSecInEn = " sec. ";
            }
            else
            {
                strEInEn = "東 ";
                strWInEn = "西 ";
                strDegInEn = "度 ";
                strMinInEn = "分 ";
                strSecInEn = "秒 ";
            }
            // Degree_Longitude : +   E     -   W
            if (tmpDegreeLongitude > 0)
            { strReturn = strEInEn; }
            else
            { strReturn = strWInEn; tmpDegreeLongitude = -tmpDegreeLongitude; }

            strReturn = strReturn + Convert.ToString((uint)tmpDegreeLongitude);
            strReturn = strReturn + strDegInEn;
            strReturn = strReturn + Convert.ToString(m_ulRMCMin_Longitude);
            strReturn = strReturn + strMinInEn;
            strReturn = strReturn + Convert.ToString(m_ulRMCSec_Longitude / 10.0);
            strReturn = strReturn + strSecInEn;
            return strReturn;
        }
        return null;
    }
    public string get_DwRMCLongitude()
    {
        int tmpdwDegreel = m_ulRMCDegree_Longitude;
        double dwRMCLongitude, tmpdwDegree;
        if (tmpdwDegreel == 0)
        {
            tmpdwDegree = 0;
        }
        else if (tmpdwDegreel < 0)
        {
            tmpdwDegree = -tmpdwDegreel;
        }
        else
        {
            tmpdwDegree = tmpdwDegreel;
        }
        // Same calculation and rounding as get_DwRMCLatitude, for longitude.
        dwRMCLongitude = ((int)((((m_ulRMCMin_Longitude) / 60.0) + tmpdwDegree + (m_ulRMCSec_Longitude / 10.0 / 3600.0)) * 1000000 + 0.5) / 1000000.0);
        if (tmpdwDegreel < 0)
        {
            dwRMCLongitude = -dwRMCLongitude;
        }
        return Convert.ToString(dwRMCLongitude, CultureInfo.InvariantCulture);
    }
    /// Real time field of GPSMap : END
    public bool SaveAs(string strFileName)
    {
        // An empty name or no matched track point returns false without opening or writing any
        // file.
        if ((strFileName != "") && (m_bhasMatchRMCItem == true))
        {
            byte[] bmem = new Byte[24];
            PropertyItem propItem;

            // Reopens the source from the name recorded by LoadDSCIMG.
            m_imgSourceImage = Image.FromFile(m_strDSCIMGFIlename);

            // PropertyItem has no public constructor, so this existing item serves as a template.
            // Its Id, Len, Type and Value are overwritten for each GPS tag in turn, and the same
            // buffer is refilled for each tag.
            propItem = m_imgSourceImage.GetPropertyItem(36867);       // for 依原始影像 tag=36867 as DateTime .
            propItem.Id = 0;
            propItem.Len = 4;
            // Type codes follow EXIF/TIFF: 1 BYTE, 2 ASCII, 5 RATIONAL. Tag 0 is GPSVersionID.
            propItem.Type = 1;
            bmem[0] = 2;  // GPSVersion as 2.2.0.0
            bmem[1] = 2;
            bmem[2] = 0;
            bmem[3] = 0;
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);

            propItem.Id = 1;
            // Tag 1 is GPSLatitudeRef: one ASCII letter plus a null. The degree sign picks the
            // letter, and the magnitude is kept for the rational.
            propItem.Len = 2;
            propItem.Type = 2;
            int tDegree_Latitude = m_ulRMCDegree_Latitude;
            if (tDegree_Latitude > 0) { bmem[0] = 78; bmem[1] = 0; }  // 'N' : 78  'S' : 83
            else { bmem[0] = 83; bmem[1] = 0; tDegree_Latitude = -tDegree_Latitude; }
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------
            propItem.Id = 2;
            propItem.Len = 24;
            propItem.Type = 5;
            // Setting the first byte of each 4-byte group to 1 makes all six little-endian values
            // equal 1, so every numerator and denominator starts at 1.
            for (int c0 = 0; c0 < 24; c0++)
            {
                if ((c0 & 3) == 0) { bmem[c0] = 1; }
                else { bmem[c0] = 0; }
            }
            // A seconds denominator of 10 matches the tenths-of-a-second storage.
            bmem[20] = 10;
            uint tDegree_LatitudeX = (uint)tDegree_Latitude;
            // Degrees go little-endian into bytes 0 to 3 over a denominator of 1; minutes follow
            // at 8 to 11 and seconds at 16 to 19.
            for (int c0 = 0; c0 < 4; c0++)
            {
                bmem[c0] = (byte)(tDegree_LatitudeX % (256));
                tDegree_LatitudeX = (uint)(tDegree_LatitudeX / (256));
            }
            uint tMin_Latitude = m_ulRMCMin_Latitude;
            for (int c1 = 8; c1 < 12; c1++)
            {
                bmem[c1] = (byte)tMin_Latitude;
                tMin_Latitude = (uint)(tMin_Latitude >> 8);  // Minute =
            }
            uint tSec_Latitude = m_ulRMCSec_Latitude;
            for (int c2 = 16; c2 < 20; c2++)
            {
                bmem[c2] = (byte)tSec_Latitude;
                tSec_Latitude = (uint)(tSec_Latitude >> 8);  // Seconds =
            }
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
          //-----------
            propItem.Id = 3;
            // Tag 3 is GPSLongitudeRef, built like tag 1 with E or W.
            propItem.Len = 2;
            propItem.Type = 2;
            int tDegree_Longitude = m_ulRMCDegree_Longitude;
            if (tDegree_Longitude > 0) { bmem[0] = 69; bmem[1] = 0; }  // 'E' : 69 'W' : 87
            else { bmem[0] = 87; bmem[1] = 0; tDegree_Longitude = -tDegree_Longitude; }
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------
            propItem.Id = 4;
            // Tag 4 is GPSLongitude, laid out exactly like tag 2.
            propItem.Len = 24;
            propItem.Type = 5;
            for (int c3 = 0; c3 < 24; c3++)
            {
                if ((c3 & 3) == 0) { bmem[c3] = 1; }
                else { bmem[c3] = 0; }
            }
            bmem[20] = 10;
            uint tDegree_LongitudeX = (uint)tDegree_Longitude;
            for (int c4 = 0; c4 < 4; c4++)
            {
                bmem[c4] = (byte)(tDegree_LongitudeX % (256));
                tDegree_LongitudeX = (uint)(tDegree_LongitudeX / (256));
            }
            uint tMin_Longitude = m_ulRMCMin_Longitude;
            for (int c5 = 8; c5 < 12; c5++)
            {
                bmem[c5] = (byte)tMin_Longitude;
                tMin_Longitude = (uint)(tMin_Longitude >> 8);  // Minute =
            }
            uint tSec_Longitude = m_ulRMCSec_Longitude;
            for (int c6 = 16; c6 < 20; c6++)
            {
                bmem[c6] = (byte)tSec_Longitude;
                tSec_Longitude = (uint)(tSec_Longitude >> 8);  // Sec =  m_ulRMCSec_Longitude
            }
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------
            propItem.Id = 7;
            // Tag 7 is GPSTimeStamp: hour, minute and second as rationals. The reset loop also
            // puts bmem[20] back to 1, so the seconds here are whole.
            propItem.Len = 24;
            propItem.Type = 5;
            for (int c7 = 0; c7 < 24; c7++)
            {
                if ((c7 & 3) == 0) { bmem[c7] = 1; }
                else { bmem[c7] = 0; }
            }
            uint tHour = (uint)m_RMCDateTime.Hour;
            for (int c8 = 0; c8 < 4; c8++)
            {
                bmem[c8] = (byte)tHour;
                tHour = (uint)(tHour >> 8);
            }
            uint tMinute = (uint)m_RMCDateTime.Minute;
            for (int c9 = 8; c9 < 12; c9++)
            {
                bmem[c9] = (byte)tMinute;
                tMinute = (uint)(tMinute >> 8);
            }
            uint tSecond = (uint)m_RMCDateTime.Second;
            for (int c10 = 16; c10 < 20; c10++)
            {
                bmem[c10] = (byte)tSecond;
                tSecond = (uint)(tSecond >> 8);
            }
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------
            propItem.Id = 9;
            // Tag 9 is GPSStatus, a single ASCII letter.
            propItem.Len = 2;
            propItem.Type = 2;
            bmem[0] = 65;  // "A"
            bmem[1] = 0;
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------
            propItem.Id = 18;
            // Tag 18 is GPSMapDatum; the length 7 counts six letters plus the terminating null.
            propItem.Len = 7;
            propItem.Type = 2;
            bmem[0] = 87;   // "WGS-84"
            bmem[1] = 71;
            bmem[2] = 83;
            bmem[3] = 45;
            bmem[4] = 56;
            bmem[5] = 52;
            bmem[6] = 0;
            propItem.Value = bmem;
            m_imgSourceImage.SetPropertyItem(propItem);
            //-----------

            try
            {
                // The image is disposed and nulled on success and on failure, so nothing stays
                // held after SaveAs returns.
                m_imgSourceImage.Save(strFileName);
                m_imgSourceImage.Dispose();
                m_imgSourceImage = null;
            }
            catch (Exception)
            {
                m_imgSourceImage.Dispose();
                m_imgSourceImage = null;
                return false;
            }
            return true;
        }
        return false;
    }	
}
