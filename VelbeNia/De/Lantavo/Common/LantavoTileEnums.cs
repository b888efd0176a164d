using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Defines the layout of a large tile - might be extended in future
    /// </summary>
    public enum LantavoTileLayoutLarge
    {
        /// <summary>
        /// Display only the icon
        /// </summary>
        IconOnly = 1,

        /// <summary>
        /// Display both icon and text
        /// </summary>
        IconAndText,

        /// <summary>
        /// Display both, icon and a double size of text without a footer
        /// </summary>
        IconAndTextDouble = 4,

        /// <summary>
        /// Display only the text
        /// </summary>
        TextOnly,

        /// <summary>
        /// Display the tile media
        /// </summary>
        Media,

        /// <summary>
        /// Display the tile toner level
        /// </summary>
        Toner,

        /// <summary>
        /// Custom Xaml tile content
        /// </summary>
        CustomContent,
#pragma warning disable 612,618
        /// <summary>
        /// For testing purposes. Should not be used in an actual project.
        /// </summary>
        [Obsolete("Testing should not be used in actual project")]
        Test,
#pragma warning restore 612,618
    }

    /// <summary>
    /// Defines the layout of a medium sized tile - might be extended in future
    /// </summary>
    public enum LantavoTileLayoutMedium
    {
        /// <summary>
        /// Display only the icon
        /// </summary>
        IconOnly = 1,

        /// <summary>
        /// Display both icon and text
        /// </summary>
        IconAndText,

        /// <summary>
        /// Display both icon and text side by side
        /// </summary>
        IconAndTextSideways,

        /// <summary>
        /// Display both, icon and a double size of text without a footer
        /// </summary>
        IconAndTextDouble,

        /// <summary>
        /// Display only the text
        /// </summary>
        TextOnly,

        /// <summary>
        /// Display the tile media
        /// </summary>
        Media,

        /// <summary>
        /// Display the tile toner level
        /// </summary>
        Toner,

        /// <summary>
        /// Custom Xaml tile content
        /// </summary>
        CustomContent,

#pragma warning disable 612,618
        /// <summary>
        /// For testing purposes. Should not be used in an actual project.
        /// </summary>
        [Obsolete("Testing should not be used in actual project")]
        Test,
#pragma warning restore 612,618

    }

    /// <summary>
    /// Defines the layout of a small sized tile - might be extended in future.
    /// </summary>
    public enum LantavoTileLayoutSmall
    {
        /// <summary>
        /// Display only the icon
        /// </summary>
        IconOnly = 1,

        /// <summary>
        /// Display both icon and text
        /// </summary>
        IconAndText,

        /// <summary>
        /// Display only the text
        /// </summary>
        TextOnly,

        /// <summary>
        /// Display the tile media
        /// </summary>
        Media,

        /// <summary>
        /// Display the tile toner level
        /// </summary>
        Toner,

        /// <summary>
        /// Custom Xaml tile content
        /// </summary>
        CustomContent,

#pragma warning disable 612,618
        /// <summary>
        /// For testing purposes. Should not be used in an actual project.
        /// </summary>
        [Obsolete("Testing should not be used in actual project")]
        Test
#pragma warning restore 612,618

    }

    /// <summary>
    /// Defines the size of the tile
    /// </summary>
    public enum LantavoTileSize
    {
        /// <summary>
        /// tiny tile - matches 70x70 tiles of WP7/8
        /// </summary>
        Small = 1,
        /// <summary>
        /// normal tile - matches 150x150 tiles of WP7/8
        /// </summary>
        Medium = 2,
        /// <summary>
        /// house size tile - matches 310x150 tiles of WP7/8
        /// </summary>
        Large = 3,
    }
}
