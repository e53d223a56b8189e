/*
 * Builds a lookup from filter feature bits to effect descriptions, then answers whether a feature
 * is available and which shader URI it uses. Init must run first. It clears the map, scans the
 * effects folder through EffectManager, and keeps each found effect whose relative path matches a
 * known filter and whose bit is set in the allowed feature mask. It then adds null entries for
 * normalize, speed, volume, rotation and flip when their bits are set; these count as available
 * but have no shader URI. GetEffectShaderUri and EffectAvailable only read the map that Init
 * filled.
 */
using MovieStudio.Interop;
using MovieStudio.Interop.EffectXml;
using System.Collections.Generic;

namespace MovieStudio.Controls
{
    public class FilterEffectsProvider
    {
        /// <summary>
        /// Built EffectList[nFilterFeature] 
        /// </summary>
        private Dictionary<long, EffectXml> m_aEffects = new Dictionary<long, EffectXml>();

        public FilterEffectsProvider()
        {
        }

        /// <summary>
        /// Rebuilds the map from scratch. If the manager can't be created or the scan fails, only
        /// the null entries for the built-in bits that are set remain.
        /// </summary>
        public void Init(Peru.Uri EffectsFolder, long nEffectFilterFeatures)
        {
            m_aEffects.Clear();

            EffectManager effectManager = EffectManager.CreateInstance();
            if (effectManager != null)
            {
                if (effectManager.ScanPath(EffectsFolder))
                {
                    for (int i = 0; i < effectManager.GetFilterCount() ; ++i)
                    {
                        EffectXml xml = effectManager.GetFilter(i);
                        CheckXmlToFeatureList(xml, nEffectFilterFeatures);
                    }
                }
            }

            // add default effect exceptions
            if ((nEffectFilterFeatures & FeatureStructDefines.nEffectFilterNormalize) > 0)
            {
                m_aEffects[FeatureStructDefines.nEffectFilterNormalize] = null;
            }

            if ((nEffectFilterFeatures & FeatureStructDefines.nEffectFilterSpeed) > 0)
            {
                m_aEffects[FeatureStructDefines.nEffectFilterSpeed] = null;
            }

            if ((nEffectFilterFeatures & FeatureStructDefines.nEffectFilterVolume) > 0)
            {
                m_aEffects[FeatureStructDefines.nEffectFilterVolume] = null;
            }

            if ((nEffectFilterFeatures & FeatureStructDefines.nEffectFilterRotation) > 0)
            {
                m_aEffects[FeatureStructDefines.nEffectFilterRotation] = null;
            }

            if ((nEffectFilterFeatures & FeatureStructDefines.nEffectFilterFlip) > 0)
            {
                m_aEffects[FeatureStructDefines.nEffectFilterFlip] = null;
            }
        }

        /// <summary>
        /// Returns null both for features missing from the map and for built-in entries stored as
        /// null, so callers need EffectAvailable to tell the two apart.
        /// </summary>
        public Peru.Uri GetEffectShaderUri(long nFilterFeature)
        {
            if (m_aEffects.ContainsKey(nFilterFeature) == false)
	        {
                return null;
	        }

            EffectXml effect =  m_aEffects[nFilterFeature];
            if (effect == null)
            {
                return null;
            }
            return effect.GetEffectUriRelative();
        }

        public bool EffectAvailable(long nFilterFeature)
        {
            return m_aEffects.ContainsKey(nFilterFeature);
        }

        /// <summary>
        /// Stores the effect only when its relative URI text compares equal to the expected path
        /// and the feature bit is allowed. A later match for the same feature overwrites an earlier
        /// one.
        /// </summary>
        private bool CheckXml(EffectXml xml, string sRelativeUri, long nFilterFeature, long nAvailableFilters)
        {
            Peru.Uri fsUri = xml.GetEffectUriRelative();
            string s = fsUri.ToString();
            if (s.CompareTo(sRelativeUri) == 0)
            {
                if ((nAvailableFilters & nFilterFeature) > 0)
                {
                    m_aEffects[nFilterFeature] = xml;
                    return true;
                }
            }
            return false;
        }

        private void CheckXmlToFeatureList(EffectXml xml, long nAvailableFilters)
        {
            // Tries the known paths in order and stops at the first one that claims the effect; an
            // XML whose path is not listed is not stored.
            if (CheckXml(xml, @"coloradjust/effect.xml", FeatureStructDefines.nEffectFilterColor, nAvailableFilters))
            {
                return;
            }

            if (CheckXml(xml, @"sharpen/effect.xml", FeatureStructDefines.nEffectFilterSharpen, nAvailableFilters))
            {
                return;
            }

            if (CheckXml(xml, @"oldmovie/effect.xml", FeatureStructDefines.nEffectFilterOldMovie, nAvailableFilters))
            {
                return;
            }

            if (CheckXml(xml, @"greyscale/effect.xml", FeatureStructDefines.nEffectFilterGreyscale, nAvailableFilters))
            {
                return;
            }

            if (CheckXml(xml, @"sepia/effect.xml", FeatureStructDefines.nEffectFilterSepia, nAvailableFilters))
            {
                return;
            }

            if (CheckXml(xml, @"inversecolor/effect.xml", FeatureStructDefines.nEffectFilterInverse, nAvailableFilters))
            {
                return;
            }
        }
    }
}
