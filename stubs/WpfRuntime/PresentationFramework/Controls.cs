// Plain stand-in for the host's WPF runtime under Mono: the control type names that the add-in's
// views derive from or hold, so their classes load; no control is ever made here (UIElement's
// constructor refuses).
namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }
    public class ContentControl : Control { }
    public class UserControl : ContentControl { }
    public class Decorator : FrameworkElement { }
    public abstract class Panel : FrameworkElement { }
    public class Grid : Panel { }
    public class Canvas : Panel { }
    public class StackPanel : Panel { }
    public class TextBlock : FrameworkElement { }
    public class Image : FrameworkElement { }
    public class Label : ContentControl { }
    public class TextBox : Control { }
    public class Button : Primitives.ButtonBase { }
    public class CheckBox : Primitives.ToggleButton { }
    public class RadioButton : Primitives.ToggleButton { }
    public class Slider : Primitives.RangeBase { }
    public class GridSplitter : Primitives.Thumb { }
    public class ItemsControl : Control { }
    public class ListBox : Primitives.Selector { }
    public class ListView : ListBox { }
    public class TabControl : Primitives.Selector { }
    public class Viewport3D : FrameworkElement { }
    public class Border : Decorator { }
    public class HeaderedContentControl : ContentControl { }
    public class TabItem : HeaderedContentControl { }
    public class ComboBox : Primitives.Selector { }
    public class ComboBoxItem : ContentControl { }
    /// <summary>
    /// In WPF, MenuItem derives from HeaderedItemsControl and ContextMenu from MenuBase. Here both
    /// derive straight from ItemsControl.
    /// </summary>
    public class MenuItem : ItemsControl { }
    public class ContextMenu : ItemsControl { }
    /// <summary>
    /// In WPF, DataGrid derives from MultiSelector, not straight from Selector.
    /// </summary>
    public class DataGrid : Primitives.Selector { }
    public sealed class ItemCollection { }
    public class UIElementCollection { }
    public class ColumnDefinition { }
    public class RowDefinition { }
    public sealed class ColumnDefinitionCollection { }
    public sealed class RowDefinitionCollection { }
    /// <summary>
    /// WPF's GridResizeDirection also has Auto as 0; here 0 names no member.
    /// </summary>
    public enum GridResizeDirection { Columns = 1, Rows = 2 }
    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl { }
    public class ToggleButton : ButtonBase { }
    public abstract class RangeBase : Control { }
    public class Thumb : Control { }
    public abstract class Selector : ItemsControl { }
    public class DragDeltaEventArgs : RoutedEventArgs { }
    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);
}

namespace System.Windows.Documents
{
    public abstract class TextElement { }
    public abstract class Inline : TextElement { }
    public class Run : Inline { }
    public class TextElementCollection<TextElementType> where TextElementType : TextElement { }
    public sealed class InlineCollection : TextElementCollection<Inline> { }
}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement { }
    public sealed class Line : Shape { }
    public sealed class Polyline : Shape { }
    public sealed class Polygon : Shape { }
    public sealed class Ellipse : Shape { }
    public sealed class Rectangle : Shape { }
}
