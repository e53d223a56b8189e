// Stand-in for the maker's Ash_Lang2 library: the string lookup front end.
using System.Windows;

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// <summary>The text of key in the current language, or defaultText.</summary>
        public static string _(string key, string defaultText)
        {
            return AshLangManager.GetLocalString(key, defaultText);
        }

        /// <summary>Sets the text of key on target.property and returns it as a TranslationObject.</summary>
        public static TranslationObject _to(string key, string defaultText, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(key, _(key, defaultText), target, property);
        }
    }

    public class TranslationObject
    {
        private readonly string m_text;

        public TranslationObject(string key, string text, DependencyObject target, DependencyProperty property)
        {
            m_text = text;
            target.SetValue(property, text);
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
