using System;

/// <summary>
/// One RMC fix from an NMEA log. The fields mirror the RMC fields of DSCIMGGPS.
/// </summary>
class NMEALogRMCItem : IDisposable
{
    public DateTime m_RMCDateTime;
    public int m_ulRMCDegree_Latitude;
    public uint m_ulRMCMin_Latitude;
    public uint m_ulRMCSec_Latitude;
	public uint m_ulRaw_RMCSec_Latitude;
    public int m_ulRMCDegree_Longitude;
    public uint m_ulRMCMin_Longitude;
    public uint m_ulRMCSec_Longitude;
    public uint m_ulRaw_RMCSec_Longitude;
        // Special attributes *****************************
    // Time matched object~~~~~~~~~~~~~~~~~~
    // BUT,the "parentLogFile" field is no necessary in NMEALogRMCItem class.
    public NMEALogFileItem m_parentLogFileIndex;  // "parentLogFile" Index key of NMEALogFileItem object
    public bool m_fPositionMark;

    public NMEALogRMCItem()
	{
		this.m_fPositionMark = false;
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
