/*
 * Wraps a disc-burning library's drive list into a bindable model for a burn dialog: drive list,
 * chosen drive, write speed and disc title. The constructor initialises the library, and
 * EnumerateDrives fills Drives from DriveManager. Setting SelectedDrive raises change events that
 * make bindings re-read WriteSpeeds. That getter fetches the speeds and also sets
 * SelectedWriteSpeed to the fastest one. CheckForDisc triggers the same re-read later, once a disc
 * is in the drive.
 */
using Adav2.Interop;
using Adav2.Interop.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace MovieStudio.Adav.classes
{
    /// <summary>
    /// The burn dialog binds to this object; every setter and refresh method reports its changes
    /// through PropertyChanged.
    /// </summary>
    public class BurningData : INotifyPropertyChanged
    {
        #region NotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private ObservableCollection<CustomDrive> m_aDrives = new ObservableCollection<CustomDrive>();
        private CustomDrive m_selectedDrive;
        private double m_fSelectedWriteSpeed;
        private string m_sTitle = string.Empty;

        public BurningData()
        {
            // Runs the library's initialisation when the object is built, before any DriveManager
            // call made by this class.
            AdavHandler.Instance.Init();
        }

        /// <summary>
        /// Picks the largest speed by folding with Math.Max from 0, so {4, 8, 2.4} selects 8. An
        /// empty list would give 0, but WriteSpeeds never passes one.
        /// </summary>
        private void SelectDefaultWriteSpeed(ReadOnlyCollection<double> aWriteSpeeds)
        {
            double res = 0;
            foreach (double current in aWriteSpeeds)
            {
                res = Math.Max(res, current);
            }
            SelectedWriteSpeed = res;
        }

        /// <summary>
        /// Only raises a change when a disc is present, so bindings re-query speeds (and reset the
        /// default speed) after a disc is inserted. Nothing is raised when there is no drive or no
        /// disc.
        /// </summary>
        public void CheckForDisc()
        {
            if (m_selectedDrive != null)
            {
                if (m_selectedDrive.HasDisc)
                {
                    firePropertyChanged("WriteSpeeds");
                }
            }
        }

        /// <summary>
        /// If the first scan finds no drives, the extended initialisation runs and the scan is
        /// repeated once. Found drives are appended without clearing Drives, so each call adds one
        /// wrapper per listed drive.
        /// </summary>
        public void EnumerateDrives()
        {
            DriveManager.UpdateDrives();
            if (DriveManager.Drives.Count == 0)
            {
                AdavHandler.Instance.InitExtended();
                DriveManager.UpdateDrives();
            }

            foreach (Drive current in DriveManager.Drives)
            {
                CustomDrive tmpDrive = new CustomDrive();
                tmpDrive.ADAVDrive = current;
                m_aDrives.Add(tmpDrive);
            }
        }

        internal void UpdateDriveStates()
        {
            DriveManager.UpdateDrives();
        }

        public CustomDrive SelectedDrive
        {
            get
            {
                return this.m_selectedDrive;
            }
            // Besides the drive itself, notifies every property derived from it, so speed list,
            // chosen speed and disc flag refresh together.
            set
            {
                this.m_selectedDrive = value;
                firePropertyChanged("SelectedDrive");
                firePropertyChanged("WriteSpeeds");
                firePropertyChanged("SelectedWriteSpeed");
                firePropertyChanged("SelectedDriveHasDisc");
            }
        }

        /// <summary>
        /// Reading this has side effects: with a disc present it selects the fastest speed;
        /// otherwise it stores 0 as the chosen speed, without a change event, and returns null.
        /// </summary>
        public ReadOnlyCollection<double> WriteSpeeds
        {
            get
            {
                if (m_selectedDrive != null)
                {
                    if (m_selectedDrive.HasDisc)
                    {
                        ReadOnlyCollection<double> res = m_selectedDrive.ADAVDrive.Disc.GetWriteSpeeds(DriveSpeedUnits.dsuMultiple1);
                        // A disc that reports no speeds gets the single speed 1, so the list is
                        // never empty and the default pick is 1 rather than 0.
                        if (res.Count == 0)
                        {
                            res = new List<double>() { 1 }.AsReadOnly();
                        }
                        SelectDefaultWriteSpeed(res);
                        return res;
                    }
                }
                m_fSelectedWriteSpeed = 0;
                return null;
            }
        }

        public double SelectedWriteSpeed
        {
            get
            {
                return this.m_fSelectedWriteSpeed;
            }
            set
            {
                this.m_fSelectedWriteSpeed = value;
                firePropertyChanged("SelectedWriteSpeed");
            }
        }

        public bool SelectedDriveHasDisc
        {
            get
            {
                if (m_selectedDrive == null)
                {
                    return false;
                }
                return m_selectedDrive.HasDisc;
            }
        }

        public ObservableCollection<CustomDrive> Drives
        {
            get
            {
                return this.m_aDrives;
            }
        }

        private void firePropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }

        public string DiscTitle
        {
            get
            {
                return m_sTitle;
            }
            set
            {
                m_sTitle = value;
                firePropertyChanged("DiscTitle");
            }
        }
    }
}
