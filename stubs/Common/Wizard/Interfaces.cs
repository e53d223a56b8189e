// Stand-in for the maker's Common library: the interfaces and delegates of the wizard framework.
using System.Windows;

namespace Common
{
    /// <summary>One wizard page. Next and Prev are read at the moment the wizard navigates.</summary>
    public interface IWizardPage
    {
        /// <summary>Before the page is shown.</summary>
        void OnEnter(bool nextPage);

        /// <summary>After the page is shown.</summary>
        void OnEntered(bool nextPage);

        /// <summary>False keeps the wizard on this page.</summary>
        bool CanLeavePage(bool nextPage);

        /// <summary>After the page was allowed to be left, before the next page is entered.</summary>
        void OnLeave(bool nextPage);

        string HelpTopic { get; }

        IWizardPage Next { get; set; }

        IWizardPage Prev { get; set; }
    }

    /// <summary>The wizard's button bar; the wizard wires its events and sets its state.</summary>
    public interface INavigationControl
    {
        bool AbortButtonEnabled { get; set; }
        event RoutedEventHandler AbortClick;
        bool HelpButtonEnabled { get; set; }
        event Common.Wizard.Delegates.HelpClickHandler HelpClick;
        string HelpTopic { get; set; }
        bool NextButtonEnabled { get; set; }
        string NextButtonText { get; set; }
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;
        bool PreviousButtonEnabled { get; set; }
        string PreviousButtonText { get; set; }
    }
}

namespace Common.Wizard.Interfaces
{
    /// <summary>What a page may ask of its wizard.</summary>
    public interface IWizard
    {
        void NextPage();
        void HideNavigationControl(bool animated);
        void ShowNavigationControl(bool animated);
        void HideTitle(bool animated);
        void ShowTitle(bool animated);
    }
}

namespace Common.Wizard.Delegates
{
    public delegate void HelpClickHandler(object sender, string helpTopic);

    public delegate void AbortClickHandler(object sender, Common.IWizardPage currentPage);
}

namespace Common.Wizard
{
    public static class PageController
    {
        public delegate void PageChangedEventHandler(object sender, IWizardPage page);
    }
}
