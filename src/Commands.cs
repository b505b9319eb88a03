/*
 * Implements the moderator chat commands that create, edit, assign and inspect player chat tags,
 * all registered as subcommands of a single "tags" command. Nearly every handler runs the same
 * pipeline: sanitize the typed tag name with Format.SanitizeTagName, look the tag up through
 * Data.GetChatTag, run validations in a fixed order where the first failure reports through Errors
 * and returns, and only then take ChatTagsDirector.configSaveLocker to mutate the tag or the
 * PlayerTags list, call SaveConfig and send a confirmation. Validation happens outside the lock;
 * only the mutation, the save and the reply are serialized. tag-reload and tag-show break from
 * this pattern, one validating a fresh load before reloading, the other building a read-only info
 * panel.
 */
using Eco.Gameplay.Systems.Chat;
using Eco.Gameplay.Systems.TextLinks;
using Eco.Gameplay.Players;
using Eco.Welbeto.Helpers;
using Eco.Welbeto.ChatTags.Helpers;
using Eco.Welbeto.ChatTags.Entities;
using System.Collections.Generic;
using Eco.Shared.Utils;
using System.Linq;
using Eco.Gameplay.Economy;
using Eco.Gameplay.Civics;
using Eco.Shared.Serialization;
using Eco.Gameplay.Utils;
using System;

namespace Eco.Welbeto.ChatTags
{
    /// <summary>
    /// Implementing IChatCommandHandler lets the game's chat command system discover the static
    /// methods below through their ChatCommand and ChatSubCommand attributes.
    /// </summary>
    class Commands : IChatCommandHandler
    {

        /// <summary>
        /// Empty root command: it only exists so the subcommands below can attach to it by the
        /// parent name "tags". It is open to User level, but every subcommand demands Mod level on
        /// its own.
        /// </summary>
        [ChatCommand("tags", "WelbetoToolbox: Player Tags related commands.", ChatAuthorizationLevel.User)]
        public static void Tags() {}

        /// <summary>
        /// Lists every tag's formatted preview in one line, followed by a hint pointing to tag-show
        /// for details.
        /// </summary>
        [ChatSubCommand("tags", "Lists all created tags.", "tag-list", ChatAuthorizationLevel.Mod)]
        public static void TagsTagList(User user)
        {
            // featureName is passed to every Errors call as a label for which command failed.
            var featureName = "tags-list";
            var tags = Data.GetAllTags();
            // A null or empty collection both fall through to the same "no tags" error rather than
            // sending an empty list.
            if (tags != null && tags.Count > 0) {
                // Tags are sorted by TagName before formatting, so the joined list reads in name
                // order, for example "Admin, Builder, Mod".
                tags = tags
                    .OrderBy(x => x.TagName)
                    .ToHashSet();
                // Because namesFormatted is a set, two tags whose formatted previews come out
                // identical are shown only once.
                var namesFormatted = new HashSet<string>();
                tags.ForEach(n => namesFormatted.Add(Format.FormatSingleTag(n)));
                var namesFormattedText = string.Join(", ", namesFormatted);
                var textAvailableTags = Textual.LocalizeFormat("Available tags: {0}", namesFormattedText);
                var textTagHelp = Textual.LocalizeFormat("Detailed information on each tag, available via {0}/tag-show{1} {2}tagName{3}", "<color=yellow>", "</color>", "<i>", "</i>");
                Chat.SendPlayerConf(user, textAvailableTags);
                Chat.SendPlayerConf(user, textTagHelp);
            }
            else {
                var textEmptyList = Textual.LocalizeStr("There are currently no tags available to display.");
                Errors.Error(user, featureName, null, null, textEmptyList);
            }
        }

        /// <summary>
        /// Changes only the text color of one tag; brackets, size and font flags are left as they
        /// were.
        /// </summary>
        [ChatSubCommand("tags", "Assigns color to the selected tag.", "tag-color", ChatAuthorizationLevel.Mod)]
        public static void TagsTagColor(User user, string tagName, string color)
        {
            var featureName = "tag-color";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            // ReturnHtmlColor yields null for input it cannot turn into a color, and that null is
            // what the check further down rejects.
            var fontColor = Format.ReturnHtmlColor(color);
            
            // The existence check comes before the color check, so a missing tag is reported even
            // when the color is also bad.
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }
            
            if (fontColor == null) {
                Errors.ErrorColorInvalid(user, featureName, color);
                return;
            }

            // Holding configSaveLocker keeps this edit and the file write from interleaving with
            // other commands or a reload that take the same lock.
            lock (ChatTagsDirector.configSaveLocker)
            {
                // Colors are stored upper-cased, so "#fde698" and "#FDE698" end up as the same
                // stored value.
                tag.Color = fontColor.ToUpper();
                ChatTagsDirector.SaveConfig();
                var tagFormatted = Format.FormatSingleTag(tag);
                var newTagFormatted = Textual.LocalizeFormat("Tag color has been changed. Your tag now: {0}", tagFormatted);
                Chat.SendPlayerConf(user, newTagFormatted);
            }

        }

        /// <summary>
        /// Sets every formatting property in one call: brackets, bracket color, size, italic,
        /// underline and underline color. It combines the work of tag-brackets, tag-size and
        /// tag-font.
        /// </summary>
        [ChatSubCommand("tags", "Sets formatting options for the selected tag.", "tag-format", ChatAuthorizationLevel.Mod)]
        public static void TagsTagFormat(User user, string tagName, string bracketsType, string bracketsColor, int size, bool italic, bool underline, string underlineColor)
        {
            var featureName = "tag-format";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            // Both colors are resolved up front; each one is validated separately below so the
            // error names the exact argument that failed.
            var bracketsHtmlColor = Format.ReturnHtmlColor(bracketsColor);
            var underlineHtmlColor = Format.ReturnHtmlColor(underlineColor);

            if (tag == null)
            {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            if (bracketsHtmlColor == null)
            {
                Errors.ErrorColorInvalid(user, featureName, bracketsColor);
                return;
            }

            if (underlineHtmlColor == null)
            {
                Errors.ErrorColorInvalid(user, featureName, underlineColor);
                return;
            }

            // Brackets must be one or two characters. For example, "[]" gives an opening and a
            // closing bracket, "|" is a single character, while "" or "[[]]" are rejected.
            if (bracketsType.Length <= 0 || bracketsType.Length > 2)
            {
                Errors.ErrorChatBracketsIncorrect(user, featureName);
                return;
            }

            // All six properties are assigned before the single SaveConfig, so the file never
            // holds a half-applied format.
            lock (ChatTagsDirector.configSaveLocker)
            {
                tag.Brackets = bracketsType;
                tag.BracketColor = bracketsHtmlColor;
                tag.UnderlineColor = underlineHtmlColor;
                tag.Underline = underline;
                tag.Italic = italic;
                tag.Size = size;
                ChatTagsDirector.SaveConfig();
                var tagFormatted = Format.FormatSingleTag(tag);
                var newTagFormatted = Textual.LocalizeFormat("Tag color has been changed. Your tag now: {0}", tagFormatted);
                Chat.SendPlayerConf(user, newTagFormatted);
            }

        }

        /// <summary>
        /// Sets only the bracket characters and their color; bracketsColor falls back to #FDE698
        /// when omitted.
        /// </summary>
        [ChatSubCommand("tags", "Sets bracket type and bracket color for selected tag.", "tag-brackets", ChatAuthorizationLevel.Mod)]
        public static void TagsTagBrackets(User user, string tagName, string bracketsType, string bracketsColor = "#FDE698")
        {
            var featureName = "tag-brackets";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            var bracketsHtmlColor = Format.ReturnHtmlColor(bracketsColor);
            // Fixed preview size used in the confirmation, independent of the size stored on the
            // tag.
            const int standardSize = 24;
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }
            
            if (bracketsHtmlColor == null) {
                Errors.ErrorColorInvalid(user, featureName, bracketsColor);
                return;
            }

            // The same one-or-two-character bracket rule as tag-format.
            if (bracketsType.Length <= 0 || bracketsType.Length > 2)
            {
                Errors.ErrorChatBracketsIncorrect(user, featureName);
                return;
            }

            lock (ChatTagsDirector.configSaveLocker) {
                tag.Brackets = bracketsType;
                tag.BracketColor = bracketsHtmlColor;
                ChatTagsDirector.SaveConfig();
                // The preview goes through FormatSingleTagOverrideSize with 24 instead of
                // FormatSingleTag.
                var tagFormatted = Format.FormatSingleTagOverrideSize(tag, standardSize);
                var newTagFormatted = Textual.LocalizeFormat("Tag formatting changed. Your tag now: {0}", tagFormatted);
                Chat.SendPlayerConf(user, newTagFormatted);
            }
        }

        /// <summary>
        /// Stores a new size for one tag. The size value itself is not range-checked here, so any
        /// int is accepted.
        /// </summary>
        [ChatSubCommand("tags", "Sets size for the selected tag.", "tag-size", ChatAuthorizationLevel.Mod)]
        public static void TagsTagSize(User user, string tagName, int size)
        {
            var featureName = "tag-size";
            var tagNameSanitized   = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            // Only the size changes under the lock; the reply is a fixed message rather than a
            // preview.
            lock (ChatTagsDirector.configSaveLocker)
            {
                tag.Size = size;
                ChatTagsDirector.SaveConfig();
                var tagFormatted = Format.FormatSingleTag(tag);
                var textDone = Textual.LocalizeFormat("Tag size changed.");
                Chat.SendPlayerConf(user, textDone);
            }
        }


        /// <summary>
        /// Sets italic and underline flags plus the underline color for one tag; underlineColor
        /// defaults to #FDE698.
        /// </summary>
        [ChatSubCommand("tags", "Changes the format properties of the font: underline, italic, underline color", "tag-font", ChatAuthorizationLevel.Mod)]
        public static void TagsTagFont(User user, string tagName, bool italic, bool underline, string underlineColor = "#FDE698")
        {
            var featureName = "tag-size";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var underlineHtmlColor = Format.ReturnHtmlColor(underlineColor);
            var tag = Data.GetChatTag(tagNameSanitized);
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            // The underline color is validated even when underline is false, so an invalid color
            // still aborts the whole call.
            if (underlineHtmlColor == null) {
                Errors.ErrorColorInvalid(user, featureName, underlineColor);
                return;
            }

            // All three font properties are written together before the save.
            lock (ChatTagsDirector.configSaveLocker) {
                tag.Italic = italic;
                tag.Underline = underline;
                tag.UnderlineColor = underlineHtmlColor;
                ChatTagsDirector.SaveConfig();
                var tagFormatted = Format.FormatSingleTag(tag);
                var textDone = Textual.LocalizeFormat("Tag size changed.");
                Chat.SendPlayerConf(user, textDone);
            }
        }

        /// <summary>
        /// Applies one size to every entry in Config.PlayerTags with no per-tag checks, so EMGroup
        /// and protected tags are resized too.
        /// </summary>
        [ChatSubCommand("tags", "Unifies size for all the chat tags", "tag-SizeAll", ChatAuthorizationLevel.Mod)]
        public static void TagsTagSizeAll(User user, int size)
        {
            // The whole loop runs inside the lock, so no other locked command sees some tags
            // resized and others not.
            lock (ChatTagsDirector.configSaveLocker) {
                ChatTagsDirector.Config.PlayerTags
                .ForEach(t => t.Size = size);
                ChatTagsDirector.SaveConfig();
                var textDone = Textual.LocalizeStr("Size for all tags have been changed.");
                Chat.SendPlayerConf(user, textDone);
            }
        }

        /// <summary>
        /// Sets the priority used to rank a tag. Zero is accepted and negatives are refused.
        /// </summary>
        [ChatSubCommand("tags", "Assigns priority to the selected tag.", "tag-pri", ChatAuthorizationLevel.Mod)]
        public static void TagsTagPriority(User user, string tagName, int priority)
        {
            var featureName = "tag-pri";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }
            
            // Example: priority 0 or 5 passes, while -1 triggers ErrorPriorityNegative and nothing
            // is saved.
            if (priority < 0) {
                Errors.ErrorPriorityNegative(user, featureName);
                return;
            }
            
            lock (ChatTagsDirector.configSaveLocker)
            {
                tag.Priority = priority;
                ChatTagsDirector.SaveConfig();
                // The confirmation shows the formatted tag and the new number highlighted in
                // yellow.
                var text = Textual.LocalizeFormat("Tag {0} priority has been changed to {1}.", Format.FormatSingleTag(tag), "<color=yellow>" + priority + "</color>");
                Chat.SendPlayerConf(user, text);
            }
        }

        /// <summary>
        /// Renames a tag to a new name that no other tag uses, comparing names case-insensitively;
        /// the stored name is title-cased.
        /// </summary>
        [ChatSubCommand("tags", "Renames existing tag.", "tag-rename", ChatAuthorizationLevel.Mod)]
        public static void TagsTagRename(User user, string tagName, string newName)
        {
            var featureName = "tag-rename";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tagNameSanitizedNew = Format.SanitizeTagName(newName);
            var currentTag = Data.GetChatTag(tagNameSanitized);
            // The duplicate scan covers all tags and ignores case, so renaming to "MODS" collides
            // with an existing "Mods".
            var nameExists = Data.GetAllTags().Any(x => x.TagName.Equals(tagNameSanitizedNew, StringComparison.OrdinalIgnoreCase));
            if (currentTag == null)
            {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }
            
            // EMGroup tags cannot be renamed here; this check runs before the restricted-name
            // check.
            if (currentTag.Type == Config.TagType.EMGroup)
            {
                Errors.ErrorEMGroupTag(user, featureName, currentTag.TagName);
                return;
            }

            // The protection check uses the tag's current stored name, not the requested new one.
            if (Data.NameRestricted(currentTag.TagName)) {
                Errors.ErrorProtectedTag(user, featureName);
                return;
            }
            
            // A new name that differs only in letter case is refused here. For example, "builder"
            // to "Builder" stops at this step. Changing only the capitalisation is the job of
            // tag-ForceCap.
            if (tagNameSanitized.Equals(tagNameSanitizedNew, StringComparison.OrdinalIgnoreCase)) {
                       var text = Textual.LocalizeStr("Specified tag names are the same.");
                       Errors.Error(user, featureName, null, null, text);
                return;
            }
            
            // This runs after the same-name check, so a pure case change never reaches the
            // duplicate error even though nameExists would also be true.
            if (nameExists){
                Errors.ErrorChatTagExists(user, featureName, tagNameSanitizedNew);
                return;
            }

            lock(ChatTagsDirector.configSaveLocker)
            {
                // ToTitleCase is applied on store, while the confirmation below prints the
                // sanitized names as typed.
                currentTag.TagName = tagNameSanitizedNew.ToTitleCase();
                ChatTagsDirector.SaveConfig();
                var text = Textual.LocalizeFormat("Tag name {0} has been changed to new name: {1}", "<color=yellow>" + tagNameSanitized + "</color>", "<color=yellow>" + tagNameSanitizedNew + "</color>");
                Chat.SendPlayerConf(user, text);
            }
        }

        /// <summary>
        /// Changes only the letter case of an existing tag's name and stores the sanitized new name
        /// as given, without ToTitleCase.
        /// </summary>
        [ChatSubCommand("tags", "Forces exact capitalisation in tag name.", "tag-ForceCap", ChatAuthorizationLevel.Mod)]
        public static void TagsTagForceCap(User user, string tagName, string newName)
        {
            var featureName = "tag-ForceName";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tagNameSanitizedNew = Format.SanitizeTagName(newName);
            var currentTag = Data.GetChatTag(tagNameSanitized);
            // Renaming is allowed only when old and new names match ignoring case. For example,
            // "mvp" to "MVP" passes, while "mvp" to "vip" is refused.
            var canBeRenamed = tagNameSanitized.Equals(tagNameSanitizedNew, StringComparison.OrdinalIgnoreCase);
            if (currentTag == null)
            {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            // Because the names are equal apart from case, no duplicate-name scan is needed here,
            // unlike tag-rename.
            if (!canBeRenamed){
                Errors.ErrorChatTagsCapNotSame(user, featureName);
                return;
            }

            lock(ChatTagsDirector.configSaveLocker)
            {
                currentTag.TagName = tagNameSanitizedNew;
                ChatTagsDirector.SaveConfig();
                var text = Textual.LocalizeFormat("Tag name {0} has been changed to new name: {1}", "<color=yellow>" + tagNameSanitized + "</color>", "<color=yellow>" + tagNameSanitizedNew + "</color>");
                Chat.SendPlayerConf(user, text);
            }
        }

        /// <summary>
        /// Creates a tag with an empty member list; priority defaults to 1 and visibility to true
        /// when omitted.
        /// </summary>
        [ChatSubCommand("tags", "Creates new player chat tag.", "tag-add", ChatAuthorizationLevel.Mod)]
        public static void TagsTagAdd(User user, string tagName, string color, int priority = 1, bool visible = true)
        {
            var featureName = "tag-add";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            
            // Existing names are compared ignoring case, so "mod" is refused when "Mod" already
            // exists.
            bool nameExists = Data.GetAllTags().Any(x => x.TagName.Equals(tagNameSanitized, StringComparison.OrdinalIgnoreCase));
            var fontColor = Format.ReturnHtmlColor(color);
            
            if (nameExists)
            {
                Errors.ErrorChatTagExists(user, featureName, tagNameSanitized);
                return;
            }

            // Restricted names are refused before the color is looked at.
            if (Data.NameRestricted(tagNameSanitized))
            {
                Errors.ErrorProtectedTag(user, featureName);
                return;
            }
            
            if (fontColor == null)
            {
                Errors.ErrorColorInvalid(user, featureName, color);
                return;
            }

            // The new tag is built and appended inside the lock, so it reaches PlayerTags and the
            // saved file in one step.
            lock (ChatTagsDirector.configSaveLocker) {
                var newTag = new ChatTag{
                        Visible = visible,
                        Color = fontColor.ToUpper(),
                        TagName = tagNameSanitized.ToTitleCase(),
                        Priority = priority,
                        Members = new List<Member>()
                    };
                ChatTagsDirector.Config.PlayerTags.Add(newTag);
                ChatTagsDirector.SaveConfig();
                var text = Textual.LocalizeFormat("Created new player chat tag {0}{1}{2}", "<color=yellow>", Format.FormatSingleTag(newTag), "</color>");
                // Besides the confirmation to the moderator, creation is logged with the acting
                // user's name.
                var textLog = Textual.LocalizeFormat("{0} created new player chat tag {1}", user.Name, tagNameSanitized);
                Chat.SendPlayerConf(user, text);
                Log.LogMe(textLog);
            }
        }

        /// <summary>
        /// Deletes a tag from PlayerTags. Protected and EMGroup tags are refused.
        /// </summary>
        [ChatSubCommand("tags", "Removes specified player chat tag.", "tag-del", ChatAuthorizationLevel.Mod)]
        public static void TagsTagDel(User user, string tagName)
        {
            var featureName = "tag-del";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            bool nameExists = Data.GetAllTags().Any(x => x.TagName.Equals(tagNameSanitized, StringComparison.OrdinalIgnoreCase));
            var tagSelected = Data.GetChatTag(tagNameSanitized);
            
            // Both a case-insensitive scan over all tags and the GetChatTag lookup must succeed
            // before anything is removed.
            if (!nameExists || tagSelected == null)
            {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            // The protection check uses the stored name, which may differ in case from what was
            // typed.
            if (Data.NameRestricted(tagSelected.TagName))
            {
                Errors.ErrorProtectedTag(user, featureName);
                return;
            }
            
            if (tagSelected.Type == Config.TagType.EMGroup)
            {
                Errors.ErrorEMGroupTag(user, featureName, tagNameSanitized);
                return;
            }

            lock (ChatTagsDirector.configSaveLocker) {
                // List.Remove drops the first entry equal to tagSelected, and the object stays
                // usable for the confirmation preview below.
                ChatTagsDirector.Config.PlayerTags.Remove(tagSelected);
                ChatTagsDirector.SaveConfig();
                var text = Textual.LocalizeFormat("Removed player chat tag {0}", Format.FormatSingleTag(tagSelected));
                // Deletion is logged with the moderator's name, in the same way as tag-add.
                var textLog = Textual.LocalizeFormat("{0} removed player chat tag {1}", user.Name, tagNameSanitized);
                Chat.SendPlayerConf(user, text);
                Log.LogMe(textLog);
            }
        }

        /// <summary>
        /// Adds a player to a tag's member list. The admin tag and EMGroup tags cannot be granted
        /// this way.
        /// </summary>
        [ChatSubCommand("tags", "Assigns tag to the player.", "tag-grant", ChatAuthorizationLevel.Mod)]
        public static void TagsTagGrant(User user, string tagName, User targetUser)
        {
            var featureName = "tag-grant";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            // The member entry is built from targetUser before any checks, so it exists even when
            // the command is rejected.
            var member = Data.CreateMember(targetUser);
            
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }
            
            // The admin tag is matched by name ignoring case, so "Admin" and "ADMIN" are both
            // refused.
            if (tag.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                Errors.ErrorIsAdminTag(user, featureName);
                return;
            }

            // EMGroup tags refuse manual assignment.
            if (tag.Type == Config.TagType.EMGroup)
            {
                Errors.ErrorAssignUserEMGroupTag(user, featureName, tagNameSanitized);
                return;
            }

            lock (ChatTagsDirector.configSaveLocker) {
                // The tag is looked up again inside PlayerTags by Equals, and the member is
                // appended to that entry's Members list.
                ChatTagsDirector.Config.PlayerTags
                    .FirstOrDefault(t => t.Equals(tag)).Members.Add(member);
                ChatTagsDirector.SaveConfig();
                var text = Textual.LocalizeFormat("Tag {0} has been assigned to {1}.", Format.FormatSingleTag(tag), targetUser.UILink());
                Chat.SendPlayerConf(user, text);
            }
        }

        /// <summary>
        /// Removes a player from a tag's manually assigned members, matching them by SteamId or
        /// SlgId.
        /// </summary>
        [ChatSubCommand("tags", "Remove tag from the player.", "tag-revoke", ChatAuthorizationLevel.Mod)]
        public static void TagsTagRevoke(User user, string tagName, User targetUser)
        {
            var featureName = "tag-revoke";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            var member = Data.CreateMember(targetUser);
            if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
                return;
            }

            // A user with neither id could not be matched against stored members, so the command
            // stops here.
            if (Data.IsBogusUser(targetUser)) {
                var text = Textual.LocalizeFormat("SteamId and SlgId are both empty for user {0}!", targetUser.Name);
                Errors.Error(user, featureName, null, null, text);
                return;
            }

            if (tag.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                Errors.ErrorIsAdminTag(user, featureName);
                return;
            }
            
            if (tag.Type == Config.TagType.EMGroup) {
                Errors.ErrorAssignUserEMGroupTag(user, featureName, tagNameSanitized);
                return;
            }

            // Only players listed as manual members, as decided by IsMemberManualChatTag, can be
            // revoked; others get ErrorUserNotMemberTag.
            if (!Data.IsMemberManualChatTag(targetUser, tag)) {
                Errors.ErrorUserNotMemberTag(user, featureName, tagNameSanitized, targetUser);
                return;
            }
            
            lock (ChatTagsDirector.configSaveLocker) {
                // The member list is copied with ToList, filtered, and then assigned back to
                // tag.Members, instead of being edited in place.
                var tagMembers = ChatTagsDirector.Config.PlayerTags
                    .FirstOrDefault(t => t.Equals(tag)).Members.ToList();
                if (tagMembers != null) {
                    // With an empty list, nothing is saved and no confirmation is sent.
                    if (tagMembers.Count > 0) {
                        var validSteamId = Data.HasValidId(targetUser, Config.UserIdType.Steam);
                        var validSlgId = Data.HasValidId(targetUser, Config.UserIdType.SlgId);
                        // Each id is used only if HasValidId approves it. Example: if a user has a
                        // valid SteamId and an invalid SlgId, only entries with the same SteamId
                        // are removed. If both ids are valid, a match on either one removes the
                        // entry.
                        tagMembers.RemoveAll(m => (validSteamId && m.SteamId.Equals(targetUser.SteamId)) || (validSlgId && m.SlgId.Equals(targetUser.SlgId)));
                        tag.Members = tagMembers;
                        ChatTagsDirector.SaveConfig();
                        var text = Textual.LocalizeFormat("Tag {0} has been revoked from {1}.", Format.FormatSingleTag(tag), targetUser.UILink());
                        Chat.SendPlayerConf(user, text);
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the tag configuration from disk, refusing to reload when the file does not load
        /// cleanly.
        /// </summary>
        [ChatSubCommand("tags", "Reloads tags configuration from the files.", "tag-reload", ChatAuthorizationLevel.Mod)]
        public static void TagsTagReload(User user)
        {
            var featureName = "tag-reload";
            // LoadConfig is called first as a check; a null result means the file could not be
            // loaded, and the reload is abandoned.
            var loadedConfig = ChatTagsDirector.LoadConfig();
            if (loadedConfig == null) {
                var text = Textual.LocalizeStr("Your configuration file contains errors, reload aborted.");
                Errors.Error(user, featureName, null, null, text);
                return;
            }

            // ReloadConfig runs under the same lock as every edit, so it cannot interleave with a
            // command that is mid-save.
            lock(ChatTagsDirector.configSaveLocker)
            {
                ChatTagsDirector.ReloadConfig();

                var text = Textual.LocalizeStr("Configuration has been reloaded.");
                Chat.SendPlayerConf(user, text);
            }
        }

        /// <summary>
        /// Sets color, visibility and priority for one tag in one call.
        /// </summary>
        [ChatSubCommand("tags", "Configures targeted chat tag.", "tag-config", ChatAuthorizationLevel.Mod)]
        public static void TagsTagConfig(User user, string tagName, string color, bool visible, int priority)
        {
            var featureName = "tag-config";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var fontColor = Format.ReturnHtmlColor(color);
            var tag = Data.GetChatTag(tagNameSanitized);
            // The color is validated before existence, so a bad color is reported even for a tag
            // that does not exist.
            if (fontColor == null) {
                Errors.ErrorColorInvalid(user, featureName, color);
                return;
            }
            
            if (tag != null) {
                lock (ChatTagsDirector.configSaveLocker) {
                    // Color is upper-cased like in tag-color and tag-add, and all three values are
                    // written before the one save.
                    tag.Color = fontColor.ToUpper();
                    tag.Visible = visible;
                    tag.Priority = priority;
                    ChatTagsDirector.SaveConfig();
                    var tagFormatted = Format.FormatSingleTag(tag);
                    var text = Textual.LocalizeFormat("{0} tag configuration changed.", tagFormatted);
                    Chat.SendPlayerConf(user, text);
                }
            }
            else if (tag == null) {
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
            }
        }
        
        /// <summary>
        /// Opens an info panel listing a tag's name, color, preview, visibility, priority, type and
        /// members.
        /// </summary>
        [ChatSubCommand("tags", "Displays chat tag configuration.", "tag-show", ChatAuthorizationLevel.Mod)]
        public static void TagsTagDisplay(User user, string tagName)
        {
            var featureName = "tag-display";
            var tagNameSanitized = Format.SanitizeTagName(tagName);
            var tag = Data.GetChatTag(tagNameSanitized);
            // Fixed size used for the panel title's tag preview, regardless of the tag's stored
            // size.
            const int standardSize = 26;
            if (tag != null)
            {
                var labelName = Textual.LocalizeStr("Tag name");
                var labelColor = Textual.LocalizeStr("Tag color");
                var labelLooks = Textual.LocalizeStr("Tag looks");
                var labelVisible = Textual.LocalizeStr("Visible");
                var labelPriority = Textual.LocalizeStr("Priority");
                var labelType = Textual.LocalizeStr("Type");
                var labelMembers = Textual.LocalizeStr("<u>Members</u>");
                var tagColor = tag.Color;
                var tagFormatted = Format.FormatSingleTag(tag);
                var numOfMembersPerLine = 5;                               // How many members will be displayed in a single row.
                // Members are formatted according to the tag's Type, five per row as set just
                // above.
                var membersFormatted = Format.FormatTypeTagMembers(tag, tag.Type, numOfMembersPerLine);
                    if (membersFormatted == null)
                        membersFormatted = string.Empty;                      // This ensures that empty tags will still display proper table format.
                // Each line pairs a white label with a yellow value through
                // Display.TextDisplayColumn, and the empty AppendLine calls separate the groups.
                var textTag = new System.Text.StringBuilder();
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelName + ": </color>", 1, "<color=yellow>" + tag.TagName + "</color></size>", 1, ""));
                // The color line prints the color code rendered in that same color, so "#FF0000"
                // appears in red.
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelColor + ": </color>", 2, "<color=" + tagColor + ">" + tagColor + "</color>", 1, ""));
                textTag.AppendLine("");
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelLooks + ": </color>", 2, "</color>" + tagFormatted, 1, ""));
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelVisible + ": </color>", 2, "<color=yellow>" + tag.Visible + "</color></size>", 1, ""));
                textTag.AppendLine("");
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelPriority + ": </color>", 2, "<color=yellow>" + tag.Priority + "</color></size>", 1, ""));
                textTag.AppendLine(Display.TextDisplayColumn("<size=26><color=white>" + labelType + ": </color>", 2, "<color=yellow>" + tag.Type + "</color></size>", 1, ""));
                textTag.AppendLine("");
                textTag.AppendLine("<size=26><color=white>" + labelMembers + ": </color>" + "</size>");
                textTag.AppendLine(membersFormatted);    
                                
                // The panel is only opened for an online user; offline callers get no output at
                // all.
                if (Eco.Welbeto.Helpers.Player.IsOnline(user)) {
                    string displayTag = Format.FormatSingleTagOverrideSize(tag, standardSize);
                    // The panel id ends with the user's name, so each moderator's config panel has
                    // its own id.
                    user.Player.OpenInfoPanel(Textual.LocalizeFormat("{0} tag configuration", displayTag), textTag.ToString(), "nidtoolbox-tagconfig" + user.Name);
                }
            }
            else if (tag == null) {
                // A tag name that fails to resolve is reported the same way as in the editing
                // commands.
                Errors.ErrorChatTagNotExists(user, featureName, tagNameSanitized);
            }
        }
    }
}
