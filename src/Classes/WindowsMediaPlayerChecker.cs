/*
 * Reads the Windows Media Player's Active Setup entry under HKEY_LOCAL_MACHINE and returns its
 * major version number. The result is 0 when the key is missing, when IsInstalled is not 1, or
 * when the first part of the version does not parse. Each outcome is written to the class logger.
 */
using System;
using System.Linq;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Microsoft.Win32;

namespace MovieStudio.Classes
{
    /// <summary>
    /// Class to detect the installed Windows Media Player
    /// </summary>
    class WindowsMediaPlayerChecker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public WindowsMediaPlayerChecker()
        {
        }

        public int GetMajorVersionNumber()
        {
            using RegistryKey mpKey =
                Registry.LocalMachine.OpenSubKey(
                @"Software\Microsoft\Active Setup\Installed Components\{6BF52A52-394A-11d3-B153-00C04F79FAA6}");
            //Default Value = 0
            if (mpKey == null)
            {
                log.Info("could not find mediaplayer registry key");
                return 0;
            }
            // 0 is also the default passed to GetValue, so a missing IsInstalled value counts as
            // not installed.
            int MP64Inst = 0;
            MP64Inst = (int)mpKey.GetValue("IsInstalled", MP64Inst);
            if (MP64Inst != 1)
            {
                log.Info("mediaplayer not installed");
                return 0;
            }

            var version = (string)mpKey.GetValue("Version");
            log.Info("Detected Media Player version: " + version);

            // The version is a comma-separated list, so a value such as "12,0,19041,1" gives the
            // parts "12", "0", "19041" and "1".
            var versionParts = version.Split(',').ToList();

            if (versionParts.Count<1)  return 0;
            
            int majorVersion=0;
            
            try
            {
                // TryParse sets majorVersion to 0 when the first part is not an integer, so a
                // value like "x,1" returns 0.
                int.TryParse(versionParts[0], out majorVersion);
            }
            catch (Exception)
            {
                majorVersion = 0;
            }

            return majorVersion;
        }
    }
}
