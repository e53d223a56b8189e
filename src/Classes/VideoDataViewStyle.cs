/*
 * Holds one list view choice: a ViewStyle value together with two style name strings, set in the
 * constructor and changeable afterwards.
 */
using System;

namespace MovieStudio.Classes
{
    public class VideoDataViewStyle
    {
        public enum ViewStyle
        {
            vs_smallitem,
            vs_largeitem,
            vs_list,
            vs_detailed
        }

        public VideoDataViewStyle(ViewStyle style, String stylename, String panelStyleName)
        {
            Style = style;
            Stylename = stylename;
            PanelStyleName = panelStyleName;
        }

        public ViewStyle Style { get; set; }
        public string Stylename { get; set; }
        public string PanelStyleName { get; set; }

    }
}
