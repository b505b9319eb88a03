/*
 * Entry points the module calls for tag upkeep. ReloadTags starts Logic.UpdateSaveTags with its
 * delay on a background task. PopulateBogusUsers caches and reports users whose ids are unusable,
 * so later tag lookups skip them. CheckCorrectTagProperties goes through every tag, logs and
 * replaces invalid colors and bracket strings with default values, and saves once if anything
 * changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eco.EM.Framework.Utils;
using Eco.Gameplay.Players;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Welbeto.ChatTags.Helpers;
using Eco.Shared.Utils;

namespace Eco.Welbeto.ChatTags
{
    internal class Relays
    {
        public static void ReloadTags()
        {
            // Returns at once. The caller does not wait for the sync or the save.
            Task.Run(() =>
            {
                Logic.UpdateSaveTags(true);
            });
        }

        public static void PopulateBogusUsers()
        {
            // The cheaper Any check runs first, so the filtered set is built only when at least
            // one match exists.
            if (Data.IsBogusUserPresent())
            {
                var bogusUsers = Data.GetBogusUsers(); 

                if(bogusUsers != null && bogusUsers.Count() > 0)
                {
                    // Cached users make Data.GetUserChatTags return empty sets right away, without
                    // logging them one by one.
                    Config.bogusUsers.AddRange(bogusUsers);
                    Errors.ErrorConsoleBogusUsersList(bogusUsers);
                }
            }
        }

        public static void CheckCorrectTagProperties()
        {
            HashSet<ChatTag> tags = Data.GetAllTags();

            bool tagsNotEmpty = tags != null && tags.Count > 0;
            bool changed      = false;

            if (tagsNotEmpty)
            {
                foreach (ChatTag tag in tags)
                {
                    // Format.ReturnHtmlColor returns null for a value it does not accept. Each of
                    // the three color fields is checked on its own.
                    string normalizedColor          = Format.ReturnHtmlColor(tag.Color);
                    string normalizedBracketsColor  = Format.ReturnHtmlColor(tag.BracketColor);
                    string normalizedUnderLineColor = Format.ReturnHtmlColor(tag.UnderlineColor);
                    int    bracketsLength           = tag.Brackets.Length;

                    if(normalizedColor == null)
                    {
                        Errors.ErrorConsoleWrongColorValue(tag.TagName, tag.Color);
                        changed   = true;
                        // Each invalid field is logged with the tag's name and then replaced with
                        // the fixed default written here.
                        tag.Color = "#FFFF00";
                    }

                    if(normalizedBracketsColor == null)
                    {
                        Errors.ErrorConsoleWrongBracketsColorValue(tag.TagName, tag.BracketColor);
                        changed         = true;
                        tag.BracketColor = "#FDE698";
                    }

                    if (normalizedUnderLineColor == null)
                    {
                        Errors.ErrorConsoleWrongUnderlineColorValue(tag.TagName, tag.UnderlineColor);
                        changed           = true;
                        tag.UnderlineColor = "#FDE698";
                    }

                    // Accepts one or two characters. For example, "<>" is kept, while "" or "<<>>"
                    // is reset to "[]".
                    if (bracketsLength <= 0 || bracketsLength > 2)
                    {
                        Errors.ErrorConsoleWrongBracketsValue(tag.TagName, tag.Brackets);
                        changed      = true;
                        tag.Brackets = "[]";
                    }
                }

                // run once, if in update cycle at least one thing was changed, to avoid config file rm and rewrite
                if (changed)
                {
                    // Takes the same lock as Logic.UpdateSaveTags, so the two saves do not
                    // overlap.
                    lock (ChatTagsDirector.configSaveLocker)
                    {
                        ChatTagsDirector.SaveConfig();
                    }
                }
            }            
        }
    }
}
