using UnityEngine;

//============================
// Draws the finder arrow toward the focused target with GL, on the finder camera.
public class FinderCameraDraw : MonoBehaviour
{
	public Color lineColor;

	DrawUtil drawUtil = new DrawUtil();
	Material material;
	float distance;
	float angle;
	float side;

	//============================
	public void reset()
	{
		setValues(999f, 1f, 0f);
	}

	//============================
	// distance to the target, unsigned angle 0..180 from the heading, side > 0 when it lies left.
	public void setValues(float distance, float angle, float side)
	{
		this.distance = distance;
		this.angle = angle;
		this.side = side;
	}

	//============================
	void OnRenderObject()
	{
		// 999 is what the finder sends without a computer fix: nothing to point at.
		if (distance >= 999f)
			return;
		if (material == null)
			material = new Material(Shader.Find("Custom/radarGLShader"));
		material.SetPass(0);

		// Up on screen is the heading; the arrow shrinks as the target gets within 10 units.
		float view = GetComponent<Camera>().orthographicSize;
		float size = view * 0.8f * Mathf.Clamp(distance / 10f, 0.2f, 1f);
		Vector3 dir = Quaternion.AngleAxis(side >= 0f ? angle : -angle, Vector3.forward) * Vector3.up * size;
		Vector3 center = transform.position + new Vector3(0f, 0f, 1f);
		Vector3 tip = center + dir;
		float width = view * 0.04f;

		GL.Begin(GL.QUADS);
		GL.Color(lineColor);
		drawUtil.drawLine(center - dir, tip, width);
		drawUtil.drawLine(tip, tip + Quaternion.AngleAxis(150f, Vector3.forward) * dir * 0.5f, width);
		drawUtil.drawLine(tip, tip + Quaternion.AngleAxis(-150f, Vector3.forward) * dir * 0.5f, width);
		GL.End();
	}
}
