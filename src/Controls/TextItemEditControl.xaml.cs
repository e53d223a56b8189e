/*
 * Edits one text item's text, color, alignment, font family, size and effect through an
 * ITextItemValueProvider picked by the item's concrete type. The control is its own DataContext,
 * so XAML binds directly to its properties; each setter or control handler writes to the provider
 * and then calls HandleItemChanged, which reports the edit through the base class. Init copies
 * provider values into the controls while m_bBlockUpdate is set, so the change events this causes
 * are not reported as user edits. The alignment and color handlers are attached on Loaded, once
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ash_Lang2.Interop;
using Common;
using MovieStudio.Classes;
namespace MovieStudio.Controls
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using MovieStudio.Interop.ItemData;
    using Xceed.Wpf.Toolkit;


    public partial class TextItemEditControl : ItemEditControl, INotifyPropertyChanged
    {
        /*******/
        /* MVC */
        /*******/
        #region MVC
        /// <summary>
        /// This event is fired when all registered views should update themselves.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Null when the item is none of the three handled types; the control handlers check for
        /// this before touching it.
        /// </summary>
        ITextItemValueProvider m_TextItem;

        // used block event if rich text editbox updates control
        bool m_bBlockUpdate;

        // Have the event handlers been registered already?
        bool m_bHandlersRegistered;

        /// <summary>
        /// Filled once in the constructor with every FontEffect value, in declaration order,
        /// including none.
        /// </summary>
        ObservableCollection<TextItemData.FontEffect> m_TextEffectList;
        #endregion


        public TextItemEditControl(ItemData item, ItemEditControlListener listener)
            : base(item, listener)
        {
            m_bBlockUpdate = false;

            InitializeComponent();

            if (m_ItemData is TextItemData)
            {
                m_TextItem = new TextItemDataValueProvider(m_ItemData as TextItemData);
            }
            else if (m_ItemData is ThemeItemDataSubtitleWithText)
            {
                // The text for the subtitle with text item is stored in the theme.
                // We need a valueprovider to access that text item in the theme
                m_TextItem = new ThemeItemTextDataValueProvider(m_ItemData as ThemeItemDataSubtitleWithText);
            }
            else if (m_ItemData is ThemeItemDataBackgroundWithText)
            {
                // The text for the background with text item is stored in the theme.
                // We need a valueprovider to access that text item in the theme
                m_TextItem = new BackgroundItemTextDataValueProvider(m_ItemData as ThemeItemDataBackgroundWithText);
            }
            else
            {
                m_TextItem = null;
            }
            DataContext = this;

            Loaded += new RoutedEventHandler(TextItemEditControl_Loaded);

            m_TextEffectList = new ObservableCollection<TextItemData.FontEffect>();
            // Enum.GetValues returns boxed values, so each one is cast back before it is added.
            foreach (var effect in Enum.GetValues(typeof(TextItemData.FontEffect)))
                m_TextEffectList.Add((TextItemData.FontEffect)effect);
            notifyPropertyChanged("TextEffectItems");
        }

        void TextItemEditControl_Loaded(object sender, RoutedEventArgs e)
        {
            // These are strings for the Textposition enum
            Lang._("MovieStudio.TextPosition.TopLeft", "Top left");
            Lang._("MovieStudio.TextPosition.TopCenter", "Top center");
            Lang._("MovieStudio.TextPosition.TopRight", "Top right");
            Lang._("MovieStudio.TextPosition.CenterLeft", "Center left");
            Lang._("MovieStudio.TextPosition.Center", "Center");
            Lang._("MovieStudio.TextPosition.CenterRight", "Center right");
            Lang._("MovieStudio.TextPosition.BottomLeft", "Bottom left");
            Lang._("MovieStudio.TextPosition.BottomCenter", "Bottom center");
            Lang._("MovieStudio.TextPosition.BottomRight", "Bottom right");

            // Loaded can fire again when the control re-enters the visual tree; the flag keeps
            // handlers from being attached twice, which would report each change twice.
            if (m_bHandlersRegistered == false)
            {
                Alignment.OnAlignChanged += AlignChangedHandler;
                colorPicker.SelectedColorChanged += colorPicker_SelectedColorChanged;
            }
            m_bHandlersRegistered = true;
        }

        public TextItemData.FontEffect SelectedTextEffect
        {
            get
            {
                // Items without font effects always read as none, and the setter below then
                // ignores writes without raising a notification.
                if (m_TextItem.FontEffectsAvailable)
                {
                    return m_TextItem.Effect;
                }
                else
                {
                    return TextItemData.FontEffect.none;
                }
            }
            set
            {
                if (m_TextItem.FontEffectsAvailable)
                {
                    m_TextItem.Effect = value;
                    notifyPropertyChanged("SelectedTextEffect");
                }
            }
        }

        public ObservableCollection<TextItemData.FontEffect> TextEffectItems
        {
            get { return m_TextEffectList; }
        }

        public void AlignChangedHandler(MovieStudioAlign align)
        {
            // Without an item, or for items without content alignment, the change is ignored and
            // no edit is reported.
            if (m_TextItem == null || !m_TextItem.ContentAlignAvailable)
            {
                return;
            }
            // Only reached when the item supports content alignment.
            m_TextItem.ContentAlign = align;
            HandleItemChanged();
        }

        public override void Init()
        {
            if (m_TextItem != null)
            {
                // Assigning the controls below raises TextChanged, and SelectedColorChanged once
                // that handler is attached; those handlers write the same values back and call
                // HandleItemChanged, which this flag suppresses.
                m_bBlockUpdate = true;

                textBox.Text = m_TextItem.Text;
                colorPicker.SelectedColor = utils.MovieStudioColorToWindowsMediaDrawingColor(m_TextItem.FontColor);
                if (m_TextItem.ContentAlignAvailable)
                {
                    Alignment.Align = m_TextItem.ContentAlign;
                }

                string fontFamily = m_TextItem.FontFamily;
                // An empty stored name falls back to the first available font; ToArray()[0] throws
                // if no font families are available.
                if (!fontFamily.Equals(""))
                {
                    SelectedFontFamily = new FontFamily(fontFamily);
                }
                else
                {
                    SelectedFontFamily = AvailiableFontFamilies.ToArray()[0];
                }

                // The effect controls are only collapsed here and never made visible again by
                // Init.
                if (!m_TextItem.FontEffectsAvailable)
                {
                    textEffectComboBox.Visibility = Visibility.Collapsed;
                    textEffectLabel.Visibility = Visibility.Collapsed;
                }

                m_bBlockUpdate = false;
            }
        }

        protected override void HandleItemChanged()
        {
            // The only suppression point; the provider has already been updated by the time this
            // runs, and only the report to the listener is skipped.
            if (false == m_bBlockUpdate)
            {
                base.HandleItemChanged();
            }
        }

        private void text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_TextItem != null)
            {
                m_TextItem.Text = textBox.Text;
                HandleItemChanged();
            }
        }

        private void selectColorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_TextItem != null)
            {
                var label = (Label)sender;
                var brush = (SolidColorBrush)label.Background;
                // Copies the swatch's background into the picker, whose change handler then sets
                // the font color; the cast throws if the background is not a SolidColorBrush.
                colorPicker.SelectedColor = brush.Color;
            }
        }

        void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            if (m_TextItem != null)
            {
                var col = colorPicker.SelectedColor;
                // The picker color is converted to the item's color type before it is stored.
                m_TextItem.FontColor = utils.SystemColorToMovieStudioColor(col);
                HandleItemChanged();
            }
        }

        public int TextHeight
        {
            get
            {
                // Without an item this reads 6, the slider's minimum.
                if (m_TextItem != null)
                {
                    return m_TextItem.FontSize;
                }
                return 6;
            }
            set
            {
                if (m_TextItem != null)
                {
                    m_TextItem.FontSize = value;
                }

                // Notifies and reports the edit even when there is no item to store the size in.
                notifyPropertyChanged("TextHeight");
                HandleItemChanged();
            }
        }

        private void notifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public System.Collections.Generic.ICollection<System.Windows.Media.FontFamily> AvailiableFontFamilies
        {
            get
            {
                // Read fresh on each access, so Init's index 0 refers to the same collection the
                // font picker binds to.
                return Common.FontUtil.GetAvailableFontFamilies();
            }
        }

        public FontFamily SelectedFontFamily
        {
            get
            {
                // A new FontFamily is built from the stored name on every read.
                return new FontFamily(m_TextItem.FontFamily);
            }
            set
            {
                // Only the family name string (Source) is stored on the item.
                m_TextItem.FontFamily = value.Source;
                notifyPropertyChanged("SelectedFontFamily");
                notifyPropertyChanged("AvailiableTypefaces");
                HandleItemChanged();
            }
        }
    }
}
