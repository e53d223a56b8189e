/*
 * Keeps a map from relative effect URI to transition effect description, filled by scanning an
 * effects folder. Lookups return a localized name or the 96-pixel icon URI for a transition.
 */
using MovieStudio.Interop.EffectXml;
using Peru;
using System;
using System.Collections.Generic;

namespace MovieStudio.Controls {
    public class TransitionDetailProvider {
        public TransitionDetailProvider() {
        }
        /// <summary>
        /// Every call clears and rescans; a failed scan or a null manager leaves the map empty. A
        /// repeated relative URI makes Add throw.
        /// </summary>
        public void Init(Peru.Uri EffectsFolder) {
            m_aEffects.Clear();

            EffectManager em = EffectManager.CreateInstance();
            if (em != null && em.ScanPath(EffectsFolder)) {
                for (int i = 0; i < em.GetTransitionCount(); i++) {
                    var effect = em.GetTransition(i);
                    m_aEffects.Add(effect.GetEffectUriRelative(), effect);
                }
            }
        }

        public String GetLocalizedName(Peru.Uri uri) {
            // The indexer throws KeyNotFoundException for an unknown URI; the null check only
            // catches a null value stored under a known key.
            var effect = m_aEffects[uri];
            if (effect == null)
                return "";

            return Ash_Lang2.AshLangManager.GetLocalString(effect.GetTextID(), effect.GetDefaultText());
        }

        public Peru.Uri GetIconUri96(Peru.Uri uri) {
            var effect = m_aEffects[uri];
            if (effect == null)
                return null;

            return effect.GetIconURIForSize(96);
        }


        private Dictionary<Peru.Uri, EffectXml> m_aEffects = new Dictionary<Peru.Uri, EffectXml>();
    }
}
