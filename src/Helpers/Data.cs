/*
 * Answers chat tag queries against ChatTagsDirector.Config.PlayerTags, which GetAllTags copies
 * into a new set on each call. GetUserChatTags joins two sources: manual tags, matched by ids
 * stored on each tag's members, and EMGroup tags, matched by the user lists of EM groups with the
 * same name. It orders the result by priority, then name, and passes it through
 * Format.ChatTagEnsureProperAdmin. Users with neither a usable Steam id nor Slg id are cached in
 * Config.bogusUsers and get no tags. Several queries overwrite the static tags field as they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Eco.Gameplay.GameActions;
using Eco.Gameplay.Players;
using Eco.EM.Framework.Utils;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Shared.Items;
using Eco.Shared.Logging;
using Eco.Shared.Utils;
using Eco.Welbeto.ChatTags.Helpers;
using Eco.Welbeto.Helpers;
using Eco.EM.Framework.Groups;
using static Eco.Welbeto.ChatTags.Config;

namespace Eco.Welbeto.ChatTags.Helpers
{
    internal class Data
    {
        /// <summary>
        /// Reassigned by GetUserChatTags, GetTagNames, TagExists and GetChatTag. It is shared by
        /// every caller, so it holds whatever the latest of these loaded.
        /// </summary>
        private static HashSet<ChatTag> tags;

        #region Queries

        #region Main queries
        public static HashSet<ChatTag> GetUserChatTags(User targetUser)
        {
            // A user already cached returns at once. The console message below is written only the
            // first time a user is found.
            if (bogusUsers.Contains(targetUser))
            {
                return new HashSet<ChatTag>();
            }

            if (IsBogusUser(targetUser))
            {
                bogusUsers.Add(targetUser);
                Errors.ErrorConsoleBogusUserFound(targetUser);
                return new HashSet<ChatTag>();
            }

            // This refresh is the full tag set handed to ChatTagEnsureProperAdmin below.
            tags = GetAllTags();

            HashSet<ChatTag> availableTags = new HashSet<ChatTag>();
            HashSet<ChatTag> manualTags    = GetUserManualTags(targetUser);
            HashSet<ChatTag> emTags        = GetUserEMTags(targetUser);
            
            if (manualTags != null && manualTags.Count > 0)
            {
                availableTags.AddRange(manualTags);
            }

            if (emTags != null && emTags.Count > 0)
            {
                availableTags.AddRange(emTags);                
            }
                       
            if(availableTags != null && availableTags.Count > 0)
            {
                // For example, tags (2, "b"), (1, "z") and (1, "a") sort to a, z, b before they
                // are gathered into a new set.
                availableTags = availableTags.OrderBy(x => x.Priority).ThenBy(y => y.TagName).ToHashSet();

                return Format.ChatTagEnsureProperAdmin(availableTags, targetUser, tags);                                    
            }

            // Reached when the user has no tags. The empty set still goes through
            // ChatTagEnsureProperAdmin with the user and all tags.
            return Format.ChatTagEnsureProperAdmin(availableTags, targetUser, tags);
        }
        #endregion

        #region Secondary queries

        public static bool IsMemberManualChatTag(User targetUser, ChatTag tag)
        {
            HashSet<ChatTag> manual = GetUserManualTags(targetUser);

            // Only Manual tags count, and the match depends on ChatTag equality within the set.
            return manual != null && manual.Count > 0 && manual.Contains(tag);
        }

        public static bool NameRestricted(string name)
        {
            return name.EqualsAny(StringComparer.OrdinalIgnoreCase, Config.restrictedTagNames);
        }

        public static HashSet<string> GetTagNames()
        {
            tags = GetAllTags();

            return tags.Select(x => x.TagName).ToHashSet();
        }

        /// <summary>
        /// A missing id is stored as an empty string. IsIdValid rejects such strings, so an empty
        /// id never matches anyone later.
        /// </summary>
        public static Member CreateMember(User targetUser)
        {
            return new Member
            {
                SlgId   = Eco.Welbeto.Helpers.Player.HasSlgId(targetUser)   ? targetUser.SlgId   : string.Empty,
                SteamId = Eco.Welbeto.Helpers.Player.HasSteamId(targetUser) ? targetUser.SteamId : string.Empty,
                Name    = targetUser.Name
            };
        }
        

        public static bool TagExists(string tagName)
        {
            tags = GetAllTags();
            return tags.Any(f => f.TagName.Equals(tagName, StringComparison.OrdinalIgnoreCase));
        }

        public static ChatTag GetChatTag(string tagName)
        {            
            tags = GetAllTags();
            // Returns null when no tag has that name. The match ignores case, as in TagExists.
            return tags.FirstOrDefault(f => f.TagName.Equals(tagName, StringComparison.OrdinalIgnoreCase));
        }

        public static HashSet<ChatTag> GetAllTags()
        {
            // A new set each call, so callers can add or remove entries without touching the
            // config's set until Logic assigns it back.
            return ChatTagsDirector.Config.PlayerTags
                                          .ToHashSet();
        }
        #endregion
        #endregion

        #region Get user tags methods

        public static bool IsBogusUser(User targetUser)
        {
            // A user is treated as bogus only when both ids fail HasValidId.
            return !HasValidId(targetUser, UserIdType.Steam) && !HasValidId(targetUser, UserIdType.SlgId);
        }

        public static bool HasValidId(User targetUser, UserIdType idType)
        {
            switch(idType)
            {
                case UserIdType.Steam:
                    // Needs at least two characters, so "7" or "" counts as invalid. This is
                    // stricter than IsIdValid.
                    return targetUser.SteamId != null && targetUser.SteamId.Length > 1;
                    
                case UserIdType.SlgId:
                    return targetUser.SlgId != null && targetUser.SlgId.Length > 1;    
                
                default: return false;

            }
        }

        public static bool IsBogusUserPresent()
        {
            // Matches users whose ids are both null, or both non-null and shorter than two
            // characters. Other invalid pairs are caught later in GetUserChatTags through
            // IsBogusUser.
            return UserManager.Users.Any(u => u.SteamId == null && u.SlgId == null) ||
                   UserManager.Users.Any(u => u.SteamId != null && u.SteamId == string.Empty && u.SlgId != null && u.SlgId == string.Empty) || 
                   UserManager.Users.Any(u => u.SteamId != null && u.SteamId.Length < 2 && u.SlgId != null && u.SlgId.Length < 2);
        }
        public static HashSet<User> GetBogusUsers()
        {
            // Uses the same three conditions as IsBogusUserPresent. Here && binds tighter than ||,
            // so each line is one complete case.
            return UserManager.Users.Where(u => u.SteamId == null && u.SlgId == null ||
                                              u.SteamId != null && u.SteamId == string.Empty && u.SlgId != null && u.SlgId == string.Empty ||
                                              u.SteamId != null && u.SteamId.Length < 2 && u.SlgId != null && u.SlgId.Length < 2
                                              ).ToHashSet();
        }

        public static HashSet<ChatTag> GetUserEMTags(User targetUser)
        {           
            bool validSteamId = HasValidId(targetUser, Config.UserIdType.Steam);
            bool validSlgId   = HasValidId(targetUser, Config.UserIdType.SlgId);
                            
            HashSet<ChatTag> emTags = GetAllTags();

            HashSet<Group> groups = EM.GetGroups();

            // Keeps EMGroup tags whose name equals an EM group name, ignoring case, when that
            // group has an entry matching the user's Steam id or Slg id. The user's id must pass
            // HasValidId, and the entry's id must be non-empty.
            return emTags.Where(x => x.Type == Config.TagType.EMGroup && groups.Any(g => {
                
                if(g.GroupName.Equals(x.TagName, StringComparison.OrdinalIgnoreCase))
                {
                    return g.GroupUsers.Any(gu => validSteamId && IsIdValid(gu.SteamID) && gu.SteamID.Equals(targetUser.SteamId) ||
                                                  validSlgId   && IsIdValid(gu.SlgID)   && gu.SlgID.Equals(targetUser.SlgId));
                } else
                {
                    return false;
                }
            })).ToHashSet();
        }

        public static HashSet<ChatTag> GetUserManualTags(User targetUser)
        {           
            bool validSteamId = HasValidId(targetUser, Config.UserIdType.Steam);
            bool validSlgId   = HasValidId(targetUser, Config.UserIdType.SlgId);

            // Same id matching as the EMGroup case, but against the members stored on each Manual
            // tag.
            var manualTags = GetAllTags().Where(t => t.Type == Config.TagType.Manual && t.Members.Any(m => validSteamId && IsIdValid(m.SteamId) && m.SteamId.Equals(targetUser.SteamId) || 
                                                                                                                   validSlgId   && IsIdValid(m.SlgId)   && m.SlgId.Equals(targetUser.SlgId)))
                                         .ToHashSet();
            return manualTags != null ? manualTags : new HashSet<ChatTag>();

        }

        /// <summary>
        /// Needs only one character. It is applied to stored member and group ids, not to the
        /// user's own ids.
        /// </summary>
        public static bool IsIdValid(string id)
        {
            return id != null && id.Length > 0;
        }
        #endregion

    }
}
