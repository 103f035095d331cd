/*
 * Draws a sagging cable between startObj and endObj with immediate-mode GL. FixedUpdate moves the
 * middle point as a damped spring pulled toward the straight-line midpoint plus constant gravity,
 * and rebuilds five control points: both ends, each end shifted by zOffset in z, and that
 * midpoint. OnRenderObject samples a spline through them in 20 segments and draws each as a quad
 * 0.01 wide across the curve in the XY plane.
 */
using UnityEngine;

public class CableComp : MonoBehaviour {
    public GameObject startObj;
    public GameObject endObj;
    public Color color;

    private Material material;
    private float zOffset = 0.01f;
    private Vector3 offset1;
    private Vector3[] pts;

    private float damping = 0.88f;
    private Vector3 gravityVec;
    private Vector3 springDelta;
    private Vector3 midVec;
    private Vector3 prevMidVec;

    private void Start() {
        pts = new Vector3[5];
        material = new Material(Shader.Find("Custom/radarGLShader"));
        offset1.z = zOffset;
        gravityVec = new Vector3(0, -0.008f, 0);
        midVec = startObj.transform.position + (endObj.transform.position - startObj.transform.position) * 0.5f;
        prevMidVec = midVec;
    }

    public Vector3 splineInterp(float t) {
        // Five points give two sections: t 0.75 gives currPt 1 and u 0.5, blending pts[1] to
        // pts[4], and t 1 is clamped to section 1 with u 1, landing on pts[3].
        int numSections = pts.Length - 3;
        int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
        float u = t * numSections - currPt;

        Vector3 a = pts[currPt];
        Vector3 b = pts[currPt + 1];
        Vector3 c = pts[currPt + 2];
        Vector3 d = pts[currPt + 3];

        // Catmull-Rom form: the curve passes through b at u 0 and c at u 1, so it runs pts[1],
        // pts[2], pts[3], while pts[0] and pts[4] only shape the end tangents.
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }

    private void FixedUpdate() {
        Vector3 orig = startObj.transform.position + (endObj.transform.position - startObj.transform.position) * 0.5f;
        orig += new Vector3(0, 0, zOffset);
        // The pull is 10% of the gap between the straight midpoint and the sagging one, added to a
        // velocity that loses 12% each step.
        Vector3 strechVec = (orig - prevMidVec) * 0.1f;
        springDelta += strechVec;
        springDelta += gravityVec;
        midVec += springDelta;
        prevMidVec = midVec;
        springDelta *= damping;
        // Depth is pinned to the ends' average so the sag only moves in X and Y.
        midVec.z = startObj.transform.position.z + (endObj.transform.position.z - startObj.transform.position.z) * 0.5f;

        pts[0] = startObj.transform.position;
        pts[1] = startObj.transform.position + offset1;
        pts[2] = midVec;
        pts[3] = endObj.transform.position + offset1;
        pts[4] = endObj.transform.position;
    }

    private void OnRenderObject() {
        material.SetPass(0);
        GL.Begin(GL.QUADS);
        GL.Color(color);
        int segments = 20;
        float delta = 1f / segments;

        for (int i = 1; i < segments + 1; i++) {
            Vector3 start = splineInterp(delta * (i - 1));
            Vector3 end = splineInterp(delta * i);
            Vector3 v = end - start;
            Vector3 z = Vector3.Cross(v, Vector3.forward);
            z.Normalize();
            z *= 0.005f;

            GL.Color(color * 1.1f);
            GL.Vertex(start + z);
            GL.Vertex(start + v + z);
            GL.Color(color);
            GL.Vertex(start + v + -z);
            GL.Vertex(start + -z);
        }
        GL.End();
    }
}
