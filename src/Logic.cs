/*
 * Brings the stored tags in line with EM groups. It can wait first, then refreshes the groups and
 * takes a copy of all tags. It adds the tags Helpers.EM reports as new, removes those it reports
 * as obsolete, and logs each batch. Only when something changed does it assign the copy back to
 * the config and save, holding the shared save lock.
 */
using System.Collections.Generic;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Welbeto.ChatTags.Helpers;
using Eco.EM.Framework.Groups;
using System.Threading;
using static Eco.Welbeto.ChatTags.Helpers.Format;

namespace Eco.Welbeto.ChatTags
{
    internal class Logic
    {
        public static void UpdateSaveTags(bool delay)
        {
            // A blocking one-second wait. Relays.ReloadTags passes true and runs this on a pool
            // thread, so the calling thread does not wait.
            if(delay) Thread.Sleep(1000);
            Helpers.EM.GetGroups();

            // A working copy. The config keeps its old set until the assignment under the lock
            // below.
            HashSet<ChatTag> existingTags = Data.GetAllTags();            


            bool update = false;
            bool clean  = false;

            List<ChatTag> addTags    = Helpers.EM.GetNewTags();
            List<ChatTag> removeTags = Helpers.EM.GetObsoleteTags();

            
            if (addTags != null && addTags.Count > 0)
            {
                addTags.ForEach(x => existingTags.Add(x));                
                
                update  = true;
                
                ConsoleDisplayRemovedAddedTags(DisplayRemovedAdded.Added, addTags);
            }
            if (removeTags != null && removeTags.Count > 0)
            {
                removeTags.ForEach(x => existingTags.Remove(x));
                
                clean   = true;
                
                ConsoleDisplayRemovedAddedTags(DisplayRemovedAdded.Removed, removeTags);
            }
            
            // run once, if in update cycle at least one thing was changed, to avoid config file rm and rewrite
            if (update || clean)
            {
                // This is the same lock that Relays.CheckCorrectTagProperties takes around its own
                // save.
                lock (ChatTagsDirector.configSaveLocker)
                {                
                    ChatTagsDirector.Config.PlayerTags = existingTags;
                    ChatTagsDirector.SaveConfig();
                }
            }
        }
    }
}
