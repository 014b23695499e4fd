using System;

/// <summary>
/// Latitude and longitude stay strings; the map page writes them unchanged, so they need a decimal
/// point whatever the culture.
/// </summary>
class GoogleMapPicsItem : IDisposable
{
    public string m_strDSCIMGFIlename;
    public string m_strExifGPS_dwLatitude;
    public string m_strExifGPS_dwLongitude;

    public GoogleMapPicsItem()
        // Note: constructor has an empty body.
    {
    }

    // Note: your class can override the Dispose that can be
    // called to clean up resources and 
    // avoid waiting for the garbage collector to call the destructor. 
    protected virtual void Dispose(bool disposing)
    {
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
