/*
 * Recomputes timeline positions in place. The first pass lays non-reference items end to end,
 * shortens each transition to at most half of each neighbouring clip, and pulls it back so it
 * overlaps the previous clip. The overlap is recorded in OverlayOffsets for the following clip.
 * The second pass moves each reference item by the same amount as the item it references and trims
 * any that run past the new end. The end position stays in m_fLastOffset for GetTotalDuration.
 */
using System;
using System.Collections.Generic;
using Common.Logging.Classes;
using MovieStudio.Interfaces;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes
{
    class OverlayItemOrganizer : IItemOrganizer
    {
        private double m_fLastOffset;

        // ############################################################################
        private int getPrevVideoOrPictureIndex(List<ItemData> data, int nIndex)
        {
            while (nIndex > 0)
            {
                --nIndex;
                if (utils.IsVideoPictureOrThemeBackgroundItem(data[nIndex]))
                    return nIndex;
                if (utils.IsTransitionItem(data[nIndex]))
                    return -1;
            }
            return -1;
        }

        // --------------------------------------------------------------------
        private int getNextVideoOrPictureIndex(List<ItemData> data, int nIndex)
        {
            while (nIndex < data.Count - 1)
            {
                ++nIndex;
                if (utils.IsVideoPictureOrThemeBackgroundItem(data[nIndex]))
                    return nIndex;
                if (utils.IsTransitionItem(data[nIndex]))
                    return -1;
            }
            return -1;
        }
        // ############################################################################
        public void Organize(List<ItemData> data, out List<System.Windows.Vector> OldPositions, out List<double> OverlayOffsets, out List<bool> ResizeItem)
        {
            try
            {
                OldPositions = new List<System.Windows.Vector>();
                OverlayOffsets = new List<double>();
                ResizeItem = new List<bool>();
                int nCount;
                for (nCount = 0; nCount < data.Count; nCount++)
                {
                    OverlayOffsets.Add(0);
                    ResizeItem.Add(false);
                }
                // für jeden Eintrag ermitteln wie die durchschnittliche Dauer zwischen allen vorigen Items unterschiedlaicher Org-Herkunft
                Dictionary<long, int> UniqueIndex = new Dictionary<long, int>();
                m_fLastOffset = 0;

                for (int nIndex = 0; nIndex < data.Count; ++nIndex)
                {
                    UniqueIndex.Add(data[nIndex].UniqueId, nIndex);
                    // Start times are captured before any item moves, so reference offsets are
                    // measured against the old layout.
                    OldPositions.Add(new System.Windows.Vector(data[nIndex].StartTime, 0));

                    // Wenn das Item kein Reference- Item ist, dann die StartPosition Neu Ermitteln
                    if (utils.IsReferenceItem(data[nIndex]) == false)
                    {
                        // Transition Items überlappen in den nächsten Clip: dieser Offset wird gespeichert zur Nutzung durch den Renderer!
                        if (utils.IsTransitionItem(data[nIndex]) && nIndex > 0)
                        {
                            int nNextVideoPictureIndex = getNextVideoOrPictureIndex(data, nIndex);
                            int nPrevVideoPictureIndex = getPrevVideoOrPictureIndex(data, nIndex);
                            if (nNextVideoPictureIndex > nIndex && nPrevVideoPictureIndex >= 0)
                            {
                                // E.g. a 2 s transition between a 3 s clip and a 5 s clip becomes
                                // min(2, 1.5, 2.5) = 1.5 s.
                                data[nIndex].Duration = Math.Max(0, Math.Min(Math.Min(data[nIndex].Duration, data[nPrevVideoPictureIndex].Duration / 2), data[nNextVideoPictureIndex].Duration / 2));
                                // With the previous clip ending at 3, the cursor goes back to 1.5.
                                // The transition and the next clip both start at 1.5, overlapping
                                // the last 1.5 s of the previous clip.
                                m_fLastOffset -= data[nIndex].Duration;
                                OverlayOffsets[nNextVideoPictureIndex] = data[nIndex].Duration;
                            }
                        }

                        data[nIndex].StartTime = m_fLastOffset;
                        // A transition never advances the cursor, since its time is already
                        // covered by the overlap.
                        if (!utils.IsTransitionItem(data[nIndex]))
                            m_fLastOffset += data[nIndex].Duration;
                    }
                }

                // für jedes Referency- Item die Start- und Länge ermitteln
                for (int nIndex = 0; nIndex < data.Count; ++nIndex)
                {
                    if (utils.IsReferenceItem(data[nIndex]) == true)
                    {
                        IReferenceItemData itemData = data[nIndex] as IReferenceItemData;

                        // Position anpassen
                        int nRefIndex = UniqueIndex[itemData.ReferenceId];
                        // E.g. a reference item at 10 pointing to an item that was at 8 keeps its
                        // offset of 2. If that item now starts at 6, the reference item moves to
                        // 8.
                        double fRefOffset = data[nIndex].StartTime - OldPositions[nRefIndex].X;
                        data[nIndex].StartTime = data[nRefIndex].StartTime + fRefOffset;

                        // Länge anpassen
                        if (data[nIndex].StartTime + data[nIndex].Duration > m_fLastOffset)
                        {
                            ResizeItem[nIndex] = true;
                            // E.g. with the timeline ending at 20, an item starting at 18 with 5 s
                            // shrinks to 2 s. One starting beyond the end shrinks to 0.
                            data[nIndex].Duration = Math.Max(0, m_fLastOffset - data[nIndex].StartTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                utils.logItemdataSequence(data);
                throw ex;
            }
        }

        // ############################################################################
        public double GetTotalDuration()
        {
            // Valid only after Organize; it is 0 before the first call.
            return m_fLastOffset;
        }
    }
}
