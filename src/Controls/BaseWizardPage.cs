/*
 * Abstract base for wizard pages. It supplies the transition storyboards and the next and previous
 * button captions, which the attributes mark for the wizard framework. Each caption is the title
 * of the neighbouring page. On entry, the page writes its own title and description into a shared
 * title data object. Subclasses provide the lifecycle hooks, texts and navigation links.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Animation;
using Common;
using Common.Wizard;

namespace MovieStudio.Controls
{
    public abstract class BaseWizardPage : UserControl, IWizardPage
    {
        #region Animation

        /// <summary>
        /// Each getter looks up the resource on every call; TryFindResource returns null when the
        /// key is missing, and the cast then yields a null storyboard. NextOut and PrevOut share
        /// "wizardOut".
        /// </summary>
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NextIn)]
        public Storyboard NextIn
        {
            get
            {
                return (Storyboard)MainWindow.Instance.TryFindResource("wizardNextIn");
            }
        }
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PrevIn)]
        public Storyboard PrevIn
        {
            get
            {
                return (Storyboard)MainWindow.Instance.TryFindResource("wizardPrevIn");
            }
        }
        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.NextOut)]
        public Storyboard NextOut
        {
            get
            {
                return (Storyboard)MainWindow.Instance.TryFindResource("wizardOut");
            }
        }

        [PageTransitionOverride(PageTransitionOverride.TransitionTypeEnum.PrevOut)]
        public Storyboard PrevOut
        {
            get
            {
                return (Storyboard)MainWindow.Instance.TryFindResource("wizardOut");
            }
        } 
        #endregion

        #region Button Captions
        /// <summary>
        /// Shows the next page's WizardTitle, or an empty string when that page is null or not a
        /// BaseWizardPage.
        /// </summary>
        [PageButtonCaptionOverride(PageButtonCaptionOverride.PageButtonTypeEnum.NextButton)]
        public string NextButtonText
        {
            get
            {
                if (Next != null && Next is BaseWizardPage)
                {
                    return (Next as BaseWizardPage).WizardTitle;
                }
                return string.Empty;
            }
        }

        [PageButtonCaptionOverride(PageButtonCaptionOverride.PageButtonTypeEnum.PrevButton)]
        public string PrevButtonText
        {
            get
            {
                if (Prev != null && Prev is BaseWizardPage)
                {
                    return (Prev as BaseWizardPage).WizardTitle;
                }
                return string.Empty;
            } 
        }
        #endregion

        public BaseWizardPage(WizardTitle.WizardTitleData wizardTitleData)
        {
            m_wizardTitleData = wizardTitleData;
            // Gives storyboards a scale, skew, rotate and translate transform to animate.
            // Storyboards that address RenderTransform children by index rely on this order.
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform());
            transformGroup.Children.Add(new SkewTransform());
            transformGroup.Children.Add(new RotateTransform());
            transformGroup.Children.Add(new TranslateTransform());
            this.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Overrides should call this base method, or the shared title and description stop
        /// following the page; a null title data object makes it a no-op.
        /// </summary>
        virtual public void OnEnter(bool nextPage)
        {
            if (m_wizardTitleData != null)
            {
                m_wizardTitleData.Title = WizardTitle;
                m_wizardTitleData.Description = WizardDescription;
            }
        }

        public abstract void OnEntered(bool nextPage);
        public abstract bool CanLeavePage(bool nextPage);
        public abstract void OnLeave(bool nextPage);

        public abstract String WizardTitle { get; }

        public abstract String WizardDescription { get; }

        // Help
        public abstract String HelpTopic { get; }

        // Wizard Navigation
        public abstract IWizardPage Next { get; set; }
        public abstract IWizardPage Prev { get; set; }

        private WizardTitle.WizardTitleData m_wizardTitleData;

    }
}
