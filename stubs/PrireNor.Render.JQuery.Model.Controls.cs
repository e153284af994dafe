// Stand-in for the missing product library PrireNor.Render.JQuery.Model.Controls: the rendered form
// controls (a control, a container of controls, a control property) that form services read.
using System;
using System.Collections.Generic;

namespace PrireNor.Render.JQuery.Model.Controls
{
    /// <summary>A form control.</summary>
    public partial class BasicControl
    {
    }

    /// <summary>A control that holds other controls (a form, a group, a grid).</summary>
    public partial class ContainerControl : BasicControl
    {
    }

    /// <summary>A named property of a control.</summary>
    public partial class ControlProperty
    {
    }

    /// <summary>A control as rendered for one scope.</summary>
    public partial class RenderControl
    {
    }
}
