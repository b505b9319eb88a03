/*
 * Returns true when chat text contains "/grp-add" or "/grp-del" in any letter case, anywhere in
 * the text.
 */
namespace Eco.Welbeto.ChatTags.Helpers
{
    public class CommandTriggers
    {        
        public static bool ShouldTriggerTagsUpdate(string text)
        {
            return text.Contains("/grp-add", System.StringComparison.OrdinalIgnoreCase) ||
                   text.Contains("/grp-del", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
