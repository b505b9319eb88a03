/*
 * Turns chat tags into rich-text markup for chat and tooltips, repairs invalid colour and bracket
 * settings, and builds member listings and colour help text. ReturnFormatedTags is the main path.
 * It fetches a user's tags from Data, resolves colours through ReturnHtmlColor, writes fixes back
 * onto the tag objects and saves the configuration, then hands each visible tag to
 * AddTagFormatters. FormatSingleTag and FormatSingleTagOverrideSize reach AddTagFormatters
 * directly with the stored values. Member lists are joined and wrapped by FormatMembersMaxPerLine
 * and FormatNewLineEveryNSpaces. CoreCorrectVersion stops the process when the core assembly it
 * finds is older than required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.TextLinks;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Welbeto.Helpers;
using Eco.Shared.Utils;
using NLog;
using System.Reflection;
using System.Text.RegularExpressions;


namespace Eco.Welbeto.ChatTags.Helpers {
    class Format {
        public enum DisplayRemovedAdded { Added, Removed }
        /// <summary>
        /// Used only by CoreCorrectVersion to log a version failure.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("WelbetoToolbox - ChatTags");

        /// <summary>
        /// Keys are lower-case, which ReturnHtmlColor depends on because it lowercases its input
        /// before the lookup; the values are the hex strings substituted for those names.
        /// </summary>
        public static Dictionary<string, string> htmlColors = new() {
            { "black","#000000"},
            { "green","#008000"},
            { "silver","#C0C0C0"},
            { "lime","#00FF00"},
            { "gray","#808080"},
            { "olive","#808000"},
            { "white","#FFFFFF"},
            { "yellow","#FFFF00" },
            { "maroon","#800000"},
            { "navy","#000080"},
            { "red","#FF0000"},
            { "blue","#0000FF"},
            { "purple","#800080"},
            { "teal","#008080"},
            { "fuchsia","#FF00FF"},
            { "aqua","#00FFFF"},
        };

        /// <summary>
        /// Tags are emitted in the set's enumeration order with nothing between them; hidden tags
        /// are skipped, and a user with no tags gets an empty string.
        /// </summary>
        public static string ReturnFormatedTags(User user) {
            List<string> list = new();
            var unorderedChatTagSet = Data.GetUserChatTags(user);
            bool wasErrorsInSettings = false;
            if (unorderedChatTagSet != null && unorderedChatTagSet.Count > 0) {
                foreach (var chatTag in unorderedChatTagSet) {
                    // All three colours are resolved before the Visible check; a null result marks
                    // an unaccepted value, which is repaired below.
                    var tagColor = ReturnHtmlColor(chatTag.Color);
                    var bracketColor = ReturnHtmlColor(chatTag.BracketColor);
                    var underlineColor = ReturnHtmlColor(chatTag.UnderlineColor);
                    var bracket1 = '[';
                    var bracket2 = ']';

                    if (chatTag.Visible) {
                        // Brackets must be one or two characters, as the commands accept; one
                        // character stands on both sides. Any other value, including null, falls
                        // back to "[]".
                        if (chatTag.Brackets != null && chatTag.Brackets.Length is 1 or 2) {
                            // With "<>" bracket1 is '<' and bracket2 is '>'; with "|" both are
                            // '|'.
                            bracket1 = chatTag.Brackets[0];
                            bracket2 = chatTag.Brackets[^1];
                        }
                        else {
                            string shortMessage = Textual.LocalizeFormat("Brackets string {0} for tag {1} is incorrect. Using the default.", chatTag.Brackets, chatTag.TagName);
                            // The repair is written into the tag itself, so the next save no
                            // longer holds the bad value.
                            chatTag.Brackets = "[]";
                            Errors.ErrorConsole(shortMessage);
                            wasErrorsInSettings = true;
                        }
                        if (bracketColor == null) {
                            Errors.ErrorConsole(Textual.LocalizeFormat("{0} is not an accepted color value for tag brackets, switching brackets of tag {1} back to the default color.", chatTag.BracketColor, chatTag.TagName));
                            // The fallback equals the default of ChatTag.BracketColor, as the
                            // other two fallbacks equal their property defaults.
                            bracketColor = "#FDE698";
                            chatTag.BracketColor = "#FDE698";
                            wasErrorsInSettings = true;
                        }
                        if (tagColor == null) {
                            Errors.ErrorConsole(Textual.LocalizeFormat("{0} is not an accepted color value, switching tag {1} back to the default color (yellow)", chatTag.Color, chatTag.TagName));
                            tagColor = "#FFFF00";
                            chatTag.Color = "#FFFF00";
                            wasErrorsInSettings = true;
                        }
                        if (underlineColor == null) {
                            Errors.ErrorConsole(Textual.LocalizeFormat("{0} is not an accepted color for underline, switching underline color of tag {1} back to the default color (yellow)", chatTag.UnderlineColor, chatTag.TagName));
                            underlineColor = "#FDE698";
                            chatTag.UnderlineColor = "#FDE698";
                            wasErrorsInSettings = true;
                        }
                        // Color is written again with the resolved value, so a named colour such
                        // as "red" is stored as "#FF0000" whenever a save happens; the lock is
                        // ChatTagsDirector.configSaveLocker, shared with other writers of the
                        // configuration.
                        if (wasErrorsInSettings) {
                            lock (ChatTagsDirector.configSaveLocker) {
                                chatTag.Color = tagColor;
                                ChatTagsDirector.SaveConfig();
                            }
                        }
                        // Brackets are passed as the chars chosen above, so the fallback '[' and
                        // ']' apply directly without reading the repaired string.
                        string formatedChatTagName = AddTagFormatters(bracketColor, bracket1, chatTag.TagName, tagColor, bracket2, underlineColor, chatTag);
                        list.Add(formatedChatTagName);
                    }
                }
            }
            // Two visible tags give their two "<size=...>...</size>" blocks back to back.
            if (list != null && list.Count > 0) {
                return string.Join(string.Empty, list);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one tag's rich text, opening size, italic, underline and colour tags and closing
        /// them in reverse order so they nest. With overrideSize false, tag.Size is used and
        /// newSize is ignored. For "Mod" at size 22 with default brackets and colours and no
        /// styling the result is
        /// "&lt;size=22&gt;&lt;color=#FDE698&gt;[&lt;/color&gt;&lt;color=#FFFF00&gt;Mod&lt;/color&gt;&lt;color=#FDE698&gt;]&lt;/color&gt;&lt;/size&gt;".
        /// </summary>
        public static string AddTagFormatters(string bracketColor, char bracketOpen, string tagName, string tagColor, char bracketClose, string underlineColor, ChatTag tag, bool overrideSize = false, int newSize = 23) {
            int size = tag.Size;
            if (overrideSize) {
                size = newSize;
            }
            List<string> resultList = new() {
                $"<size={size}>"
            };
            resultList.Add($"<color={bracketColor}>{bracketOpen}</color>");

            if (tag.Italic) {
                resultList.Add("<i>");
            }
            if (tag.Underline) {
                // The underline colour tag opens outside the u tag, and the name's own colour tag
                // sits inside both.
                resultList.Add($"<color={underlineColor}>");
                resultList.Add("<u>");
            }
            resultList.Add($"<color={tagColor}>{tagName}</color>");
            if (tag.Underline) {
                resultList.Add("</u>");
                resultList.Add("</color>");
            }
            if (tag.Italic) {
                resultList.Add("</i>");
            }
            resultList.Add($"<color={bracketColor}>{bracketClose}</color>");
            resultList.Add("</size>");
            return string.Join(string.Empty, resultList);
        }

        /// <summary>
        /// Returns a hex string for an accepted colour, otherwise null. Whitespace is removed and
        /// the text lowercased first, so " Red " becomes "red" and maps to "#FF0000", "#0F0"
        /// becomes "#0f0" and passes the three-or-six-digit hex pattern, and "#12345" or "orange"
        /// give null.
        /// </summary>
        public static string ReturnHtmlColor(string color) {
            var formatedColor = Regex.Replace(color, @"\s+", "").ToLower();
            var isHtmlColor = IsValidHtmlColor(formatedColor);
            var isHex = Regex.IsMatch(formatedColor, @"^#(?:[0-9a-fA-F]{3}){1,2}$");

            if (isHtmlColor) {
                if (htmlColors.TryGetValue(formatedColor, out string outColor)) {
                    return outColor;
                }
                else {
                    return null;
                }
            }
            else if (!isHtmlColor && isHex) {
                return formatedColor;
            }

            return null;
        }

        /// <summary>
        /// Compares the whitespace-stripped value, ignoring case, against the named-colour keys
        /// only, so any hex string gives false.
        /// </summary>
        public static bool IsValidHtmlColor(string color) {
            var formatedColor = Regex.Replace(color, @"\s+", "").ToLower();
            if (htmlColors.Any(c => c.Key.Equals(formatedColor, StringComparison.OrdinalIgnoreCase))) {
                return true;
            }
            return false;
        }

        public static string SanitizeTagName(string name) => name.Trim();

        /// <summary>
        /// Only the first character is upper-cased and the rest kept, so "admin" gives "Admin" and
        /// "mOD" gives "MOD"; a single character works because text[1..] is then empty.
        /// </summary>
        public static string CapitlizeString(string text) {
            string retString = string.Empty;
            switch (text) {
                case null: 
                    retString = string.Empty; 
                    break;
                case "": 
                    retString = string.Empty; 
                    break;
                default: 
                    retString = text.First().ToString().ToUpper() + text[1..]; 
                    break;

            }
            return retString;
        }

        /// <summary>
        /// Names are joined with ", " so that FormatNewLineEveryNSpaces finds a space after each
        /// comma to replace.
        /// </summary>
        public static string FormatMembersMaxPerLine(HashSet<string> namesSet, int maxPerLine) {
            var data = string.Join(", ", namesSet);
            var splittedNames = FormatNewLineEveryNSpaces(maxPerLine, ',', data);
            return splittedNames;
        }

        /// <summary>
        /// Returns a localized message instead of throwing. A null tag, an unknown type, a missing
        /// group or any exception gives "Unable to determine.", and having nobody to list gives the
        /// not-assigned message.
        /// </summary>
        public static string FormatTypeTagMembers(ChatTag tag, Config.TagType type, int maxPerLine) {
            var emptyTaggedMemberList = Textual.LocalizeStr("This tag has not been assigned to anyone.");
            var nameOutputFailed = Textual.LocalizeStr("Unable to determine.");
            var userLinksString = new HashSet<string>();

            if (tag != null) {
                try {
                    if (type == Config.TagType.Manual) {

                        //sort by name
                        if (tag.Members != null && tag.Members.Count > 0) {
                            // The sorted list is stored back into tag.Members, so listing a tag
                            // also reorders its member list.
                            tag.Members = tag.Members.OrderBy(m => m.Name).ToList();

                            // Each member is looked up by both ids and turned into a UI link;
                            // identical links collapse into one set entry, and any exception here
                            // is caught below.
                            userLinksString = tag.Members.Select(m => UserManager.FindUserById(m.SteamId, m.SlgId).UILink().ToString()).ToHashSet();

                            if (userLinksString != null) {
                                if (userLinksString.Count > 0) {
                                    return FormatMembersMaxPerLine(userLinksString, maxPerLine);
                                }
                                else {
                                    return emptyTaggedMemberList;
                                }
                            }
                            else {
                                return nameOutputFailed;
                            }
                        }
                        else {
                            return emptyTaggedMemberList;
                        }
                    }
                    else if (type == Config.TagType.EMGroup) {
                        // This outputs everyone in the group instead of just who has this chattag.
                        var emGroup = EM.GetGroup(tag.TagName);
                        if (emGroup != null && emGroup.GroupUsers != null) {
                            // A tag named "admin" lists every user whose IsAdminOrDev is set,
                            // whoever the group holds, which matches how ChatTagEnsureProperAdmin
                            // hands out that tag.
                            if (tag.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase)) {
                                var adminUsers = UserManager.Users.Where(u => u.IsAdminOrDev).ToHashSet();
                                if (adminUsers != null && adminUsers.Count > 0) {
                                    var adminLinks = adminUsers.Select(a => a.UILink().ToString()).ToHashSet();
                                    if (adminLinks != null && adminLinks.Count > 0) {
                                        // This branch wraps at a fixed nine names per line rather
                                        // than at maxPerLine.
                                        return FormatMembersMaxPerLine(adminLinks, 9);
                                    }
                                    else {
                                        return emptyTaggedMemberList;
                                    }
                                }
                                else {
                                    return emptyTaggedMemberList;
                                }
                            }
                            if (emGroup.GroupUsers.Count > 0) {
                                userLinksString = emGroup.GroupUsers.Select(m => UserManager.FindUserById(m.SteamID, m.SlgID).UILink().ToString()).ToHashSet();
                                if (userLinksString != null && userLinksString.Count > 0) {
                                    return FormatMembersMaxPerLine(userLinksString, 9);
                                }
                                return emptyTaggedMemberList;
                            }
                            return emptyTaggedMemberList;
                        }
                    }
                    return nameOutputFailed;
                }
                catch (Exception) {
                    return nameOutputFailed;
                }
            }
            else {
                return nameOutputFailed;
            }
        }

        /// <summary>
        /// Makes the admin tag follow the target user's IsAdminOrDev flag. Such a user gains the
        /// first admin tag from existingTags when chatTagSet has none, and any other user loses
        /// every tag named admin, ignoring case. The passed set is changed in place and also
        /// returned.
        /// </summary>
        public static HashSet<ChatTag> ChatTagEnsureProperAdmin(HashSet<ChatTag> chatTagSet, User targetUser, HashSet<ChatTag> existingTags) {
            bool isAdminOrDev = targetUser.IsAdminOrDev;

            if (isAdminOrDev && existingTags.Any(c => c.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase) && !chatTagSet.Any(x => x.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase)))) {
                chatTagSet.Add(existingTags.FirstOrDefault(x => x.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase)));
            }

            if (!isAdminOrDev) {
                if (chatTagSet.Any(x => x.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase)) && !isAdminOrDev) {
                    chatTagSet.RemoveWhere(x => x.TagName.Equals("admin", StringComparison.OrdinalIgnoreCase));
                }
            }
            return chatTagSet;
        }

        /// <summary>
        /// After every n-th separator, the character right after it is replaced with
        /// "&lt;br&gt;". This relies on the ", " join, where that character is the space. With 2
        /// and "a, b, c" the result is "a, b,&lt;br&gt;c".
        /// </summary>
        public static string FormatNewLineEveryNSpaces(int n, char separator, string targetText) {
            // The builder is edited while it is scanned; the inserted "<br>" holds no separator,
            // so counting carries on correctly past it, and the loop bound follows the growing
            // length.
            StringBuilder targetTextBuilder = new StringBuilder(targetText);
            int counter = 0;
            for (int i = 0; i < targetTextBuilder.Length; i++) {
                if (targetTextBuilder[i] == separator) {
                    counter++;
                }
                if (counter == n) {
                    // Nothing is added after the last name, because no separator follows it.
                    targetTextBuilder.Remove(i + 1, 1);
                    targetTextBuilder.Insert(i + 1, "<br>");
                    counter = 0;
                }
            }
            return targetTextBuilder.ToString();
        }

        /// <summary>
        /// For Added, writes one console line with the tag names joined by ", "; a null list
        /// returns at once.
        /// </summary>
        public static void ConsoleDisplayRemovedAddedTags(DisplayRemovedAdded type, List<ChatTag> list) {
            if (list == null) {
                return;
            }

            if (list != null && list.Count > 0 && type == DisplayRemovedAdded.Added) {
                var consMesage = Textual.LocalizeStr("Added following new Chat Tags: ");
                var splitListNames = list.Select(e => e.TagName);
                Textual.WriteLine($"{consMesage}{string.Join(", ", splitListNames)}");
            }
        }

        /// <summary>
        /// Builds help text for the accepted colour formats. With colorColors true, each named
        /// colour is shown in its own colour from a fixed string. Otherwise the names come from the
        /// keys of htmlColors, shown in white and comma-separated. The three localized paragraphs
        /// are each preceded by two line breaks.
        /// </summary>
        public static string ValidHtmlColorsMessage(bool colorColors) {
            string colorsFormated = string.Empty;
            string htmlColorInfoMessage = string.Empty;
            string namedColorsMessage = string.Empty;
            string fullColorMessage = string.Empty;

            if (colorColors) {
                colorsFormated = "<color=#000000>Black </color>" +
                    "<color=#008000>Green </color>" +
                    "<color=#C0C0C0>Silver </color>" +
                    "<color=#00FF00>Lime </color>" +
                    "<color=#808080>Gray </color>" +
                    "<color=#808000>Olive </color>" +
                    "<color=#FFFFFF>White </color>" +
                    "<color=#FFFF00>Yellow </color>" +
                    "<color=#800000>Maroon </color>" +
                    "<color=#000080>Navy </color>" +
                    "<color=#FF0000>Red </color>" +
                    "<color=#0000FF>Blue </color>" +
                    "<color=#800080>Purple </color>" +
                    "<color=#008080>Teal </color>" +
                    "<color=#FF00FF>Fuchsia </color>" +
                    "<color=#00FFFF>Aqua </color><br><br>";
            }
            else {
                // Names appear here in the dictionary's enumeration order and lower-case, unlike
                // the capitalised fixed list above.
                List<string> colorsPrep = new();
                htmlColors.ForEach(c => colorsPrep.Add($"<color=white>{c.Key}</color>"));
                colorsFormated = string.Join(", ", colorsPrep);
            }
            fullColorMessage = Textual.LocalizeFormat("You can define {0}any color{1} in {2}hexadecimal format{3}{4} prefixed by {5}#{6}, for example: {7}{8}{9}",
                "<color=white>", "</color>", "<color=yellow>", "</color>", "<br>", "<color=yellow>", "</color>", "<color=green>", "#808000", "</color>");
            htmlColorInfoMessage = Textual.LocalizeFormat("Visit {0} for examples.", "<color=#90EE90>https://htmlcolorcodes.com/</color>");
            namedColorsMessage = Textual.LocalizeFormat("There are also {0}named colors{1} available:{2}{3}{4}", "<color=green>", "</color>", "<br>", "<br>", colorsFormated);

            return $"<br><br>{fullColorMessage}<br><br>{htmlColorInfoMessage}<br><br>{namedColorsMessage}";
        }

        /// <summary>
        /// Uses the stored colour strings as they are, without ReturnHtmlColor, and takes the first
        /// and last characters of Brackets, so a one-character bracket stands on both sides. A null
        /// tag gives an empty string.
        /// </summary>
        public static string FormatSingleTag(ChatTag tag) {
            if (tag == null) {
                return string.Empty;
            }

            return AddTagFormatters(tag.BracketColor, tag.Brackets[0], tag.TagName, tag.Color, tag.Brackets[^1], tag.UnderlineColor, tag);
        }
        /// <summary>
        /// Works like FormatSingleTag, except that the given size replaces tag.Size.
        /// </summary>
        public static string FormatSingleTagOverrideSize(ChatTag tag, int size) {
            if (tag == null) {
                return string.Empty;
            }
            return AddTagFormatters(tag.BracketColor, tag.Brackets[0], tag.TagName, tag.Color, tag.Brackets[^1], tag.UnderlineColor, tag, true, size);
        }

        /// <summary>
        /// Stops the server when a loaded assembly whose name starts with "welbeto-core" is older
        /// than requiredVersion. If no such assembly is loaded, it returns without a check.
        /// </summary>
        public static void CoreCorrectVersion(Version requiredVersion) {
            // The full name is matched by a case-sensitive prefix comparison.
            var coreAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.StartsWith("welbeto-core"));
            if (coreAssembly != null) {
                // System.Version compares component by component, so 1.2.10 counts as newer than
                // 1.2.9.
                if (coreAssembly.GetName().Version >= requiredVersion) {
                    return;
                }
                else {
                    logger.Error("This module requires welbeto-core version: " + requiredVersion.ToString() + ". Update welbeto-core module and restart your server.");
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine();
                    Console.WriteLine("[WelbetoToolbox]: FATAL ERROR! Module requires welbeto-core version: " + requiredVersion.ToString() + "! Update WelbetoToolbox core module to required version and restart your server.");
                    // The pause keeps the red message visible before Environment.FailFast ends the
                    // process at once, without running finally blocks.
                    Thread.Sleep(3000);
                    Console.ResetColor();
                    Environment.FailFast(null);
                }
            }
        }
    }
}
