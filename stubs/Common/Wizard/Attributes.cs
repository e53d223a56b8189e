// Stand-in for the maker's Common library: attributes marking a page's transition storyboards and button captions.
using System;

namespace Common.Wizard
{
    /// <summary>Marks a public Storyboard property of a page that the wizard plays on a page change.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PageTransitionOverride : Attribute
    {
        public enum TransitionTypeEnum
        {
            NextIn,
            PrevIn,
            NextOut,
            PrevOut
        }

        public PageTransitionOverride(TransitionTypeEnum transitionType)
        {
            TransitionType = transitionType;
        }

        public TransitionTypeEnum TransitionType { get; }
    }

    /// <summary>
    /// Marks a public string property of a page whose value the wizard shows on the Next or Back button; a property
    /// declared in a derived class wins over one of its base class, an empty value keeps the default caption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PageButtonCaptionOverride : Attribute
    {
        public enum PageButtonTypeEnum
        {
            NextButton,
            PrevButton
        }

        public PageButtonCaptionOverride(PageButtonTypeEnum buttonType)
        {
            ButtonType = buttonType;
        }

        public PageButtonTypeEnum ButtonType { get; }
    }
}
