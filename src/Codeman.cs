/*
 * Holds the product definition as static values: the release state, product and module
 * identifiers, short and long version strings, registry key paths, display names, and a nested set
 * of feature identifier strings for modules, output formats and resolutions. Nothing here computes
 * anything beyond joining strings when the class initializes.
 */
using System;

namespace MovieStudio
{
    public static class Codeman
    {
        #region Codeman (Product definition)

        /// <summary>
        /// The integer values rise from Unstable through Stable, and the two trial states come
        /// after Stable.
        /// </summary>
        public enum VersionStates : int
        {
            Unstable = 0,
            Alpha = 1,
            Beta = 2,
            RC1 = 3,
            RC2 = 4,
            RC3 = 5,
            Stable = 6,
            Trial_Limited = 7,
            Trial_Full = 8
        }

        /// <summary>
        /// These are public static fields and not readonly, so any code can change them at run
        /// time.
        /// </summary>
        public static VersionStates VersionState = VersionStates.Stable;


        /// <summary>
        /// ObjectName is the moduleName of the used product, for example Word or Excel
        /// </summary>
        public static String ProductNumber = "0182";
        public static String ObjectName = "MovieStudio2013";
        public static String ModuleName = "MovieStudio";
        public static String VersionShort = "1.0.1";
        /// <summary>
        /// The long version appends the product number in parentheses. Static initializers run in
        /// declaration order, so ProductNumber must stay declared above these lines or it would
        /// still be null here.
        /// </summary>
        public static String VersionLong = "1.0.1.2" + " (" + ProductNumber + ")";
        public static String UpdateVersionShort = "1.0.1";

        public static String DisplayVersionShort = "1.0.1";
        public static String DisplayVersionLong = "1.0.1.2" + " (" + ProductNumber + ")";

        /// <summary>
        /// The Windows Registry name under HKEY_CURRENT_USER|Software
        /// </summary>
        public static String WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Movie Studio 2013";
        /// <summary>
        /// The same registry path as above without the leading Software segment.
        /// </summary>
        public static String WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Movie Studio 2013";

        public static String ApplicationName = "Pelmerel Movie Studio 2013";
        public static String ApplicationNameNoSpace = "PelmerelMovieStudio2013";
        public static String ApplicationCompany = "Pelmerel";
        public static String ApplicationCopyright = "Copyright (C) 2008-2013 Pelmerel Technology GmbH Co. KG";

        #endregion

        /// <summary>
        /// Dotted feature identifiers, grouped as modules, output formats and output resolutions.
        /// </summary>
        public static class Features
        {
            public static String MOVIESTUDIO_MODULE_CREATEMOVIE = "MovieStudio.Module.CreateMovie";
            public static String MOVIESTUDIO_MODULE_CUT = "MovieStudio.Module.Cut";
            public static String MOVIESTUDIO_MODULE_CONVERT = "MovieStudio.Module.Convert";

            public static String MOVIESTUDIO_OUTPUT_FORMAT_AVI = "MovieStudio.Output.Format.AVI";
            public static String MOVIESTUDIO_OUTPUT_FORMAT_WMV = "MovieStudio.Output.Format.WMV";
            public static String MOVIESTUDIO_OUTPUT_FORMAT_MPG = "MovieStudio.Output.Format.MPG";
            public static String MOVIESTUDIO_OUTPUT_FORMAT_DVD = "MovieStudio.Output.Format.DVD";
            public static String MOVIESTUDIO_OUTPUT_FORMAT_BLURAY = "MovieStudio.Output.Format.Bluray";

            public static String MOVIESTUDIO_OUTPUT_RESOLUTION_HD = "MovieStudio.Output.Resolution.HD";
            public static String MOVIESTUDIO_OUTPUT_RESOLUTION_SD = "MovieStudio.Output.Resolution.SD";
        }
    }
}
