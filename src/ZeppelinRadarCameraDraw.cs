/*
 * Draws a GL radar overlay of the sky map and feeds island blobs to the map plane's shader.
 * setSkyMap resets state, writes shader blobs for the islands the player may see, and calls
 * updateMap to cache the travel path. OnRenderObject then redraws each frame from that cached
 * state: islands, the dotted route, the discovery circle, the player indicator, any encounter and
 * the highlight. Callers push live data in between through setPlayerPosInLine, setMotionVec,
 * setMotionStatus, setEncounter and findIslandAnim.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZeppelinRadarCameraDraw : MonoBehaviour {

    DrawUtil drawUtil = new DrawUtil();

    public Color playerColor;
    public Color enemyColor;
    public Color mapColor;
    public Color warnColor;
    public Color anchorColor;
    public Color friendColor;

    public GameObject mapPlane;
    private Material material;
    private SkyProcMap skyMap;

    private Vector3 travelStartPos;
    private Vector3 nextIslandPos;

    private float circleIndicator = 1f;
    private float linesThickness = 0.005f;
    private Vector3 posInLine;
    private Vector3 pathNormal;
    private Vector3 motionVec;

    /// <summary>
    /// Each island takes three consecutive slots, so the 30 slots hold island ids 0 to 9.
    /// </summary>
    private Vector4[] shaderParamPoints;
    private float[] shaderParamPointsRadius;
    private float[] shaderParamPointsToDisplay;

    private float newIslandCircleRadius = 0f;
    private Vector3 newIslandCirclePos;

    Material mapPlaneMat;

    private bool nextIslandSet = false;

    private BaseEncounter encounter = null;

    private Vector3 highlightIslandPos = new Vector3();

    /// <summary>
    /// Values accepted by setMotionStatus; they pick the motion-vector colour and whether it is
    /// drawn.
    /// </summary>
    public static int motionStatusStationary = 0;
    public static int motionStatusMoving = 1;
    public static int motionStatusWindDrifting = 2;
    public static int motionStatusAnchored = 3;
    int playerMotionStatus;

    public Vector3 debugVec;

    private void Awake()
    {
        // reset reads mapPlane's material, so mapPlane must already be assigned when Awake runs.
        material = new Material(Shader.Find("Custom/radarGLShader"));
        reset();
    }

    public void reset()
    {
        circleIndicator = 0.1f;
        travelStartPos = new Vector3();
        nextIslandPos = new Vector3();
        posInLine = new Vector3();
        pathNormal = new Vector3();
        motionVec = new Vector3();
        newIslandCircleRadius = 0;
        
        encounter = null;
        playerMotionStatus = motionStatusStationary;
        highlightIslandPos = new Vector3();


        // Renderer.material gives this renderer its own material instance, so blob arrays set here
        // affect only this plane.
        mapPlaneMat = mapPlane.GetComponent<Renderer>().material;

        shaderParamPoints = new Vector4[30];
        shaderParamPointsRadius = new float[30];
        shaderParamPointsToDisplay = new float[30];
    }

    public void highlightIsland(Vector3 islandPos)
    {
        highlightIslandPos = islandPos;
    }

    public void setSkyMap(SkyProcMap skyMap)
    {
        reset();
        this.skyMap = skyMap;
        List<Vector3> islands = this.skyMap.getIslandsCoord();

        // Without a "map" resource, only the current island gets a blob; with one, every island in
        // the sky map does.
        if (Resource.findResourceByName("map", GameManager.gameData.playerData.resources) == -1)
        {
            int islandIndex = GameManager.gameData.currentIslandId;
            generateShaderIsland(islandIndex, this.skyMap.getCurrentIslandPos(), 0.02f);
        }
        else
        {
            for (int i = 0; i < islands.Count; ++i)
            {
                generateShaderIsland(i, islands[i], 0.02f);
            }
        }
        updateMap();
    }

    public void setPlayerPosInLine(Vector3 posInLine)
    {
        this.posInLine = posInLine;
    }

    /// <summary>
    /// Must run between GL.Begin and GL.End; it is only called from OnRenderObject.
    /// </summary>
    private void drawPlayerIndicator()
    {
        GL.Color(playerColor);
        Vector3 playerPos = skyMap.getPlayerPos();

        //draw circle indicator
        playerColor.a = 0.5f;
        GL.Color(playerColor);
        drawUtil.drawCircle(playerPos, circleIndicator, linesThickness);
        playerColor.a = 1f;

        //draw target island line
        if (nextIslandSet)
        {
            GL.Color(mapColor);
            // Draws a short tick across the route at posInLine; pathNormal has length 0.1, so the
            // tick spans 0.2.
            drawUtil.drawLine((posInLine - pathNormal), (posInLine + pathNormal), linesThickness);
        }

        //draw motion vector
        if (playerMotionStatus == motionStatusStationary)
        {
            GL.Color(mapColor);
        } else if (playerMotionStatus == motionStatusMoving)
        {
            GL.Color(playerColor);
        } else if (playerMotionStatus == motionStatusWindDrifting)
        {
            GL.Color(warnColor);
        } else if (playerMotionStatus == motionStatusAnchored)
        {
            GL.Color(anchorColor);
        }

        if (playerMotionStatus != motionStatusAnchored)
        {
            // While drifting, the vector set by setMotionVec is kept; otherwise it points at the
            // next island.
            if (playerMotionStatus != motionStatusWindDrifting)
            {
                Vector3 diff = (nextIslandPos - playerPos);
                float mag = diff.magnitude;
                float minMag = 0.01f;
                float maxMag = 0.08f;
                // Length is clamped to 0.01–0.08, e.g. a distance of 0.5 gives an arrow of 0.08
                // and 0.002 gives 0.01.
                if (mag < minMag)
                {
                    mag = minMag;
                } else if (mag > maxMag)
                {
                    mag = maxMag;
                }
                motionVec = (diff.normalized) * mag;
            }
            drawUtil.drawLine(playerPos, playerPos + motionVec, linesThickness);
        }
        drawUtil.drawPoint(playerPos, linesThickness * 4f);
    }

    public void setMotionVec(Vector3 vec)
    {
        // Scaled by 50 so small per-frame drifts show as a visible arrow.
        motionVec = vec * 50f;
    }

    public void setMotionStatus(int status)
    {
        playerMotionStatus = status;
    }

    private void generateShaderIsland(int islandId, Vector3 islandPos, float islandSize)
    {
        int blobsPerIsland = 3;
        // Island n uses slots 3n to 3n+2; n above 9 would index past the 30-slot arrays.
        int islandArrayPos = islandId * blobsPerIsland;
        Vector4 shaderIslandPos = new Vector4(islandPos.x, islandPos.y, islandPos.z + 1, 1);

        float islandScale = 0.05f;
        for (int i = 0; i < blobsPerIsland; ++i)
        {
            // Each blob is jittered up to 0.05 in x and y, so the same island looks slightly
            // different after each regeneration.
            shaderIslandPos.x = islandPos.x + UnityEngine.Random.Range(-islandScale, islandScale);
            shaderIslandPos.y = islandPos.y + UnityEngine.Random.Range(-islandScale, islandScale);

            int index = islandArrayPos + i;
            shaderParamPoints[index] = shaderIslandPos;
            shaderParamPointsRadius[index] = islandSize * UnityEngine.Random.Range(0.9f, 1.1f);
            shaderParamPointsToDisplay[index] = 1f;
        }

        // The whole arrays are re-sent every time, so all islands written so far stay visible.
        mapPlaneMat.SetVectorArray("_Points", shaderParamPoints);
        mapPlaneMat.SetFloatArray("_PointsRadius", shaderParamPointsRadius);
        mapPlaneMat.SetFloatArray("_PointsToDisplay", shaderParamPointsToDisplay);
    }

    public void updateMap()
    {
        travelStartPos = GameManager.gameData.zeppelinData.travelStartPos;
        // Restarts the tick at the start of the route until setPlayerPosInLine moves it.
        posInLine = travelStartPos;

        nextIslandPos = skyMap.getNextIslandPos();
        nextIslandSet = skyMap.isNextIslandSet();

        // Crossing the route with the z axis gives a perpendicular in the XY plane; a route along
        // (1,0,0) yields (0,-1,0), scaled to (0,-0.1,0). If start and next island coincide, the
        // tick becomes a point.
        pathNormal = Vector3.Cross(nextIslandPos - travelStartPos, Vector3.forward);
        pathNormal.Normalize();
        pathNormal = pathNormal * 0.1f;
        pathNormal.z = 0;
    }

    private void drawEncounter()
    {
        // An unmatched type keeps the colour left by the previous drawing call.
        int type = encounter.getEntityType();
        if (type == BaseEncounter.entityUnknown)
        {
            GL.Color(warnColor);
        }
        else if (type == BaseEncounter.entityFriend)
        {
            GL.Color(friendColor);
        }
        else if (type == BaseEncounter.entityEnemy)
        {
            GL.Color(enemyColor);
        }
        Vector3 playerPos = skyMap.getPlayerPos();

        drawUtil.drawPoint(encounter.radarPos, linesThickness * 4f);
        if (encounter.isConnected())
        {
            drawUtil.drawLightning(encounter.radarPos, playerPos, linesThickness, linesThickness * 4f);
        }
    }

    private void OnRenderObject()
    {
        if (skyMap == null)
        {
            return;
        }
        material.SetPass(0);
        
        // Every shape this frame is emitted inside this single Begin/End pair.
        GL.Begin(GL.QUADS);
        GL.Color(mapColor);

        int islandsCount = skyMap.getNumDiscoveredIslands();

        //draw discovered islands
        for (int i = 0; i < islandsCount; ++i)
        {
            // Guards against the discovered count running ahead of the stored coordinates.
            if (i < skyMap.getNumIslandCoords())
            {
                Vector3 pos = skyMap.getIslandPos(i);
                drawUtil.drawPoint(pos, linesThickness * 4f);
            }
        }

        GL.Color(mapColor);
        drawUtil.drawLineDotted(travelStartPos, nextIslandPos, linesThickness * 2f, 10, 10);

        //if newIslandCircleRadius > 0, means a new island is being discovered
        if (newIslandCircleRadius > 0)
        {
            drawUtil.drawCircle(newIslandCirclePos, newIslandCircleRadius, linesThickness);
        }

        if (skyMap.lighthouseIslandDiscovered())
        {
            // The lighthouse island is taken to be the last discovered one.
            Vector3 pos = skyMap.getIslandPos(islandsCount - 1);
            drawUtil.drawCircle(pos, circleIndicator, linesThickness);
        }

        drawPlayerIndicator();

        if (encounter != null)
        {
            drawEncounter();
        }

        // A zero vector means no island is highlighted.
        if (highlightIslandPos.magnitude > 0f)
        {
            GL.Color(mapColor);
            drawUtil.drawLine(highlightIslandPos, highlightIslandPos + new Vector3(0, 10f, 0), linesThickness);
        }

        GL.End();

        // Shrinks about 0.0003 per render, so the pulse goes from 0.1 to 0 in about 334 calls and
        // restarts.
        circleIndicator -= 0.0003f;
        if (circleIndicator <= 0)
        {
            circleIndicator = 0.1f;
        }
    }

    //animation to show user a new island has been found
    public void findIslandAnim(int frame, int totalFrames, int islandId)
    {
        // Meant to be called once per frame with frame going from 0 to totalFrames; the final call
        // commits the discovery.
        Vector3 pos = skyMap.getIslandPos(islandId);

        if (frame < totalFrames)
        {
            // frame 0 of 10 gives t = 0.1, circle radius 0.9 and blob radius -0.898; frame 9 gives
            // t = 1, radius 0 and blob radius 0.02.
            float t = (float)(frame + 1) / totalFrames;
            newIslandCircleRadius = Mathf.Lerp(1f, 0f, t);
            newIslandCirclePos = pos;

            int islandArrayId = islandId * 3;

            float islandCircleRadius = -1;
            if (frame == 0)
            {
                // Writes the island's blobs at radius -1 before they grow back toward 0.02.
                generateShaderIsland(islandId, pos, -1f);
            }
            islandCircleRadius = Mathf.Lerp(-1f, 0.02f, t);
            // The three blobs grow at fixed ratios 1, 0.5 and 0.2, replacing the random sizes set
            // by generateShaderIsland.
            shaderParamPointsRadius[islandArrayId] = islandCircleRadius;
            shaderParamPointsRadius[islandArrayId + 1] = islandCircleRadius * 0.5f;
            shaderParamPointsRadius[islandArrayId + 2] = islandCircleRadius * 0.2f;
            mapPlaneMat.SetFloatArray("_PointsRadius", shaderParamPointsRadius);


        }
        else if (frame == totalFrames)
        {
            newIslandCircleRadius = 0f;
            // Only at frame == totalFrames is the island counted, so OnRenderObject starts drawing
            // its point from then on.
            skyMap.addDiscoveredIsland();
        }
    }

    public void setEncounter(BaseEncounter encounter)
    {
        this.encounter = encounter;
    }
}
