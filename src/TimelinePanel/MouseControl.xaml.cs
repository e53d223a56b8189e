/*
 * Shows one of four marker images on the timeline, picked by the ControlType given at
 * construction, and makes the control exactly as wide as that image. The control is its own data
 * context and exposes the image, its width and a fixed z-index of 200. EnableFlash starts or stops
 * a blinking storyboard that is built on first use. ChangePosition only passes an x position on to
 * OnPositionChanged subscribers and does not move the control itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MovieStudio.TimelinePanel
{
    /// <summary>
    /// Interaction logic for MouseControl.xaml
    /// </summary>
    public partial class MouseControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Values run from 0 to 3; any other integer cast to this type reaches the throwing default
        /// case in the constructor.
        /// </summary>
        public enum ControlType { ct_mouse = 0, ct_position, ct_cuttingleft, ct_cuttingright };
        public delegate void PositionChangedHandler(double fScreenXPosition);

        public event PositionChangedHandler OnPositionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private Storyboard m_StoryBoard;
        private ImageSource m_ImageSource;

        public MouseControl(ControlType type)
        {
            switch (type)
            {
                case MouseControl.ControlType.ct_mouse:
                    {
                        m_ImageSource = Classes.utils.getImageSourceFromResourceFile("/Resources/mousecontrol.png", false);
                        break;
                    }
                case MouseControl.ControlType.ct_position:
                    {
                        m_ImageSource = Classes.utils.getImageSourceFromResourceFile("/Resources/positioncontrol.png", false);
                        break;
                    }
                case MouseControl.ControlType.ct_cuttingleft:
                    {
                        m_ImageSource = Classes.utils.getImageSourceFromResourceFile("/Resources/cuttingcontrolleft.png", false);
                        break;
                    }
                case MouseControl.ControlType.ct_cuttingright:
                    {
                        m_ImageSource = Classes.utils.getImageSourceFromResourceFile("/Resources/cuttingcontrolright.png", false);
                        break;
                    }
                default:
                    throw new Exception("unknown mouse control type: " + type.ToString());
            }
            SnapsToDevicePixels = true;
            // The width comes from the loaded image, so the control's size follows its marker
            // graphic.
            Width = m_ImageSource.Width;
            // Bindings that name no source resolve against this control's own properties, such as
            // ImageObject and ZIndex.
            this.DataContext = this;
            InitializeComponent();
        }

        public void EnableFlash(bool bEnable)
        {
            // The storyboard is built once, on the first call, and reused for every later start or
            // stop.
            if (m_StoryBoard == null)
            {
                m_StoryBoard = utils.createBlinkingStoryBoard();
            }
            if (bEnable)
            {                
                // Passing true makes the storyboard controllable, which Stop(this) relies on;
                // stopping with the same containing object ends the blinking.
                m_StoryBoard.Begin(this, true);                
            }
            else
            {
                m_StoryBoard.Stop(this);
            }
            
        }

        public double ImageObjectWidth
        {
            get
            {
                return m_ImageSource.Width;
            }
        }
        public ImageSource ImageObject
        {
            get
            {
                return m_ImageSource;
            }
        }

        public int ZIndex
        {
            get
            {
                return 200;
            }
        }

        private void firePropertyChanged(String propertyName) {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises OnPositionChanged with the given screen x value if there are subscribers; nothing
        /// is stored here.
        /// </summary>
        public void ChangePosition(double fScreenXPosition)
        {
            if (OnPositionChanged != null)
            {
                OnPositionChanged(fScreenXPosition);
            }
        }
    }
}
