/*
 * Compares the groups held by GroupsManager with the stored chat tags. It finds the groups that
 * still need a tag and the EMGroup tags that no longer match any group. Each public query rebuilds
 * the group-name set through GetGroupNames. The static fields keep only the values from the most
 * recent call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eco.EM.Framework.Groups;
using Eco.Gameplay.Players;
using Eco.Welbeto.ChatTags.Entities;

namespace Eco.Welbeto.ChatTags.Helpers {
    class EM {
        static HashSet<Group> emGroups;
        static HashSet<ChatTag> tags;
        static HashSet<string> groupNames;
        static HashSet<string> tagNames;

        public static HashSet<Group> GetGroups() => GroupsManager.Data.Groups.ToHashSet();

        public static Group GetGroup(string groupName) => GroupsManager.Data.Groups.FirstOrDefault(x => x.GroupName.Equals(groupName, StringComparison.OrdinalIgnoreCase));

        public static List<ChatTag> GetNewTags() {
            groupNames = GetGroupNames();
            tagNames = Data.GetTagNames();
            List<ChatTag> resultNewTags = new();

            // Names are matched ignoring case, so a group "Admin" counts as covered by a tag
            // "admin".
            var collection = groupNames.Where(x => !x.EqualsAny(StringComparer.OrdinalIgnoreCase, tagNames));
            if (collection != null && collection.Count() > 0) {
                var newGroupsList = collection.ToList();
                // "default" is dropped after the emptiness check, so when it is the only unmatched
                // name the result is an empty list, not null.
                newGroupsList.RemoveAll(x => x.Equals("default", StringComparison.OrdinalIgnoreCase));
                newGroupsList.ForEach(n => resultNewTags.Add(new ChatTag { TagName = n.ToTitleCase(), Visible = true, Type = Config.TagType.EMGroup }));
                return resultNewTags;
            }
            // Null, not an empty list, means every group already has a tag.
            return null;
        }

        /// <summary>
        /// Only EMGroup tags can be obsolete; Manual tags are never returned, whatever their name.
        /// </summary>
        public static List<ChatTag> GetObsoleteTags() {
            groupNames = GetGroupNames();
            tags = Data.GetAllTags();
            return tags.Where(x => !x.TagName.EqualsAny(StringComparer.OrdinalIgnoreCase, groupNames) && x.Type == Config.TagType.EMGroup).ToList();
        }

        public static HashSet<string> GetGroupNames() {
            emGroups = GetGroups();
            return emGroups.Select(x => x.GroupName).ToHashSet();
        }
    }
}
