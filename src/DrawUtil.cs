/*
 * Pushes vertices for immediate-mode GL drawing. Every shape is built from four-vertex quads: a
 * line is a quad widened at right angles to its segment in the XY plane, and a point is a square.
 * Dotted lines, circles and lightning are chains of line quads. The methods only emit vertices, so
 * callers must wrap them in GL.Begin and GL.End.
 */
using UnityEngine;

public class DrawUtil {

	static Vector3 vtx1 = new Vector3(-1, 1, 0);
	static Vector3 vtx2 = new Vector3(1, 1, 0);
	static Vector3 vtx3 = new Vector3(1, -1, 0);
	static Vector3 vtx4 = new Vector3(-1, -1, 0);

	public DrawUtil() {
		
	}

	public void drawLine(Vector3 p1, Vector3 p2, float size) {
		Vector3 delta = p2 - p1;
		// Crossing with the forward axis gives a vector at right angles to the segment in the XY
		// plane, and size becomes the half-width. A zero-length segment gives a zero offset and a
		// flat quad.
		Vector3 offset = Vector3.Cross(delta, Vector3.forward);
		offset.Normalize();
		offset = offset * size;
		GL.Vertex(p1 + offset);
		GL.Vertex(p1 + delta + offset);
		GL.Vertex(p1 + delta + (-offset));
		GL.Vertex(p1 + (-offset));
	}

	public void drawLineDotted(Vector3 p1, Vector3 p2, float size, int numSteps, int numBlanks) {
		Vector3 current = p1;
		Vector3 step = p2 - p1;
		float distance = step.magnitude;
		step.Normalize();
		// Dash length is distance/(numSteps+numBlanks) and the gap is distance/numSteps minus
		// that. With distance 10, numSteps 5 and numBlanks 5, each dash is 1 and each gap is 2 − 1
		// = 1, so five dash-gap pairs span exactly 10.
		float blankDist = (distance / numSteps) - (distance / (numSteps + numBlanks));
		step = step * (distance / (numSteps + numBlanks));

		Vector3 blankStep = p2 - p1;
		blankStep.Normalize();
		blankStep = blankStep * blankDist;
		for (int i = 0; i < numSteps; i++) {
			Vector3 from = current;
			Vector3 to = current + step;
			drawLine(from, to, size);
			current = to + blankStep;
		}
	}

	public void drawPoint(Vector3 point, float size) {
		GL.Vertex(point + (vtx1 * size));
		GL.Vertex(point + (vtx2 * size));
		GL.Vertex(point + (vtx3 * size));
		GL.Vertex(point + (vtx4 * size));
	}

	public void drawPointInGrid(Vector3 point, float size) {
		int gridWidth = 1;
		// The int cast truncates toward zero, so with a grid width of 1, (2.7, -1.3) snaps to (2,
		// -1).
		Vector3 gridPoint = new Vector3(gridWidth * (int)(point.x / gridWidth),
						gridWidth * (int)(point.y / gridWidth),
						point.z);
		drawPoint(gridPoint, size);
	}

	public void drawCircle(Vector3 center, float radius, float lineWidth) {
		float deg2Rad = (Mathf.PI * 2f)/360f;
		Vector3 start = new Vector3(0,0,0);
		Vector3 end = new Vector3(0,0,0);
		int circleStepWidth = 1;
		// Draws 360 one-degree chords, each a thick line from angle i to i+1, so the ring closes
		// at 360.
		for(int i=0; i < 360; i += circleStepWidth) {
			start.x = (float)System.Math.Cos( i * deg2Rad );
			start.y = (float)System.Math.Sin( i * deg2Rad );
			end.x = (float)System.Math.Cos( (i+1) * deg2Rad );
			end.y = (float)System.Math.Sin( (i+1) * deg2Rad );

			drawLine (center + (start * radius), center + (end * radius), lineWidth);
		}
	}

	public void drawLightning(Vector3 p1, Vector3 p2, float thickness, float vibrateAmplitude) {
		int sizeFragment = 10;
		float spedPerStep = 1.0f/sizeFragment;
		float stepSize = (p2 - p1).magnitude/sizeFragment;
		Vector3 newPos;

		Vector3 curPos = p1;

		for(int i = 0; i < sizeFragment; i++) {
			float speedVal = spedPerStep * (i+1);
			Vector3 dir = p2 - curPos;
			dir.Normalize();
			Vector3 step = dir * stepSize;
			// Jitter scales with sin(π·(i+1)/10). That gives about 0.31 on the first fragment, 1
			// on the fifth and 0 on the last. Each step re-aims toward p2, so the bolt drifts back
			// toward its target.
			float amplitudeMul = Mathf.Sin(Mathf.PI * speedVal);
			step.y += UnityEngine.Random.Range(-vibrateAmplitude, vibrateAmplitude) * amplitudeMul;
			step.x += UnityEngine.Random.Range(-vibrateAmplitude, vibrateAmplitude) * amplitudeMul;
			newPos = curPos + step;
			drawLine(curPos, newPos, thickness);
			curPos = newPos;
		}
	}
}
