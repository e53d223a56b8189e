// Editor for the "add effect" action on a video item: lists the filter effects that FilterEffectsProvider offers and sets the chosen one on the item.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Ash_Lang2.Interop;
using MovieStudio.Interop;
using MovieStudio.Interop.EffectXml;

namespace MovieStudio.Controls
{
    using MovieStudio.Interop.ItemData;

    public partial class VideoEffectsControl : ItemEditControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One line of the effect list. A null ShaderUri stands for "no effect".
        /// </summary>
        public class EffectEntry
        {
            public EffectEntry(string sName, Peru.Uri shaderUri)
            {
                Name = sName;
                ShaderUri = shaderUri;
            }

            public string Name { get; private set; }
            public Peru.Uri ShaderUri { get; private set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<EffectEntry> m_aEffects = new ObservableCollection<EffectEntry>();
        private EffectEntry m_SelectedEffect;

        // set while Init loads the item's current effect, so loading does not count as an edit
        private bool m_bBlockUpdate;

        public VideoEffectsControl(ItemData item, ItemEditControlListener listener, FilterEffectsProvider effectsProvider)
            : base(item, listener)
        {
            InitializeComponent();

            m_aEffects.Add(new EffectEntry(Lang._("MovieStudio.VideoEffectsControl.None", "No effect"), null));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterColor, Lang._("MovieStudio.VideoEffectsControl.ColorAdjust", "Colour adjustment"));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterSharpen, Lang._("MovieStudio.VideoEffectsControl.Sharpen", "Sharpen"));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterOldMovie, Lang._("MovieStudio.VideoEffectsControl.OldMovie", "Old movie"));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterGreyscale, Lang._("MovieStudio.VideoEffectsControl.Greyscale", "Greyscale"));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterSepia, Lang._("MovieStudio.VideoEffectsControl.Sepia", "Sepia"));
            addEffect(effectsProvider, FeatureStructDefines.nEffectFilterInverse, Lang._("MovieStudio.VideoEffectsControl.Inverse", "Inverse colours"));

            // Normalizing is a built-in effect without a shader: offered as an action, not in the list.
            normalizeButton.Content = Lang._("MovieStudio.VideoEffectsControl.Normalize", "Normalize audio");
            normalizeButton.Visibility = effectsProvider.EffectAvailable(FeatureStructDefines.nEffectFilterNormalize) ? Visibility.Visible : Visibility.Collapsed;

            DataContext = this;
        }

        /// <summary>
        /// Ends the edit unchanged first, so no OK replaces the item and drops what the analysis
        /// adds, then queues the normalize analysis for the item on the timeline.
        /// </summary>
        private void Button_Normalize_Click(object sender, RoutedEventArgs e)
        {
            m_Listener.EndEdit(false);
            MainWindow.Instance.m_mainWindowUserControl.NormalizeItem(m_ItemData);
        }

        /// <summary>
        /// Only effects with a shader file are listed; unlicensed ones and the built-in effects
        /// without a shader give a null Uri and are left out.
        /// </summary>
        private void addEffect(FilterEffectsProvider effectsProvider, long nFilterFeature, string sName)
        {
            Peru.Uri shaderUri = effectsProvider.GetEffectShaderUri(nFilterFeature);
            if (shaderUri != null)
            {
                m_aEffects.Add(new EffectEntry(sName, shaderUri));
            }
        }

        public ObservableCollection<EffectEntry> Effects
        {
            get { return m_aEffects; }
        }

        public EffectEntry SelectedEffect
        {
            get { return m_SelectedEffect; }
            set
            {
                m_SelectedEffect = value;
                VideoItemData videoItem = m_ItemData as VideoItemData;
                if (videoItem != null)
                {
                    videoItem.VideoEffectUri = (value != null) ? value.ShaderUri : null;
                }
                notifyPropertyChanged("SelectedEffect");
                HandleItemChanged();
            }
        }

        /// <summary>
        /// Selects the entry whose shader matches the item's current effect, or "no effect".
        /// </summary>
        public override void Init()
        {
            VideoItemData videoItem = m_ItemData as VideoItemData;
            EffectEntry current = m_aEffects[0];
            if (videoItem != null && videoItem.VideoEffectUri != null)
            {
                foreach (EffectEntry entry in m_aEffects)
                {
                    if (entry.ShaderUri != null && entry.ShaderUri.ToString().Equals(videoItem.VideoEffectUri.ToString()))
                    {
                        current = entry;
                        break;
                    }
                }
            }

            m_bBlockUpdate = true;
            SelectedEffect = current;
            m_bBlockUpdate = false;
        }

        protected override void HandleItemChanged()
        {
            if (false == m_bBlockUpdate)
            {
                base.HandleItemChanged();
            }
        }

        private void notifyPropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }
    }
}
