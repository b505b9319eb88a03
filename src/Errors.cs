/*
 * Builds localized messages and hands them to the base class's ErrorConsole or Error. Config
 * problems found at load go to the server console. Misuse of a chat command goes to the calling
 * user as Error(user, cmd, null, null, message). Users without usable ids are reported to the
 * console either as a list or one at a time. The methods only format text, and every output goes
 * through the two inherited calls.
 */
using System.Collections.Generic;
using System.Linq;
using Eco.Gameplay.Players;
using Eco.Gameplay.Systems.TextLinks;
using Eco.Welbeto.ChatTags.Helpers;
using Eco.Welbeto.Helpers;
using static Eco.Welbeto.Errors;

namespace Eco.Welbeto.ChatTags
{
    internal class Errors : Eco.Welbeto.Errors
    {

        #region Bad config
        /// <summary>
        /// Relays.CheckCorrectTagProperties calls this when Format.ReturnHtmlColor rejects the
        /// tag's main color. Despite its name, colorCategory receives the tag's name.
        /// </summary>
        public static void ErrorConsoleWrongColorValue(string colorCategory, string wrongValue)
        {
            string info  = Textual.LocalizeFormat("Color value {0} set for {1} is not valid. Default color will be used.", wrongValue, colorCategory);
            string hints = Textual.LocalizeStr("Make sure you either use HEX color code or one of the 16 available color names.");

            ErrorConsole(info, hints);
        }

        /// <summary>
        /// Called for a rejected UnderlineColor. The hint text is the same as for the main and
        /// bracket colors.
        /// </summary>
        public static void ErrorConsoleWrongUnderlineColorValue(string colorCategory, string wrongValue)
        {
            string info  = Textual.LocalizeFormat("Underline color value {0} set for {1} is not valid. Default color will be used.", wrongValue, colorCategory);
            string hints = Textual.LocalizeStr("Make sure you either use HEX color code or one of the 16 available color names.");

            ErrorConsole(info, hints);
        }

        /// <summary>
        /// Called for a rejected BracketColor, with the tag's name as colorCategory.
        /// </summary>
        public static void ErrorConsoleWrongBracketsColorValue(string colorCategory, string wrongValue)
        {
            string info  = Textual.LocalizeFormat("Brackets color value {0} set for {1} is not valid. Default color will be used.", wrongValue, colorCategory);
            string hints = Textual.LocalizeStr("Make sure you either use HEX color code or one of the 16 available color names.");

            ErrorConsole(info, hints);
        }

        /// <summary>
        /// Called when the Brackets string length is outside 1 to 2. No hint is passed, so
        /// ErrorConsole gets only the info line.
        /// </summary>
        public static void ErrorConsoleWrongBracketsValue(string colorCategory, string wrongValue)
        {
            string info = Textual.LocalizeFormat("Brackets characters {0} set for {1} is are not valid. Default brackets will be used.", wrongValue, colorCategory);

            ErrorConsole(info);
        }

        /// <summary>
        /// Takes the file name to show. This method does not stop the server; it only asks the
        /// operator to restart.
        /// </summary>
        public static void ErrorConsoleUnableConfig(string file)
        {
            ErrorConsole(Textual.LocalizeFormat("{0} contains errors. Please check the log above, correct errors and restart the server.", file));
        }
        #endregion

        #region Users errors        
        /// <summary>
        /// Each chat error builds one localized sentence and sends it to the user. The two middle
        /// arguments of Error are always null here.
        /// </summary>
        public static void ErrorChatBracketsIncorrect(User user, string cmd)
        {
            string err = Textual.LocalizeStr("Bracket type should contain only two characters: opening and closing - i.e. <>, [], or **");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorChatTagNotExists(User user, string cmd, string tagName)
        {
            string err = Textual.LocalizeFormat("Specified tag {0} does not exist.", tagName);
            Error(user, cmd, null, null, err);
        }

        public static void ErrorChatTagExists(User user, string cmd, string tagName)
        {
            string err = Textual.LocalizeFormat("Specified tag {0} already exists.", tagName);
            Error(user, cmd, null, null, err);
        }

        public static void ErrorChatTagsCapNotSame(User user, string cmd)
        {
            // Used for a rename that may change only letter case. For example, "vip" to "VIP" is
            // allowed, but "vip" to "vips" is not.
            string err = Textual.LocalizeStr("New name must match the old name. Only size (capitalisation) of the letters can differ");
            Error(user, cmd, null, null, err);
        }

        /// <summary>
        /// The color is trimmed before it is shown. The list of valid colors from
        /// Format.ValidHtmlColorsMessage is appended right after the invalid-color sentence, and
        /// colorColors is passed through to that list.
        /// </summary>
        public static void ErrorColorInvalid(User user, string cmd, string color, bool colorColors = true)
        {
            string messageInvalid = Textual.LocalizeFormat("Selected color: {0} is invalid.", color.Trim());
            string message = Format.ValidHtmlColorsMessage(colorColors);

            message = messageInvalid + message;

            Error(user, cmd, null, null, message);
        }

        public static void ErrorProtectedTag(User user, string cmd)
        {
            string err = Textual.LocalizeStr("Tag with this name, cannot be added or removed, it belongs to the protected EM Group or is otherwise vital. Remember that all chat tags can still be hidden!");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorEMGroupTag(User user, string cmd, string tagName)
        {
            // The markup is passed as format arguments, so the tag name is shown in yellow and "EM
            // Group" in bold around the localized sentence.
            string err = Textual.LocalizeFormat("{0}{1}{2} was created for {3}EM Group{4}, if you want to alter it, simply change the EM Group.", "<color=yellow>", tagName, "</color>", "<b>", "</b>");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorPriorityNegative(User user, string cmd)
        {
            string err = Textual.LocalizeStr("Priority must not be negative!");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorAssignUserEMGroupTag(User user, string cmd, string tagName)
        {
            // Same markup layout as ErrorEMGroupTag, but the advice is to change group membership
            // instead of the tag.
            string err = Textual.LocalizeFormat("{0}{1}{2} was created for {3}EM Group{4}, if you want to assign it or remove, simply add/remove players to/from your EM Group.", "<color=yellow>", tagName, "</color>", "<b>", "</b>");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorIsAdminTag(User user, string cmd)
        {
            string err = Textual.LocalizeStr("Admin tag is assigned automatically to all admins. Simply make player an admin or demote them, to alter it.");
            Error(user, cmd, null, null, err);
        }

        public static void ErrorUserNotMemberTag(User user, string cmd, string tagName, User targetUser)
        {
            // targetUser.UILink() makes the player's name a chat link. The tag name is colored
            // yellow.
            string err = Textual.LocalizeFormat("{0} is not a member of {1}{2}{3} tag.", targetUser.UILink(), "<color=yellow>", tagName, "</color>");
            Error(user, cmd, null, null, err);
        }
        #endregion

        #region Bogus users
        public static void ErrorConsoleBogusUsersList(HashSet<User> bogusUsers)
        {
            // Names are joined with ", ", so users A and B appear as "A, B".
            // Relays.PopulateBogusUsers calls this only with a non-empty set.
            string info = Textual.LocalizeFormat("Users without both SteamId and SlgId: {0} chattags won't be available for these users.", string.Join(", ", bogusUsers.Select(x => x.Name)));
            ErrorConsole(info);
        }

        public static void ErrorConsoleBogusUserFound(User targetUser)
        {
            // Data.GetUserChatTags calls this the first time it meets such a user, just after
            // caching them in Config.bogusUsers. The same user is not reported again.
            string info = Textual.LocalizeFormat("User without both SteamId and SlgId detected: {0} chattags won't be available for this user.", targetUser.Name);
            ErrorConsole(info);
        }
        #endregion
    }
}
