/*
 * Draws the radar screen with GL immediate mode after each camera render. The sweep fan from
 * centerPos to the outline points, the motion fan, the move-distance marker, the jammer, map
 * objects, the periscope link and shrinking spotted rings are drawn in that order. Other code
 * feeds the state through setters, calling allocatePoints or allocateMotionPoints before setPoint
 * or setMotionPoint. In fixed updates, rays from centerPos to each outline point are painted into
 * the grid texture to mark covered ground. isPointHighlighted reads that texture back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RadarCameraDraw : MonoBehaviour
{
    /// <summary>
    /// Static, so one set clears the cached grid texture reference in every instance on their next
    /// fixed update. Each instance that sees it clears it.
    /// </summary>
    public static bool shouldClearGridRef = false;

    DrawUtil drawUtil = new DrawUtil();

    public Color lightZoneColor;
    public Color shadowZoneColor;
    public Color overlayInfoColor;
    public Color jammerColor;
    public Color weaponColor;

    GameSimulator gameSim;
    Material material;

    /// <summary>
    /// Corners of a unit square around the origin, in order. drawPoint scales them by size to emit
    /// one quad.
    /// </summary>
    Vector3 vtx1;
    Vector3 vtx2;
    Vector3 vtx3;
    Vector3 vtx4;

    /// <summary>
    /// Outline of the sweep. Each adjacent pair forms a triangle with centerPos, both in drawing
    /// and in painting the grid.
    /// </summary>
    Vector3[] points;
    Vector3[] motionPoints;

    List<MapObject> mapObjs = new List<MapObject>();

    Vector3 centerPos;
    Vector3 dir;
    float moveDist = 0f;
    float radarPassAlpha = 1f;

    /// <summary>
    /// The zero vector means no jammed object. drawJammer tests magnitude &gt; 0.
    /// </summary>
    Vector3 jammedMapObjectPos = new Vector3(0f,0f,0f);
    float jammerRadius = 0f;

    Texture2D gridTexture = null;
    GameObject gridTextureObj;

    Engine engine;
    int gridTextureSize;

    /// <summary>
    /// Queue of ring centres. Only the first is drawn until its ring has shrunk away.
    /// </summary>
    List<Vector3> spottedObjects = new List<Vector3>();
    Color spottedObjectColor;
    float spottedRingRadius = 10f;

    bool zoomed = false;

    Vector3 moveDistOffsetZ = new Vector3(0f, 0f, -1.5f);

    bool shouldDrawComputerEffects = false;

    int periscopeMapObjId = -1;

    bool requestedForcedShadows = false;

    bool jammerConnected = false;

    bool usingWeapon = false;

    Color fillColor = Color.white;
    
    bool imminentCollision = false;

    // Init stuff
    void Awake()
    {
        // Both the shader and the "grid" object are found by name here, so both must already exist
        // when Awake runs.
        material = new Material(Shader.Find("Custom/radarGLShader"));

        float wallSize = 1f;
        vtx1 = new Vector3(-1f, 1f, 0f) * wallSize;
        vtx2 = new Vector3(1f, 1f, 0f) * wallSize;
        vtx3 = new Vector3(1f, -1f, 0f) * wallSize;
        vtx4 = new Vector3(-1f, -1f, 0f) * wallSize;

        engine = Engine.getInstance();
        gameSim = GameSimulator.getInstance();

        gridTextureObj = GameObject.Find("grid");
        gridTextureObj.GetComponent<MeshRenderer>().material.SetColor("_Color", shadowZoneColor);

        gridTextureSize = gameSim.gridTextureSize;

        reset();
    }

    public void reset()
    {
        usingWeapon = false;
        jammerConnected = false;
        setZoomed(false);

        centerPos = new Vector3();
        dir = new Vector3();
        moveDist = 0f;
        radarPassAlpha = 1f;
        jammerRadius = 0f;
        jammedMapObjectPos = new Vector3(0f, 0f, 0f);
        spottedObjects = new List<Vector3>();
        spottedRingRadius = 10f;
        // Same hue as overlayInfoColor but at half alpha.
        spottedObjectColor = new Color(overlayInfoColor.r, overlayInfoColor.g, overlayInfoColor.b, 0.5f);

        zoomed = false;
        
        // Null makes the next updateShadows or forced update read the texture again from the grid
        // material.
        gridTexture = null;

        shouldDrawComputerEffects = false;

        periscopeMapObjId = -1;

        imminentCollision = false;
    }

    public void setImminentCollision(bool state){
        imminentCollision = state;
    }

    public bool getImminentCollision(){
        return imminentCollision;
    }

    public void setShouldDrawComputerEffects(bool state)
    {
        shouldDrawComputerEffects = state;
    }

    public void setMapObjectsArray(List<MapObject> mapObjs)
    {
        this.mapObjs = mapObjs;
    }

    public void setDir(Vector3 dir)
    {
        this.dir = dir;
    }

    public void setCenterPos(Vector3 pos)
    {
        centerPos = pos;
    }

    public void setMoveDist(float dist)
    {
        moveDist = dist;
    }

    public float getMoveDist()
    {
        return moveDist;
    }

    public void allocatePoints(int num)
    {
        points = new Vector3[num];
    }

    public void allocateMotionPoints(int num)
    {
        motionPoints = new Vector3[num];
    }

    public void setPoint(int id, Vector3 point)
    {
        points[id] = point;
    }

    public void setMotionPoint(int id, Vector3 point)
    {
        motionPoints[id] = point;
    }

    // Util
    void drawLine(Vector3 p1, Vector3 p2, float size)
    {
        Vector3 linevec = p2 - p1;
        // The cross product with forward gives the in-plane perpendicular, so the quad is 2*size
        // wide around the segment. Callers must be inside GL.Begin(GL.QUADS).
        Vector3 sizevec = Vector3.Cross(linevec, Vector3.forward);
        sizevec.Normalize();
        sizevec *= size;
        GL.Vertex(p1 + sizevec);
        GL.Vertex(p1 + linevec + sizevec);
        GL.Vertex(p1 + linevec + -sizevec);
        GL.Vertex(p1 + -sizevec);
    }

    void drawPoint(Vector3 point, float size)
    {
        GL.Vertex(point + vtx1 * size);
        GL.Vertex(point + vtx2 * size);
        GL.Vertex(point + vtx3 * size);
        GL.Vertex(point + vtx4 * size);
    }

    void drawPointInGrid(Vector3 point, float size)
    {
        int sqrsize = 1;

        // The int cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2. With sqrsize 1
        // the division changes nothing further.
        Vector3 posInGrid = new Vector3(sqrsize * ((int)(point.x) / sqrsize), sqrsize * ((int)(point.y) / sqrsize), point.z);
        drawPoint(posInGrid, size);
    }

    void drawMotionPass()
    {
        GL.Begin(GL.TRIANGLES);

        Color drawCol = new Color(lightZoneColor.r*1.5f, lightZoneColor.g*1.5f, lightZoneColor.b*1.5f);
        GL.Color(drawCol);

        // Alpha drops by spread per triangle. With 11 motion points, spread is 0.1 and the 10
        // triangles fade from full alpha to about zero.
        float spread = 1f / (motionPoints.Length - 1);

        for (int i = 1; i < motionPoints.Length; i++)
        {
            GL.Vertex(centerPos);
            // index runs from Length-2 down to 0, pairing (Length-2, Length-1) first and (0, 1)
            // last.
            int index = motionPoints.Length - 1 - i;
            GL.Vertex(motionPoints[index]);
            GL.Vertex(motionPoints[index + 1]);

            drawCol.a -= spread;
            GL.Color(drawCol);
        }

        GL.End();
    }

    void drawRadarPass()
    {
        GL.Begin(GL.TRIANGLES);

        // This writes into the serialized lightZoneColor, whose alpha then tracks radarPassAlpha:
        // 0.5 normally and under 0.05 after handleFaults.
        lightZoneColor.a = radarPassAlpha * 0.5f;
        GL.Color(lightZoneColor);

        // Light zone
        for (int i = 1; i < points.Length; i++)
        {
            GL.Vertex(centerPos);
            int index = points.Length - 1 - i;
            GL.Vertex(points[index]);
            GL.Vertex(points[index + 1]);
        }

        // Repeats the fan with each outline point pushed 5% farther from centerPos, in the same
        // colour.
        for (int i = 1; i < points.Length; i++)
        {
            GL.Vertex(centerPos);
            int index = points.Length - 1 - i;
            GL.Vertex(centerPos + (points[index] - centerPos)*1.05f);
            GL.Vertex(centerPos + (points[index + 1] - centerPos) * 1.05f);
        }

        GL.End();
    }

    void drawMoveDist()
    {
        GL.Begin(GL.QUADS);

        Vector3 vecdist = centerPos + dir * moveDist + moveDistOffsetZ;
        overlayInfoColor.a = 0.5f;
        
        if(!imminentCollision)
            GL.Color(overlayInfoColor);
        else
            GL.Color(weaponColor);
            
        drawLine(centerPos, vecdist, 0.07f);

        // The cross of the two positions, not of the line direction, normalized to 0.2 gives the
        // half-length of the tick across the end point.
        Vector3 linevec = Vector3.Cross(centerPos, vecdist).normalized * 0.2f;

        float size = 0.07f;
        drawLine(vecdist + linevec, vecdist - linevec, size);
        // Alpha goes back to 1 after drawing, since the colour was set to 0.5 above for this
        // marker only.
        overlayInfoColor.a = 1f;

        GL.Color(overlayInfoColor);
        GL.End();
    }
    
    void drawMapObjects()
    {
        for (int i = 0; i < mapObjs.Count; i++)
            mapObjs[i].drawOnRadar();
    }

    public void clearJammedMapObject()
    {
        jammedMapObjectPos.x = 0f;
        jammedMapObjectPos.y = 0f;
        jammedMapObjectPos.z = 0f;
    }

    public void setJammedMapObject(Vector3 pos, bool connected)
    {
        jammedMapObjectPos.x = pos.x;
        jammedMapObjectPos.y = pos.y;
        jammedMapObjectPos.z = pos.z;
        jammerConnected = connected;
    }

    public void showWeapon(bool state){
        usingWeapon = state;
    }

    void drawJammer()
    {
        GL.Begin(GL.QUADS);

        if(usingWeapon)
            GL.Color(weaponColor);
        else
            GL.Color(jammerColor);

        if (jammerRadius > 0)
        {
            // The radius swings ±0.2 around jammerRadius, with a period of pi seconds from
            // sin(2t).
            float pulseRadius = jammerRadius - ((float)(Math.Sin(Time.time*2f))*0.2f);
            drawUtil.drawCircle(centerPos + new Vector3(0f, 0f, -1f), pulseRadius, 0.07f);
        }

        if (jammedMapObjectPos.magnitude > 0)
        {
            // A connected jammer is shown as a lightning bolt, otherwise as a straight line.
            if(jammerConnected)
                drawUtil.drawLightning(centerPos, jammedMapObjectPos, 0.04f, 0.3f);
            else
                drawUtil.drawLine(centerPos, jammedMapObjectPos, 0.1f);
        }

        GL.End();
    }

    void drawSpottedObjects()
    {
        GL.Begin(GL.QUADS);
        GL.Color(spottedObjectColor);

        if (spottedObjects.Count > 0)
        {
            Vector3 newPos = spottedObjects[0];
            newPos.z = centerPos.z - 1f;
            drawUtil.drawCircle(newPos, spottedRingRadius, 0.1f);
            // Starting at 10 and losing 0.04 per frame, each ring lasts 250 rendered frames. Then
            // it is dequeued and the radius resets for the next one.
            spottedRingRadius -= 0.04f;
            if (spottedRingRadius <= 0f)
            {
                spottedRingRadius = 10f;
                spottedObjects.RemoveAt(0);
            }
        }

        GL.End();
    }

    public void setPeriscopeMapObjectId(int id)
    {
        periscopeMapObjId = id;
    }

    public bool isPointHighlighted(Vector3 point)
    {
        // With no texture loaded, every point counts as highlighted.
        if (gridTexture == null)
            return true;

        float scale = (gameSim.worldSize * 0.5f);
        // World x and y in ±worldSize/2 map to pixels, with y flipped here and x flipped by
        // sampling column size - px. With worldSize 100 and size 256, the point (0,0) gives px =
        // py = 128.
        int px = (int)Mathf.Round(gridTextureSize * ((point.x + scale) / (gameSim.worldSize)));
        int py = (int)Mathf.Round(gridTextureSize * ((gameSim.worldSize - (point.y + scale)) / (gameSim.worldSize)));

        // True if the pixel or any of its four orthogonal neighbours has alpha exactly 1, which is
        // what highlightPoint writes with the white fillColor.
        if (gridTexture.GetPixel(gridTextureSize - px, py).a == 1)
            return true;

        if (gridTexture.GetPixel(gridTextureSize - (px-1), py).a == 1)
            return true;

        if (gridTexture.GetPixel(gridTextureSize - (px+1), py).a == 1)
            return true;

        if (gridTexture.GetPixel(gridTextureSize - px, py-1).a == 1)
            return true;

        if (gridTexture.GetPixel(gridTextureSize - px, py+1).a == 1)
            return true;

        return false;
    }

    void highlightPoint(Vector3 p)
    {
        float scale = (gameSim.worldSize * 0.5f);
        int px = (int)Mathf.Round(gridTextureSize * ((p.x + scale) / (gameSim.worldSize)));
        int py = (int)Mathf.Round(gridTextureSize * ((gameSim.worldSize - (p.y + scale)) / (gameSim.worldSize)));

        // Changes reach the GPU only after updateShadows calls Apply.
        gridTexture.SetPixel(gridTextureSize-px, py, fillColor);
    }

    void highlightGrid(int numSteps, Vector3 p1, Vector3 p2)
    {
        // Samples at t = 0, 1/numSteps and so on, up to (numSteps-1)/numSteps, so p2 itself is
        // never marked. With 20 steps that is t = 0 to 0.95.
        float step = 1f / numSteps;
        for (int i = 0; i < numSteps; i++)
        {
            Vector3 p = p1 + (p2 - p1) * (step * i);
            highlightPoint(p);
        }
    }

    public void clearGridTexture()
    {
        gridTexture = null;
    }

    void initGridTexture()
    {
        // GetPixel and SetPixel need this main texture to be readable.
        gridTexture = (Texture2D)gridTextureObj.GetComponent<MeshRenderer>().material.mainTexture;
    }

    public void forceUpdateShadows()
    {
        requestedForcedShadows = true;
    }

    public void updateShadows(int resolution)
    {
        // The first call after a clear only fetches the texture. Painting starts on the following
        // call.
        if (gridTexture == null)
        {
            initGridTexture();
            return;
        }

        for (int i = 0; i < points.Length; i++)
        {
            highlightGrid(resolution, centerPos, points[i]);
        }

        // Uploads the painted pixels without regenerating mipmaps.
        gridTexture.Apply(false);
    }

    // Main loop
    void FixedUpdate()
    {
        // At the very beginning of the game the map isn't loaded yet, so we need to check every fixed update until it is loaded and we can grab the grid texture obj
        if(shouldClearGridRef){
            gridTexture = null;
            shouldClearGridRef = false;
        }

        // A forced request is retried every fixed update until a texture is available. It then
        // paints at 100 samples per ray and clears itself.
        if(requestedForcedShadows){
            if(gridTexture == null)
                initGridTexture();

            if(gridTexture != null){
                updateShadows(100);
                requestedForcedShadows = false;
            }
        }

        // While moving, rays are repainted every fixed update at the coarser 20 samples.
        if(engine.isMoving())
            updateShadows(20);

        // While zoomed, centerPos is queued whenever the queue empties, so a ring keeps pulsing
        // around the centre.
        if(zoomed && spottedObjects.Count==0)
            spottedNewObject(centerPos);
    }

    public void setFaulty(bool state)
    {
        // Clearing the fault restores full sweep alpha. Setting it only hides the grid.
        gridTextureObj.GetComponent<MeshRenderer>().enabled = !state;
        if (!state)
            radarPassAlpha = 1f;
    }

    public void handleFaults()
    {
        // A new random alpha on each call makes the sweep flicker when this is called repeatedly.
        radarPassAlpha = UnityEngine.Random.Range(0f, 0.1f);
        gridTextureObj.GetComponent<MeshRenderer>().enabled = false;
    }

    public void setJammerRadius(float radius)
    {
        jammerRadius = radius;
    }

    public void spottedNewObject(Vector3 pos)
    {
        spottedObjects.Add(pos);
    }

    public void setZoomed(bool val)
    {
        zoomed = val;

        if (zoomed)
            gridTextureObj.GetComponent<MeshRenderer>().material.SetColor("_Color", lightZoneColor);
        else
            gridTextureObj.GetComponent<MeshRenderer>().material.SetColor("_Color", shadowZoneColor);
    }

    public bool isZoomed()
    {
        return zoomed;
    }

    // Camera
    void OnRenderObject()
    {
        // Every GL draw below uses this material's first pass.
        material.SetPass(0);

        if (!zoomed)
        {
            drawRadarPass();

            if (shouldDrawComputerEffects)
            {
                drawMotionPass();
                drawMoveDist();
                drawJammer();
                drawMapObjects();
            }

            // The id indexes mapObjs. -1 or an out-of-range value draws no link.
            if (periscopeMapObjId > -1 && periscopeMapObjId < mapObjs.Count)
            {
                Vector3 mOPos = mapObjs[periscopeMapObjId].transform.position;

                GL.Begin(GL.QUADS);
                GL.Color(spottedObjectColor);
                drawLine(mOPos, centerPos, 0.04f);
                GL.End();
            }
        }

        // Spotted rings are drawn in zoomed mode too, where nothing else is.
        if (shouldDrawComputerEffects)
            drawSpottedObjects();
    }
}
