using System.Collections.Generic;

namespace Eco.Welbeto.ChatTags.Entities {
    /// <summary>
    /// A tag's settings as kept in the config. Its defaults match the fallbacks ReturnFormatedTags
    /// writes back when a setting is invalid: "[]", "#FFFF00" for the name and "#FDE698" for
    /// brackets and underline. Colour properties also accept any named colour from
    /// Format.htmlColors.
    /// </summary>
    public class ChatTag {
        /// <summary>
        /// The name of the tag as displayed to all.
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// Defines the color of the tag. Hexadecimal prefixed by '#', example '#00EE00'
        /// </summary>
        public string Color { get; set; } = "#FFFF00";

        /// <summary>
        /// Defines the brackets. Two character string, example '[]', '<>' or '()', or one character that stands on both sides
        /// </summary>
        public string Brackets { get; set; } = "[]";

        /// <summary>
        /// Defines the color of the brackets. Hexadecimal prefixed by '#', example '#00EE00'
        /// </summary>
        public string BracketColor { get; set; } = "#FDE698";

        /// <summary>
        /// Defines the size of the tag.
        /// </summary>
        public int Size { get; set; } = 22;

        /// <summary>
        /// Indicates whether the tag should be <i>italic</i>.
        /// </summary>
        public bool Italic { get; set; }

        /// <summary>
        /// Indicates whether the tag should be <u>underlined</u>.
        /// </summary>
        public bool Underline { get; set; }

        /// <summary>
        /// Defines the color of the underline. Hexadecimal prefixed by '#', example '#00EE00'
        /// </summary>
        public string UnderlineColor { get; set; } = "#FDE698";

        /// <summary>
        /// Indicates whether the tag is visible or hidden from all.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Defines the tag type. 'Manual' is a manual tag, anything can be used here. 'EMGroup' is a tag generated from EM Groups (shouldn't be used for manual tag production).
        /// </summary>
        public Config.TagType Type { get; set; }

        public int Priority { get; set; } = 1;

        /// <summary>
        /// Indicates whether the tag shows in the player's tooltip.
        /// </summary>
        public bool ShowInTooltip { get; set; } = true;

        /// <summary>
        /// Defines the size of the tag in the tooltip.
        /// </summary>
        public int SizeInTooltip { get; set; } = 22;

        /// <summary>
        /// List of members this tag is assigned to.
        /// </summary>
        public List<Member> Members { get; set; } = new(); // settable for Json serializer / deserializer
    }

    /// <summary>
    /// A tagged user. SteamId and SlgId are passed to UserManager.FindUserById to build member
    /// links; Name is only the sort key.
    /// </summary>
    public class Member {
        public string Name { get; set; }
        public string SteamId { get; set; }
        public string SlgId { get; set; }
    }
}
