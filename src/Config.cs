/*
 * Holds the chat tag module's settings: constants that build the config file name and path, a
 * static set of users who have no usable ids, tag names reserved from normal use, four text
 * properties with default values, and the set of chat tags. It implements IGroupAuthorizable with
 * a fixed identifier and a Permit that accepts every user. Data, Logic and Relays read and replace
 * PlayerTags through ChatTagsDirector.Config.
 */
using System.Collections.Generic;
using Eco.EM.Framework.Groups;
using Eco.EM.Framework.Utils;
using Eco.Gameplay.Players;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Welbeto.ChatTags.Helpers;
using System.IO;
using Eco.Welbeto.Helpers;

namespace Eco.Welbeto.ChatTags
{
    public class Config : IGroupAuthorizable
    {
        public const string moduleName     = "Chat Tags";
        public const string configFileName = "ChatTags";
        public const string configFileType = ".json";

        public enum TagType
        {
            Manual,
            EMGroup
        };

        public enum UserIdType
        {
            Steam,            
            SlgId
        };

        /// <summary>
        /// Shared across the process. Relays.PopulateBogusUsers and Data.GetUserChatTags fill it,
        /// and any user found here gets an empty tag set.
        /// </summary>
        public static HashSet<User> bogusUsers = new HashSet<User>();

        /// <summary>
        /// Data.NameRestricted compares against these ignoring case, so "Admin" or "DEFAULT" also
        /// match.
        /// </summary>
        public static readonly List<string> restrictedTagNames = new List<string>() {
            "admin",
            "default"
        };


        public static readonly string configFullName     = $"{configFileName}{configFileType}";
        /// <summary>
        /// For example, "ChatTags.json" goes after Defaults.configsPath, joined by the platform's
        /// directory separator.
        /// </summary>
        public static readonly string configFullNamePath = $"{Defaults.configsPath}{Path.DirectorySeparatorChar}{configFullName}";

        public string Identifier 
        {
            get 
            {
                return "WelbetoToolbox-ChatTags";
            }
        }

        /// <summary>
        /// Returns true for any user, so this check never refuses anyone.
        /// </summary>
        public bool Permit(SimpleGroupUser user)
        {
            return true;
        }

        public string Info1 { get; set; } = "WelbetoToolbox Light: ChatTags settings.";
        public string Info2 { get; set; } = "You can edit color, priority and visibility options manually.";
        public string Info3 { get; set; } = "Membership and Ids should only be ever changed by in-game commands, to avoid load errors or misstypes.";
        public string Info4 { get; set; } = "Membership of EMGroup type of tags, is not exposed here, they are read from the EM group itself.";

        /// <summary>
        /// Logic.UpdateSaveTags swaps in a whole new set here before it saves.
        /// </summary>
        public HashSet<ChatTag> PlayerTags { get; set; } = new HashSet<ChatTag>();
    }
}
