/*
 * Lays out one settings row from its template's named parts: a label TextBlock, a three-column
 * Grid, an actions presenter, the content presenter and an optional grip. It keeps pseudo-classes
 * in step with its properties so styles can act on them. OnApplyTemplate finds the parts and
 * applies the label width and the actions order, and OnPropertyChanged applies them again when
 * LabelWidth or ActionsFirst change. Dragging the grip writes a new LabelWidth to the nearest
 * ancestor that sets it, and because the property inherits, every row beneath that ancestor
 * resizes together. Arrange puts a tooltip on a label that was cut short, and size changes set
 * :narrow.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace Qualelia.App.Controls;

/// <summary>One labelled row of a settings section: a fixed-width label column, a value area, and icon-only actions pinned to the
/// trailing edge.</summary>
internal sealed class FieldRow : ContentControl
{
    internal static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<FieldRow, string>(nameof(Label));

    internal static readonly StyledProperty<object?> ActionsProperty =
        AvaloniaProperty.Register<FieldRow, object?>(nameof(Actions));

    internal static readonly StyledProperty<object?> DetailProperty =
        AvaloniaProperty.Register<FieldRow, object?>(nameof(Detail));

    /// <summary>Pins the actions to the leading column with the value expanding rightward. The default trails them.</summary>
    internal static readonly StyledProperty<bool> ActionsFirstProperty =
        AvaloniaProperty.Register<FieldRow, bool>(nameof(ActionsFirst));

    /// <summary>The label column's width, inherited by the rows below it, and the property the grip moves: 80 to 260.
    /// Unset, the column keeps its fixed width and the row shows no grip.</summary>
    public static readonly AttachedProperty<double> LabelWidthProperty =
        AvaloniaProperty.RegisterAttached<FieldRow, Control, double>(
            "LabelWidth", defaultValue: double.NaN, inherits: true, defaultBindingMode: BindingMode.TwoWay);

    /// <summary>Below this the two columns stop fitting side by side and the row stacks.</summary>
    internal const double NarrowBelow = 380;

    internal const double LeastLabelWidth = 80;
    internal const double MostLabelWidth = 260;

    /// <summary>
    /// This is the label column's width while LabelWidth is unset (NaN).
    /// </summary>
    private const double _fixedLabelWidth = 130;

    private TextBlock? _label;
    private Grid? _columns;
    private ContentPresenter? _actions;
    private ContentPresenter? _value;
    private Control? _grip;
    /// <summary>
    /// Holds the pointer X and label width taken at press, and is null whenever no drag is in
    /// progress, which is how the move and release handlers tell a drag from a hover.
    /// </summary>
    private (double PointerX, double LabelWidth)? _dragFrom;

    /// <summary>
    /// Content starts out null, so the row begins as :no-value until content arrives.
    /// </summary>
    public FieldRow() => PseudoClasses.Set(":no-value", true);

    public static double GetLabelWidth(Control control) => control.GetValue(LabelWidthProperty);

    public static void SetLabelWidth(Control control, double value) => control.SetValue(LabelWidthProperty, value);

    internal string Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    internal bool ActionsFirst
    {
        get => GetValue(ActionsFirstProperty);
        set => SetValue(ActionsFirstProperty, value);
    }

    internal object? Actions
    {
        get => GetValue(ActionsProperty);
        set => SetValue(ActionsProperty, value);
    }

    internal object? Detail
    {
        get => GetValue(DetailProperty);
        set => SetValue(DetailProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnApplyTemplate(e);
        _label = e.NameScope.Find<TextBlock>("Label");
        _columns = e.NameScope.Find<Grid>("Columns");
        _actions = e.NameScope.Find<ContentPresenter>("Actions");
        _value = e.NameScope.Find<ContentPresenter>("PART_ContentPresenter");

        // A template re-applied to the same row names the same parts: detach the old grip's handlers before attaching to the
        // one the new tree named, or a release over the old grip leaks a held capture into the live one.
        if (_grip is not null)
        {
            _grip.PointerPressed -= OnGripPressed;
            _grip.PointerMoved -= OnGripMoved;
            _grip.PointerReleased -= OnGripReleased;
        }

        _grip = e.NameScope.Find<Control>("LabelGrip");
        if (_grip is not null)
        {
            _grip.PointerPressed += OnGripPressed;
            _grip.PointerMoved += OnGripMoved;
            _grip.PointerReleased += OnGripReleased;
        }

        // Both are applied here as well as on property change, because values set before the
        // template existed had no columns to land on.
        ShowLabelWidth();
        ShowActionsFirst();
    }

    /// <summary>The :actions-first pseudo-class, the two columns and the presenters' order together — toggling the class alone
    /// would only swap the widths, leaving the actions beside a wide column that pushed the value away from them.</summary>
    private void ShowActionsFirst()
    {
        bool first = GetValue(ActionsFirstProperty);
        PseudoClasses.Set(":actions-first", first);
        // This needs exactly three columns and both presenters; without them only the pseudo-class
        // is set.
        if (_columns is not { ColumnDefinitions.Count: 3 } columns
            || _actions is null || _value is null)
        {
            return;
        }

        // Whichever side holds the actions sizes to them (Auto), and the other side takes the rest
        // (Star).
        columns.ColumnDefinitions[1].Width = first ? GridLength.Auto : GridLength.Star;
        columns.ColumnDefinitions[2].Width = first ? GridLength.Star : GridLength.Auto;
        int a = columns.Children.IndexOf(_actions), v = columns.Children.IndexOf(_value);
        // This reads as first == (a > v), so a move happens only when the current order is wrong.
        // With the value at 1, the actions at 2 and ActionsFirst true, 2 > 1 matches and Move(2,
        // 1) puts the actions ahead of the value; when they are already in order, nothing moves.
        if (first == a > v)
        {
            columns.Children.Move(a, v);
        }
    }

    /// <summary>The label column's width applied, and the :resizable class set whenever a width is given.</summary>
    private void ShowLabelWidth()
    {
        double width = GetValue(LabelWidthProperty);
        if (_columns is not null && _columns.ColumnDefinitions.Count > 0)
        {
            // NaN means unset and gives the fixed 130. Any other value is used as it stands, since
            // no clamp is applied here and only the grip drag keeps 80 to 260.
            _columns.ColumnDefinitions[0].Width = new GridLength(double.IsNaN(width) ? _fixedLabelWidth : width);
        }

        PseudoClasses.Set(":resizable", !double.IsNaN(width));
    }

    private void OnGripPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only a left press starts a drag, and only when a width has been given, which matches
        // when :resizable is set.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && !double.IsNaN(GetValue(LabelWidthProperty)))
        {
            _dragFrom = (e.GetPosition(this).X, GetValue(LabelWidthProperty));
            e.Pointer.Capture(_grip);   // PointerMoved carries the drag
            e.Handled = true;
        }
    }

    private void OnGripMoved(object? sender, PointerEventArgs e)
    {
        // Positions are taken relative to this row rather than the grip, so the grip moving with
        // the column does not shift the reading.
        if (_dragFrom is not var (x, start)) { return; }

        // The width follows the pointer's travel since the press: pressed at X 200 with width 130,
        // a move to 250 gives 180, and a move to 400 gives 330, which is clamped to 260.
        double width = Math.Clamp(start + e.GetPosition(this).X - x, LeastLabelWidth, MostLabelWidth);

        // Up to the nearest ancestor that sets LabelWidthProperty, so every row under it moves together rather than this
        // row alone.
        (this.GetVisualAncestors().OfType<Control>().FirstOrDefault(c => c.IsSet(LabelWidthProperty)) ?? this)
            .SetCurrentValue(LabelWidthProperty, width);
        e.Handled = true;
    }

    private void OnGripReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_dragFrom is null) { return; }

        // Release ends the drag and frees the capture taken at press; a release with no drag in
        // progress is left unhandled.
        _dragFrom = null;
        e.Pointer.Capture(null);
        e.Handled = true;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        Size arranged = base.ArrangeOverride(finalSize);

        // A label too long for its column is cut short; the full text rides a tooltip, and only when the rendered line
        // actually collapsed. Measured here, where the label's text layout has its arranged width.
        if (_label is not null)
        {
            // Each rendered line reports whether trimming collapsed it, and any collapsed line
            // counts as cut.
            bool cut = _label.TextLayout.TextLines.Any(line => line.HasCollapsed);
            // Setting the tip to null when the label fits removes a tooltip left over from an
            // earlier, narrower arrange.
            ToolTip.SetTip(_label, cut ? Label : null);
        }

        return arranged;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        ArgumentNullException.ThrowIfNull(change);
        base.OnPropertyChanged(change);
        // Each change applies only the part it affects. LabelWidth also reaches this row through
        // inheritance when an ancestor's value changes.
        if (change.Property == LabelWidthProperty)
        {
            ShowLabelWidth();
        }
        else if (change.Property == ActionsFirstProperty)
        {
            ShowActionsFirst();
        }
        else if (change.Property == GroupedRows.FollowsARowProperty)
        {
            PseudoClasses.Set(":follows", change.GetNewValue<bool>());
        }
        else if (change.Property == ContentControl.ContentProperty)
        {
            // A row with no content has nothing to the right of its label.
            PseudoClasses.Set(":no-value", change.NewValue is null);
        }
    }

    /// <summary>Below <see cref="NarrowBelow"/> the two columns stop fitting side by side, so the row takes the :narrow class.</summary>
    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        base.OnSizeChanged(e);
        // This is checked on every size change, so the class comes and goes as the row crosses 380
        // wide: 379 is narrow and 380 is not.
        PseudoClasses.Set(":narrow", e.NewSize.Width < NarrowBelow);
    }
}
