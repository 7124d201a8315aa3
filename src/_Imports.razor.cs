/*
 * Renders nothing, because the override adds no frames to the builder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace NET6.UI;

/// <summary>
/// 导入
/// </summary>
public class _Imports : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
