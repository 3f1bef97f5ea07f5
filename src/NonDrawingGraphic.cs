using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placeholder graphic component that does nothing for UI elements that require one but should not be drawn.
/// </summary>
public class NonDrawingGraphic : Graphic
{
	/// <summary>
	/// The dirty flags are ignored and no geometry is emitted, so raycasts still hit the rect but
	/// nothing is rendered.
	/// </summary>
	public override void SetMaterialDirty() {}
	
	public override void SetVerticesDirty() {}
	
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
}
