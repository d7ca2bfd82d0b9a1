/*
 * An environment variant that, after the base placement, tiles the buildings prefab along x two
 * units below dummyFlip. It then puts two pieces at each end, offset by dummyClose. It also lays
 * three extra tiles of the first side scene prefab past each end of the range, with a background
 * plane near each end of that water. The building tiles and one background plane go into cloned,
 * which FPSCamera shows and NormalCamera hides. The water and its two planes stay visible.
 */
using UnityEngine;
using System.Collections;

public class SudAmerica : Environment 
{
    [Header("SPECIFIC")]
    public GameObject dummyClose;
    public GameObject dummyFlip;
    public GameObject sea;
    public GameObject buildings;

    private GameObject firstFlip;
    private GameObject lastFlip;

    private ArrayList cloned = new ArrayList();

    public override void FPSCamera()
    {
        for (int i = 0; i < cloned.Count; i++)
        {
            GameObject go = cloned[i] as GameObject;
            go.SetActive(true);
        }
    }

    public override void NormalCamera()
    {
        for (int i = 0; i < cloned.Count; i++)
        {
            GameObject go = cloned[i] as GameObject;
            go.SetActive(false);
        }
    }

    public override void Clear()
    {
        base.Clear();
        cloned.Clear();
    }

    public override void Place(float fromX, float toX)
    {
        base.Place(fromX, toX);

        // Builds a side scene on the fly so the buildings prefab runs through the same placement
        // path as a configured one.
        SideScene ss = new SideScene();
        ss.prefab = buildings;
        PlaceFlipScene(ss, fromX, toX, dummyFlip.transform);
        PlaceCloseScene(ss);
        PlaceWater(firstSideScene, fromX, toX);
    }

    private void PlaceFlipScene(SideScene ss, float fromX, float toX, Transform dummy)
    {
        GameObject prefab = ss.prefab;

        if (prefab == null)
            return;

        float sizeX = SizeX(prefab);
        float pX = fromX;
        Vector3 pos = dummy.position;
        Quaternion rot = dummy.rotation;

        ArrayList places = new ArrayList();

        while (pX < toX)
        {
            Vector3 p = pos;
            p.x = pX;
            // Each building tile is placed 2 units below dummyFlip's height.
            p.y -= 2f;
            Quaternion r = rot;
            places.Add(Spawn(ss.prefab, p, r));
            pX += sizeX;
        }

        UpdateLightmap(prefab, places, ss, false);

        for (int i = 0; i < places.Count; i++)
        {
            cloned.Add(places[i]);
        }

        // These ends are used by PlaceCloseScene, so the tiling must place at least one copy,
        // which needs fromX < toX.
        firstFlip = places[0] as GameObject;
        lastFlip = places[places.Count - 1] as GameObject;
    }

    private void PlaceCloseScene(SideScene ss)
    {
        if (ss.prefab == null)
            return;

        ArrayList places = new ArrayList();		
        Vector3 offset = dummyClose.transform.position - dummyFlip.transform.position;
        Vector3 p = lastFlip.transform.position + offset;
        places.Add(Spawn(ss.prefab, p, dummyClose.transform.rotation));
        // The second piece at each end is 35 units further out along x and turned 180 degrees
        // about the forward axis relative to its neighbour.
        places.Add(Spawn(ss.prefab, p + new Vector3(35, 0, 0), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));

        offset.x *= -1;
        p = firstFlip.transform.position + offset;
        places.Add(Spawn(ss.prefab, p, dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
        places.Add(Spawn(ss.prefab, p + new Vector3(-35, 0, 0), dummyClose.transform.rotation));

        UpdateLightmap(ss.prefab, places, ss, false);

        // The background prefab is copied 80 units left of its own x at z = -250, laid flat by -90
        // degrees about x, and given one extra unit of z scale.
        Vector3 pp = backGround.prefab.transform.position;
        pp.z = -250;
        pp.x -= 80;
        GameObject g = Spawn(backGround.prefab, pp, Quaternion.AngleAxis(-90, Vector3.right));
        g.transform.localScale = g.transform.localScale + Vector3.forward;
        this.cloned.Add(g);
    }

    private void PlaceWater(SideScene ss, float fromX, float toX)
    {
        GameObject seaPrefab = ss.prefab;
        float sizeX = SizeX(seaPrefab);
        // saX starts one tile before fromX and saX2 steps forward from fromX to the first tile
        // edge at or past toX.
        float saX = fromX - sizeX;
        float saX2 = fromX;

        while (saX2 < toX)
        {
            saX2 += sizeX;
        }

        Vector3 seaPos = seaPrefab.transform.position;
        Quaternion seaRot = seaPrefab.transform.rotation;
        ArrayList water = new ArrayList();

        // Example: fromX 0, toX 25, width 10 give saX -10 and saX2 30; the loop spawns tiles at
        // -10, -20, -30 and 30, 40, 50, ending with saX -40 and saX2 60.
        for (int i = 0; i < 3; i++)
        {
            Vector3 p1 = seaPos;
            p1.x = saX;
            water.Add(Spawn(seaPrefab, p1, seaRot));
            p1.x = saX2;
            water.Add(Spawn(seaPrefab, p1, seaRot));
            saX -= sizeX;
            saX2 += sizeX;
        }

        UpdateLightmap(ss.prefab, water, ss, false);

        Vector3 pp = backGround.prefab.transform.position;
        pp.z = 80;
        // With those numbers the two planes sit at x -35 (z 80) and x 55 (z 0), each half a tile
        // inside the last position the loop stepped to.
        pp.x = saX + sizeX * 0.5f;
        pp.y += 15f;
        GameObject g = Spawn(backGround.prefab, pp, Quaternion.AngleAxis(90, Vector3.up) * Quaternion.AngleAxis(-90, Vector3.right));
        g.transform.localScale = g.transform.localScale + Vector3.forward;

        pp.z = 0;
        pp.x = saX2 - sizeX * 0.5f;
        g = Spawn(backGround.prefab, pp, Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.AngleAxis(-90, Vector3.right));
        g.transform.localScale = g.transform.localScale + Vector3.forward;
    }
}
