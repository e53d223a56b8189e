/*
 * Holds the state behind a commercial-cutting page: the source Uri, its duration, the video start
 * and end times and a list of timeline cuttings. Each scalar setter stores the value and then
 * raises PropertyChanged under the property's name. The cuttings are reached only through the live
 * list, so changes to that list raise no event. Clean resets all five values in place without
 * notifying listeners.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MovieStudio.TimelinePanel;
using Peru;

namespace MovieStudio.CutCommercial.Classes
{
  public class CutCommercialsPageData : INotifyPropertyChanged
  {
    //  Events brauchen wir
    //
    public event PropertyChangedEventHandler PropertyChanged;

    Uri     m_SourceFilename;
    double  m_fDuration;
    double  m_fVideoStartTime;
    double  m_fVideoEndTime;

    /// <summary>
    /// Listeners get no PropertyChanged here, so anything bound to these properties keeps the old
    /// values until a setter runs again.
    /// </summary>
    public void Clean()
    {
      //  Alle Daten weg...
      //
      m_SourceFilename  = null;
      m_fDuration       = 0.0;
      // Empties the same list instance that Cuttings returns instead of replacing it, so
      // references callers already hold stay valid and see it empty.
      m_aCuttings.Clear();
      m_fVideoStartTime = 0.0;
      m_fVideoEndTime   = 0.0;
    }

    /// <summary>
    ///   Start of video on source
    /// </summary>
    public double VideoStartTime
    {
        get { return m_fVideoStartTime; }
        set 
        { 
          m_fVideoStartTime = value; 
          firePropertyChanged("VideoStartTime"); 
        }
    }

    /// <summary>
    ///   End of video on source
    /// </summary>
    public double VideoEndTime
    {
      get { return m_fVideoEndTime; }
      set
      {
        m_fVideoEndTime = value;
        firePropertyChanged("VideoEndTime");
      }
    }

    /// <summary>
    ///   Cutting list for the timeline
    /// </summary>
    public List<AdvCuttingTimelinePanel.Cutting> Cuttings
    {
      // Returns the live list, not a copy; adding or removing cuttings through it raises no
      // PropertyChanged.
      get { return m_aCuttings; }
    }

    /// <summary>
    ///   Source filename
    /// </summary>
    public Uri SourceFilename
    {
      get { return m_SourceFilename; }
      set
      {
        m_SourceFilename = value;
        firePropertyChanged("SourceFilename");
      }
    }

    /// <summary>
    ///   Source duration
    /// </summary>
    public double SourceDuration
    {
      get { return m_fDuration; }
      set
      {
        m_fDuration = value;
        firePropertyChanged("SourceDuration");
      }
    }

    private void firePropertyChanged(string sName)
    {
      // With no subscriber the event is null, and raising is skipped.
      if(PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(sName));
    }

    /// <summary>
    /// Created with the object and never reassigned, so Cuttings never returns null.
    /// </summary>
    List<AdvCuttingTimelinePanel.Cutting> m_aCuttings = new List<AdvCuttingTimelinePanel.Cutting>();
  }
}
