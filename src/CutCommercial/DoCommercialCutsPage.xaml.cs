/*
 * A wizard page where the user marks commercials to remove from one source video. On forward entry
 * it loads the shared cut data into the cutting control, and on forward exit it writes that data
 * back. Entering forward builds a video item for the source, restores the start and end trim and
 * the cuts, and proposes default cuts when nothing was set. Leaving forward copies the control's
 * trim and cuts into the page data and turns the kept spans between cuts into video items with
 * audio fades for the output page. Leaving backward clears the control and the page data.
 */
using MovieStudio.Classes;
using MovieStudio.CutCommercial.Classes;
using MovieStudio.Interop.ItemData;
using MovieStudio.Output.Classes;
using MovieStudio.TimelinePanel;
using System;
using System.Collections.Generic;
using System.Windows;
using LangUtil = Ash_Lang2.Interop.Lang;

namespace MovieStudio.CutCommercial
{
    /// <summary>
    /// Interaction logic for DoCommercialCutsPage.xaml
    /// </summary>
    public partial class DoCommercialCutsPage : MovieStudio.Controls.BaseWizardPage
    {
        private CutCommercialsPageData m_data;
        private OutputPageData m_outputPageData;
        /// <summary>
        /// Held weakly so the page does not keep the wizard alive. Wizard returns null once the
        /// wizard is collected, and it throws if the setter never ran.
        /// </summary>
        private WeakReference m_wizard;

        public DoCommercialCutsPage(CutCommercialsPageData data, OutputPageData outputPageData, MovieStudio.Controls.WizardTitle.WizardTitleData wizardTitleData)
            : base(wizardTitleData)

        {
            InitializeComponent();

            m_data = data;
            m_outputPageData = outputPageData;
        }

        /// <summary>
        /// Stops playback on any navigation and never blocks leaving.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            cuttingControl.Stop();
            return true;
        }

        public override String HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDCutCommercialsCutCommercialsPage;
            }
        }

        public override Common.IWizardPage Next { get; set; }

        public override Common.IWizardPage Prev { get; set; }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
        }

        public Common.Wizard.Interfaces.IWizard Wizard
        {
            get
            {
                return (Common.Wizard.Interfaces.IWizard)m_wizard.Target;
            }
            set
            {
                m_wizard = new WeakReference(value);
            }
        }

        /// <summary>
        /// Auto-save is allowed only while this page is shown; OnLeave turns it off again. Wizard
        /// must be set before this runs.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            MainWindow.Instance.AutoSaveAllowed = true;
            Wizard.ShowNavigationControl(true);
            if (nextPage)
            {
                VideoItemData vItem = new VideoItemData();
                vItem.Init(m_data.SourceFilename, m_data.SourceDuration);
                vItem.Duration = m_data.SourceDuration;

                cuttingControl.Init(vItem);

                cuttingControl.cuttingTimelinePanel.ClearCuts();
                cuttingControl.cuttingTimelinePanel.VideoSourceDuration = m_data.SourceDuration;
                cuttingControl.cuttingTimelinePanel.VideoStartTime = m_data.VideoStartTime;
                // A stored end time under 0.01 means no end trim was saved, so the full source
                // duration is used.
                if (Math.Abs(m_data.VideoEndTime) < 0.01)
                {
                    cuttingControl.cuttingTimelinePanel.VideoEndTime = m_data.SourceDuration;
                }
                else
                {
                    cuttingControl.cuttingTimelinePanel.VideoEndTime = m_data.VideoEndTime;
                }
                for (int i = 0; i < m_data.Cuttings.Count; ++i)
                {
                    cuttingControl.cuttingTimelinePanel.AddCut(m_data.Cuttings[i]);
                }
                // Default cuts are proposed only when the trim spans the whole source and there
                // are no cuts, as on a first visit or with untouched data.
                if (Math.Abs(cuttingControl.cuttingTimelinePanel.VideoStartTime) < 0.001 &&
                    Math.Abs(cuttingControl.cuttingTimelinePanel.VideoEndTime - m_data.SourceDuration) < 0.001 &&
                    m_data.Cuttings.Count == 0)
                {
                    addDefaultCuts();
                }

                // Overlay counts, overlays and zoom are refreshed after all cuts, including any
                // defaults, are in place.
                cuttingControl.cuttingTimelinePanel.CorrectControlOverlayCounts();
                cuttingControl.cuttingTimelinePanel.UpdateOverlays();
                cuttingControl.cuttingTimelinePanel.ZoomToFit();
            }
        }

        /// <summary>
        /// Trims the first and last twentieth of the source and places cuts of plus or minus one
        /// fifteenth of its length around evenly spaced points. Over 7200 it uses three points at
        /// the quarters, over 3600 two points at the thirds, and over 1200 one point at the middle;
        /// otherwise it adds only the trim. For example, 5400 gives a trim of 270 at each end, a
        /// half-width of 360, and cuts at 1440–2160 and 3240–3960.
        /// </summary>
        private void addDefaultCuts()
        {
            double startTime = m_data.SourceDuration / 20;

            cuttingControl.cuttingTimelinePanel.VideoStartTime = startTime;
            cuttingControl.cuttingTimelinePanel.VideoEndTime = m_data.SourceDuration - startTime;

            double commercialDuration = m_data.SourceDuration / 15;

            if (m_data.SourceDuration > 7200)
            {
                for (int i = 1; i <= 3; ++i)
                {
                    AdvCuttingTimelinePanel.Cutting c = new AdvCuttingTimelinePanel.Cutting();
                    c.fStartTime = m_data.SourceDuration * i / 4 - commercialDuration;
                    c.fEndTime = m_data.SourceDuration * i / 4 + commercialDuration;
                    cuttingControl.cuttingTimelinePanel.AddCut(c);
                }
            }
            else if (m_data.SourceDuration > 3600)
            {
                for (int i = 1; i <= 2; ++i)
                {
                    AdvCuttingTimelinePanel.Cutting c = new AdvCuttingTimelinePanel.Cutting();
                    c.fStartTime = m_data.SourceDuration * i / 3 - commercialDuration;
                    c.fEndTime = m_data.SourceDuration * i / 3 + commercialDuration;
                    cuttingControl.cuttingTimelinePanel.AddCut(c);
                }
            }
            else if (m_data.SourceDuration > 1200)
            {
                AdvCuttingTimelinePanel.Cutting c = new AdvCuttingTimelinePanel.Cutting();
                c.fStartTime = m_data.SourceDuration / 2 - commercialDuration;
                c.fEndTime = m_data.SourceDuration / 2 + commercialDuration;
                cuttingControl.cuttingTimelinePanel.AddCut(c);
            }
        }

        public void StopPreview()
        {
            cuttingControl.VideoPreview.Stop();
        }

        /// <summary>
        /// Auto-save is turned off and the preview stopped before the data is captured or cleared.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            MainWindow.Instance.AutoSaveAllowed = false;
            
            StopPreview();

            if (nextPage)
            {
                UpdateInternalData();
            }

            if (!nextPage)
            {
                // clear video items
                cuttingControl.cuttingTimelinePanel.ClearCuts();
                cuttingControl.cuttingTimelinePanel.RemoveAllItems();
                m_data.Clean();
            }
        }

        /// <summary>
        /// Replaces the stored cuts with the control's current ones in index order, keeps its trim,
        /// and rebuilds the output page's items from them.
        /// </summary>
        internal void UpdateInternalData()
        {
            m_data.Cuttings.Clear();
            m_data.VideoStartTime = cuttingControl.cuttingTimelinePanel.VideoStartTime;
            m_data.VideoEndTime = cuttingControl.cuttingTimelinePanel.VideoEndTime;
            for (int i = 0; i < cuttingControl.cuttingTimelinePanel.CuttingCounts; ++i)
            {
                m_data.Cuttings.Add(cuttingControl.cuttingTimelinePanel.GetCut(i));
            }

            m_outputPageData.ItemDatas = createCutCommercialItemDatasFromCuttings();
        }

        /// <summary>
        /// Splits the trimmed source into kept spans. Each item runs from the previous cut's end,
        /// or from the trim start, to the next cut's start. StartTime accumulates the kept
        /// durations so the items lie end to end. Cuts are taken in list order, so they must be
        /// sorted and non-overlapping to give positive durations. For example, a trim of 0–100 with
        /// one cut at 30–40 yields an item covering 0–30 at time 0 and an item covering 40–100 at
        /// time 30.
        /// </summary>
        private List<ItemData> createCutCommercialItemDatasFromCuttings()
        {
            List<ItemData> itemList = new List<ItemData>();

            // With no source file, the output list stays empty.
            if (m_data.SourceFilename == null)
            {
                return itemList;
            }

            double startTime = 0;

            VideoItemData itemData = new VideoItemData();
            itemData.Init(m_data.SourceFilename, m_data.SourceDuration);
            itemData.StartTime = startTime;
            itemData.VideoStartTime = m_data.VideoStartTime;

            for (int i = 0; i < m_data.Cuttings.Count; i++)
            {
                AdvCuttingTimelinePanel.Cutting Cut = m_data.Cuttings[i];

                itemData.Duration = Cut.fStartTime - itemData.VideoStartTime;
                startTime = itemData.StartTime + itemData.Duration;

                addFadeEffects(itemData);

                itemList.Add(itemData);

                itemData = new VideoItemData();
                itemData.Init(m_data.SourceFilename, m_data.SourceDuration);
                itemData.StartTime = startTime;
                itemData.VideoStartTime = Cut.fEndTime;
            }

            // last block
            itemData.Duration = m_data.VideoEndTime - itemData.VideoStartTime;

            addFadeEffects(itemData);

            itemList.Add(itemData);

            return itemList;
        }

        /// <summary>
        /// Adds a fade-in from silence at the item's start and a fade down to half volume over its
        /// last fade duration, softening each cut. The item's Duration must already be set, because
        /// the second fade's start is derived from it.
        /// </summary>
        private void addFadeEffects(VideoItemData data)
        {
            {
                Interop.ItemData.AudioFadeEffect effect = new Interop.ItemData.AudioFadeEffect();
                effect.FromVolume = 0;
                effect.ToVolume = 1;
                effect.StartTime = 0;
                effect.Duration = GlobalDefines.CutCommercialsAudioFadeDurationOnCut;
                data.AddAudioEffect(effect);
            }
            {
                Interop.ItemData.AudioFadeEffect effect = new Interop.ItemData.AudioFadeEffect();
                effect.FromVolume = 1;
                effect.ToVolume = 0.5;
                effect.StartTime = data.Duration - GlobalDefines.CutCommercialsAudioFadeDurationOnCut;
                effect.Duration = GlobalDefines.CutCommercialsAudioFadeDurationOnCut;
                data.AddAudioEffect(effect);
            }
        }

        public override string WizardTitle
        {
            get
            {
                return LangUtil._("MovieStudio.CutCommercial.DoCommercialCutspPage.Wizard.Title", "Cut commercials");
            }
        }

        public override string WizardDescription
        {
            get
            {
                return LangUtil._("MovieStudio.CutCommercial.DoCommercialCutspPage.Wizard.Description", "Please cut the commercials in your video file.");
            }
        }
    }
}
