/*
 * Defines a home-screen tile as a ToggleButton subclass that adds only dependency properties:
 * header and display texts, icon templates and a content template per tile size, a size and
 * per-size layouts, a grid position, corner radius, alignment, several brushes and a color. No
 * methods or callbacks are declared, so the class does no work itself. The values sit in the WPF
 * property system, where styles, triggers and bindings can set and read them. Every property is
 * registered through the same VelbeNia.RegisterDependencyProperty helper with a lambda naming the
 * wrapper property, and some registrations pass an extra value argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Deriving from ToggleButton gives the tile IsChecked, Checked, Unchecked, click toggling and
    /// the Command support of ButtonBase, with no code here.
    /// </summary>
    public class LantavoHomescreenTile : ToggleButton
    {
        /// <summary>
        /// By WPF convention each wrapper has a public static readonly field with the same name
        /// plus the Property suffix. XAML and tooling look fields up by that name, so renaming only
        /// one side breaks markup that sets the property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, string>(x => x.Header);
        /// <summary>
        /// The wrapper must stay a bare GetValue and SetValue pair. XAML loading, bindings, styles
        /// and animations write the value through the property system directly and never call this
        /// setter, so logic placed here would be skipped.
        /// </summary>
        public string Header { get { return (string)GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public static readonly DependencyProperty DisplayStringProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, string>(x => x.DisplayString); 
        public string DisplayString { get { return (string)GetValue(DisplayStringProperty); } set { SetValue(DisplayStringProperty, value); } }

        public static readonly DependencyProperty SecondDisplayStringProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, string>(x => x.SecondDisplayString); 
        public string SecondDisplayString { get { return (string)GetValue(SecondDisplayStringProperty); } set { SetValue(SecondDisplayStringProperty, value); } }

        public static readonly DependencyProperty CheckedDisplayStringProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, string>(x => x.CheckedDisplayString); 
        public string CheckedDisplayString { get { return (string)GetValue(CheckedDisplayStringProperty); } set { SetValue(CheckedDisplayStringProperty, value); } }

        public static readonly DependencyProperty CommandTagProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, string>(x => x.CommandTag, "none");
        public string CommandTag { get { return (string)GetValue(CommandTagProperty); } set { SetValue(CommandTagProperty, value); } }

        /// <summary>
        /// A DataTemplate is a factory, not a visual: each presenter that applies it builds its own
        /// element tree, so one template instance can be shared by many tiles.
        /// </summary>
        public static readonly DependencyProperty IconTemplateProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DataTemplate>(x => x.IconTemplate); 
        public DataTemplate IconTemplate { get { return (DataTemplate)GetValue(IconTemplateProperty); } set { SetValue(IconTemplateProperty, value); } }

        public static readonly DependencyProperty SecondIconTemplateProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DataTemplate>(x => x.SecondIconTemplate); 
        public DataTemplate SecondIconTemplate { get { return (DataTemplate)GetValue(SecondIconTemplateProperty); } set { SetValue(SecondIconTemplateProperty, value); } }

        /// <summary>
        /// Small, medium and large content each get a separate template property, so a tile can
        /// carry all three at once, whatever its current size.
        /// </summary>
        public static readonly DependencyProperty SmallCustomContentTemplateProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DataTemplate>(x => x.SmallCustomContentTemplate); 
        public DataTemplate SmallCustomContentTemplate { get { return (DataTemplate)GetValue(SmallCustomContentTemplateProperty); } set { SetValue(SmallCustomContentTemplateProperty, value); } }

        public static readonly DependencyProperty MediumCustomContentTemplateProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DataTemplate>(x => x.MediumCustomContentTemplate); 
        public DataTemplate MediumCustomContentTemplate { get { return (DataTemplate)GetValue(MediumCustomContentTemplateProperty); } set { SetValue(MediumCustomContentTemplateProperty, value); } }

        public static readonly DependencyProperty LargeCustomContentTemplateProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DataTemplate>(x => x.LargeCustomContentTemplate); 
        public DataTemplate LargeCustomContentTemplate { get { return (DataTemplate)GetValue(LargeCustomContentTemplateProperty); } set { SetValue(LargeCustomContentTemplateProperty, value); } }

        /// <summary>
        /// The effect is stored by reference. If the same unfrozen DropShadowEffect is given to
        /// several tiles, changing one of its properties changes all of them.
        /// </summary>
        public static readonly DependencyProperty IconDropShadowEffectProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, DropShadowEffect>(x => x.IconDropShadowEffect); 
        public DropShadowEffect IconDropShadowEffect { get { return (DropShadowEffect)GetValue(IconDropShadowEffectProperty); } set { SetValue(IconDropShadowEffectProperty, value); } }

        /// <summary>
        /// CornerRadius is a struct with four corners. The value passed here has all four at zero,
        /// which draws square corners.
        /// </summary>
        public static readonly DependencyProperty TileCornerRadiusProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, CornerRadius>(x => x.TileCornerRadius, new CornerRadius(0, 0, 0, 0));
        public CornerRadius TileCornerRadius { get { return (CornerRadius)GetValue(TileCornerRadiusProperty); } set { SetValue(TileCornerRadiusProperty, value); } }

        public static readonly DependencyProperty HeaderTextAlignmentProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, TextAlignment>(x => x.HeaderTextAlignment, TextAlignment.Left);
        public TextAlignment HeaderTextAlignment { get { return (TextAlignment)GetValue(HeaderTextAlignmentProperty); } set { SetValue(HeaderTextAlignmentProperty, value); } }

        /// <summary>
        /// TileSize and the three layout properties are independent values, and setting TileSize
        /// changes no layout. Each layout is a distinct type, so a medium layout value cannot be
        /// assigned to the small or large property without a cast.
        /// </summary>
        public static readonly DependencyProperty TileSizeProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, LantavoTileSize>(x => x.TileSize, LantavoTileSize.Large);
        public LantavoTileSize TileSize { get { return (LantavoTileSize)GetValue(TileSizeProperty); } set { SetValue(TileSizeProperty, value); } }

        public static readonly DependencyProperty TileLayoutSmallProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, LantavoTileLayoutSmall>(x => x.TileLayoutSmall, LantavoTileLayoutSmall.IconOnly);
        public LantavoTileLayoutSmall TileLayoutSmall { get { return (LantavoTileLayoutSmall)GetValue(TileLayoutSmallProperty); } set { SetValue(TileLayoutSmallProperty, value); } }

        public static readonly DependencyProperty TileLayoutMediumProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, LantavoTileLayoutMedium>(x => x.TileLayoutMedium, LantavoTileLayoutMedium.IconOnly);
        public LantavoTileLayoutMedium TileLayoutMedium { get { return (LantavoTileLayoutMedium)GetValue(TileLayoutMediumProperty); } set { SetValue(TileLayoutMediumProperty, value); } }

        public static readonly DependencyProperty TileLayoutLargeProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, LantavoTileLayoutLarge>(x => x.TileLayoutLarge, LantavoTileLayoutLarge.IconOnly);
        public LantavoTileLayoutLarge TileLayoutLarge { get { return (LantavoTileLayoutLarge)GetValue(TileLayoutLargeProperty); } set { SetValue(TileLayoutLargeProperty, value); } }

        /// <summary>
        /// Row and Column are ordinary properties of the tile, not the Grid.Row and Grid.Column
        /// attached properties, so setting them does not place the tile in a Grid by itself. The
        /// int cast in the getter relies on the registered type staying int.
        /// </summary>
        public static readonly DependencyProperty RowProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, int>(x => x.Row, 0);
        public int Row { get { return (int)GetValue(RowProperty); } set { SetValue(RowProperty, value); } }

        public static readonly DependencyProperty ColumnProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, int>(x => x.Column, 0);
        public int Column { get { return (int)GetValue(ColumnProperty); } set { SetValue(ColumnProperty, value); } }

        /// <summary>
        /// A plain bool flag that nothing in this class reacts to, so it has an effect only where
        /// markup binds or triggers on it.
        /// </summary>
        public static readonly DependencyProperty IsInRefillBarProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, bool>(x => x.IsInRefillBar, false);
        public bool IsInRefillBar { get { return (bool)GetValue(IsInRefillBarProperty); } set { SetValue(IsInRefillBarProperty, value); } }

        /// <summary>
        /// These brushes are separate from the Foreground and Background inherited from Control.
        /// Setting the tile's Background leaves HeaderBackground and TileBackground unchanged, and
        /// the other way round.
        /// </summary>
        public static readonly DependencyProperty HeaderForegroundProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, Brush>(x => x.HeaderForeground);
        public Brush HeaderForeground { get { return (Brush)GetValue(HeaderForegroundProperty); } set { SetValue(HeaderForegroundProperty, value); } }

        public static readonly DependencyProperty HeaderBackgroundProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, Brush>(x => x.HeaderBackground);
        public Brush HeaderBackground { get { return (Brush)GetValue(HeaderBackgroundProperty); } set { SetValue(HeaderBackgroundProperty, value); } }

        public static readonly DependencyProperty TileForegroundProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, Brush>(x => x.TileForeground);
        public Brush TileForeground { get { return (Brush)GetValue(TileForegroundProperty); } set { SetValue(TileForegroundProperty, value); } }

        public static readonly DependencyProperty TileBackgroundProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, Brush>(x => x.TileBackground);
        public Brush TileBackground { get { return (Brush)GetValue(TileBackgroundProperty); } set { SetValue(TileBackgroundProperty, value); } }

        /// <summary>
        /// TileBackgroundColor is a Color, not a Brush, and is not linked to TileBackground.
        /// Changing one does not update the other, so markup that needs both in step must set both.
        /// Colors.Black is passed as its extra registration argument.
        /// </summary>
        public static readonly DependencyProperty TileBackgroundColorProperty = VelbeNia.RegisterDependencyProperty<LantavoHomescreenTile, Color>(x => x.TileBackgroundColor, Colors.Black);
        public Color TileBackgroundColor { get { return (Color)GetValue(TileBackgroundColorProperty); } set { SetValue(TileBackgroundColorProperty, value); } }
    }
}
