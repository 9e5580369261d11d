// Stand-in for UnityEngine.Localization.Settings and Locale (Unity's Localization package): initialisation done by the next frame,
// a fixed list of available locales (English, French) with the first selected, and a change event for the selection.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public class Locale
    {
        internal Locale(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public override string ToString() => name;
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        private static readonly LocalesProvider s_AvailableLocales =
            new LocalesProvider(new Locale("English (en)"), new Locale("French (fr)"));

        private static Locale s_SelectedLocale = s_AvailableLocales.Locales[0];

        static LocalizationSettings()
        {
            FrameDriver.Resetting += () =>
            {
                s_SelectedLocale = s_AvailableLocales.Locales[0];
                SelectedLocaleChanged = null;
                InitializationOperation._requestFrame = -1;
            };
        }

        /// <summary>Nothing is loaded, but as in Unity the operation completes asynchronously: done from the frame after the first request.</summary>
        public static InitializationHandle InitializationOperation { get; } = new InitializationHandle();

        public static LocalesProvider AvailableLocales => s_AvailableLocales;

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => s_SelectedLocale;
            set
            {
                if (value == s_SelectedLocale) return;
                s_SelectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        internal LocalesProvider(params Locale[] locales)
        {
            Locales = new List<Locale>(locales);
        }

        public List<Locale> Locales { get; }
    }

    public class InitializationHandle
    {
        internal InitializationHandle()
        {
        }

        internal int _requestFrame = -1;

        public bool IsDone
        {
            get
            {
                if (_requestFrame < 0) _requestFrame = Time.frameCount;
                return Time.frameCount > _requestFrame;
            }
        }
    }
}
