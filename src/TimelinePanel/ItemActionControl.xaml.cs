/*
 * A small icon control for one timeline item command. The constructor picks an icon resource by
 * command, sizes the control to the icon, and makes itself its own DataContext, so data bindings
 * resolve against its properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MovieStudio.Classes;

namespace MovieStudio.TimelinePanel
{
    /// <summary>
    /// Interaktionslogik für ItemActionControl.xaml
    /// </summary>
    public partial class ItemActionControl : UserControl
    {
        BitmapImage m_ImageObject = null;
        MainCommands m_command;
        Style m_buttonStyle;

        /// <summary>
        /// Each of the four item commands maps to one icon file under "/Resources/"; the control's
        /// Width and Height copy the loaded image's size.
        /// </summary>
        public ItemActionControl(MainCommands Command)
        {
            this.m_command = Command;
            this.InitializeComponent();

            String sTmp = null;

            switch (Command)
            {
                case MainCommands.itemsplitting:
                    sTmp =  "btn_icon_edit_split.png";
                    break;

                case MainCommands.itemstartend:
                    sTmp = "btn_icon_edit_cut.png";
                    break;

                case MainCommands.itemaddeffect:
                    sTmp = "btn_icon_edit_fx.png";
                    break;

                case MainCommands.itemdelete:
                    sTmp = "btn_icon_edit_delete.png";
                    break;
            }

            m_ImageObject = Classes.utils.getImageSourceFromResourceFile("/Resources/" + sTmp, false);

            this.Width = this.m_ImageObject.Width;
            this.Height = this.m_ImageObject.Height;

            DataContext = this;
        }

        #region properties

        public ImageSource ImageObject
        {
            get
            {
                return this.m_ImageObject;
            }
        }

        public String Caption
        {
            get
            {
                return "";
            }
        }

        public Style ButtonStyle
        {
            get
            {
                return this.m_buttonStyle;
            }
        }

        /// <summary>
        /// Three quarters of the image's width: a 40-unit-wide image gives 30, while the control
        /// itself keeps the full 40.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                return this.m_ImageObject.Width * 0.75;
            }
        }

        /// <summary>
        /// Likewise three quarters of the image's height.
        /// </summary>
        public double ImageHeight
        {
            get
            {
                return this.m_ImageObject.Height * 0.75;
            }
        }

        public MainCommands Command
        {
            get
            {
                return m_command;
            }
        }

        #endregion
    }
}
