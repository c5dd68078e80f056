/*
 * Reports a DLC as owned when any configured file name starts with the DLC's file name, ignoring
 * case. A missing file list or a missing DLC file name means not owned.
 */
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
    static class FileBasedDlcCheck
    {
        public static bool DlcFileExists(GlobalDlcManager.Dlc dlc)
        {
            if(Config.DlcFiles == null || dlc.FileName == null)
                return false;

            for(int i=0;i<Config.DlcFiles.Length;i++)
                if(Config.DlcFiles[i].StartsWith(dlc.FileName, System.StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }
    }
}
