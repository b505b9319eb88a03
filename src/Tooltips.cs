/*
 * Builds the tooltip text that lists a user's chat tags. It fetches the user's tags from Data and
 * keeps those flagged ShowInTooltip. Each tag name is wrapped in rich-text markup for size and
 * colour, with optional underline and italic, and the results are joined with commas.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eco.Gameplay.Systems.Tooltip;
using Eco.Welbeto.ChatTags.Entities;
using Eco.Gameplay.Players;
using Eco.Welbeto.ChatTags.Helpers;

namespace Eco.Welbeto.ChatTags
{
    public static class Tooltips
    {
        #region Tooltips Region
        [Tooltip(0)]
        public static string RolesTip(this User user)
        {
            var tags = Data.GetUserChatTags(user);
            // A set, so tags producing identical markup appear only once.
            var result = new HashSet<string>();

            if (tags != null)
            {
                if (tags.Count > 0)
                {
                    if (tags.Any(t => t.ShowInTooltip))
                    {
                        foreach(var item in tags)
                        {
                            if(item.ShowInTooltip)
                            {
                                StringBuilder tag = new StringBuilder();
                                tag.Append($"<b><size={item.SizeInTooltip}>");
                                tag.Append("<color=" + Format.ReturnHtmlColor(item.Color) + ">");
                                tag.Append(item.TagName);
                                tag.Append("</color>" + "</size></b>");
                                if (item.Underline)
                                {
                                    // Inserting at the front makes the underline colour and tags
                                    // wrap the existing bold, size and colour markup.
                                    tag.Insert(0, "<color=" + Format.ReturnHtmlColor(item.UnderlineColor) + ">" + "<u>");
                                    tag.Append("</u>");
                                    tag.Append("</color>");
                                }
                                if (item.Italic)
                                {
                                    // Added last, so italic is outermost, e.g.
                                    // <i><color=…><u><b><size=…>…</size></b></u></color></i>.
                                    tag.Insert(0, "<i>");
                                    tag.Append("</i>");
                                }
                                result.Add(tag.ToString());
                            }
                        }
                        // Zero or one entries need no separator.
                        if (result.Count > 1) return string.Join(", ", result);
                        return string.Join("", result); 
                    }
                }
            }
            // Reached when tags are null, empty, or none are shown.
            return string.Empty;
        }
        #endregion Tooltips Region

    }
}
