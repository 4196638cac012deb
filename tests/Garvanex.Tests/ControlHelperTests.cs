/*
 * Tests the control helpers: depth-first enumeration of a control tree, parent search, hit testing
 * at a point, number parsing with a fallback, cancel-button focus checks, and the NoLayout scope
 * that holds off layout until it is disposed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanex.Infrastructure.Bindings;
using Garvanex.Infrastructure.Utililities;
using Xunit;

[Collection("WinForms")]
public class ControlHelperTests
{
    [Fact]
    public void EnumeratesDepthFirstAndFindsParents()
    {
        var form = new Form();
        var outer = new Panel { Name = "outer" };
        var inner = new Panel();
        var box = new TextBox();
        var other = new Button();
        inner.Controls.Add(box);
        outer.Controls.Add(inner);
        form.Controls.AddRange(new Control[] { outer, other });
        // Enumeration is depth-first in Controls order, so each child is followed by all of its
        // descendants before its next sibling.
        Assert.Equal(new Control[] { outer, inner, box, other }, form.EnumerateControls());
        Assert.Same(inner, box.FindParent<Panel>());
        Assert.Same(form, box.FindParent<Form>());
        Assert.Same(outer, box.FindParent(c => c.Name == "outer"));
        // The form has no parent control, so the search gives null.
        Assert.Null(form.FindParent<Panel>());
        Assert.Null(box.FindParent(c => false));
    }

    [Theory]
    [InlineData(35, 35, "b")]
    [InlineData(15, 15, "a")]
    [InlineData(150, 150, null)]
    public void FindsDeepestVisibleControlAtPoint(int x, int y, string name)
    {
        var root = new Control { Size = new Size(200, 200) };
        var a = new Panel { Name = "a", Bounds = new Rectangle(10, 10, 100, 100) };
        a.Controls.Add(new Button { Name = "b", Bounds = new Rectangle(20, 20, 30, 30) });
        root.Controls.Add(a);
        // The point is in root coordinates. b's bounds are relative to a, so b spans 30 to 60 in
        // root coordinates. (35,35) therefore falls in b, (15,15) falls in a but outside b, and
        // (150,150) is outside a.
        Assert.Equal(name, root.FindControlAtPoint(new Point(x, y))?.Name);
        a.Visible = false;
        // Hiding a hides b with it, so no point finds a control.
        Assert.Null(root.FindControlAtPoint(new Point(x, y)));
    }

    [Theory]
    [InlineData("12", null, 12)]
    [InlineData(" ", 5, null)]
    [InlineData("x", 5, 5)]
    [InlineData("x", "bad", null)]
    public void ParsesOrFallsBack(object text, object fallback, int? expected)
    {
        // When the text fails to parse, a numeric fallback is returned. A blank text gives null
        // even with a fallback, and a fallback that is not a number also gives null.
        Assert.Equal(expected, Helpers.ParseInt(text, fallback));
        // The int fallback is converted to each parser's own type, while a non-numeric fallback is
        // passed as it is.
        Assert.Equal(expected, (int?)Helpers.ParseDouble(text, fallback is int i ? (double)i : fallback));
        Assert.Equal(expected, (int?)Helpers.ParseFloat(text, fallback is int j ? (float)j : fallback));
    }

    class Dialog : Form, IDialogView
    {
        public readonly Button Cancel = new Button(), Other = new Button();
        public Dialog() => Controls.AddRange(new Control[] { Cancel, Other });
        public object ViewModel { get; set; }
        public IDialogViewModel DialogViewModel => null;
        /// <summary>
        /// The explicit CancelButton reads from ViewModel, so setting ViewModel to a button changes
        /// the cancel button the dialog view reports.
        /// </summary>
        IButtonControl IDialogView.CancelButton => ViewModel as IButtonControl;
    }

    [Fact]
    public void CancelButtonFocusedOnFormOrDialogView()
    {
        using var dialog = new Dialog();
        // Before the form is shown and has a CancelButton, no button counts as a focused cancel
        // button.
        Assert.False(dialog.Other.IsFormCancelButtonFocused());
        dialog.Show();
        dialog.CancelButton = dialog.Cancel;
        dialog.Cancel.Focus();
        Assert.True(dialog.IsCancelButtonFocused());
        dialog.Other.Focus();
        Assert.False(dialog.IsCancelButtonFocused());
        dialog.ViewModel = dialog.Other;
        // Other is not the form's CancelButton, but it is the IDialogView's cancel button, and
        // IsFormCancelButtonFocused accepts that too.
        Assert.True(dialog.Other.IsFormCancelButtonFocused());
    }

    [Fact]
    public void NoLayoutDefersLayoutUntilDisposedOnce()
    {
        var panel = new Panel();
        var layouts = 0;
        panel.Layout += (o, e) => layouts++;
        IDisposable noLayout = new NoLayout(panel);
        panel.PerformLayout();
        // While NoLayout is in force, PerformLayout raises no Layout event.
        Assert.Equal(0, layouts);
        noLayout.Dispose();
        // Disposing a second time performs no extra layout.
        noLayout.Dispose();
        Assert.Equal(1, layouts);
        using (IDisposable quiet = new NoLayout(panel, false))
            panel.PerformLayout();
        // With false, layout is held during the scope but not performed when it ends, so the count
        // stays at 1.
        Assert.Equal(1, layouts);
    }
}
