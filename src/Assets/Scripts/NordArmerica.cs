/*
 * An environment variant that, after the base placement, tiles the second side scene prefab along
 * x from the dummyFlip transform. It then caps both ends with three copies each, offset by
 * dummyClose. Only the tiled copies are collected in cloned, which FPSCamera shows and
 * NormalCamera hides. Clear empties that list after the base clears.
 */
using UnityEngine;
using System.Collections;

public class NordArmerica : Environment 
{
    [Header("SPECIFIC")]
    public GameObject dummyClose;
    public GameObject dummyFlip;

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

        // Must run before PlaceCloseScene, which reads firstFlip and lastFlip set here.
        PlaceFlipScene(secondSideScene, fromX, toX, dummyFlip.transform);
        PlaceCloseScene(secondSideScene);
    }

    private void PlaceFlipScene(SideScene ss, float fromX, float toX, Transform dummy)
    {
        GameObject prefab = ss.prefab;

        if (prefab == null)
            return;

        GameObject cloned;
        float sizeX = SizeX(prefab);
        float pX = fromX;
        Vector3 pos = dummy.position;
        Quaternion rot = dummy.rotation;

        ArrayList places = new ArrayList();

        // Example: fromX 0, toX 25 and a prefab 10 wide place copies at x 0, 10 and 20; fromX at
        // or past toX places none, and reading places[0] below then throws
        // ArgumentOutOfRangeException.
        while (pX < toX)
        {
            Vector3 p = pos;
            p.x = pX;
            Quaternion r = rot;
            cloned = Instantiate(prefab, p, r);
            cloned.transform.SetParent(container);
            pX += sizeX;
            places.Add(cloned);
        }

        UpdateLightmap(prefab, places, ss, false);

        for (int i = 0; i < places.Count; i++)
        {
            this.cloned.Add(places[i]);
        }

        firstFlip = places[0] as GameObject;
        lastFlip = places[places.Count - 1] as GameObject;
    }

    private void PlaceCloseScene(SideScene ss)
    {
        if (ss.prefab == null)
            return;

        ArrayList places = new ArrayList();

        float sizeX = SizeX(ss.prefab);
        // The close pieces keep the same position relative to the flip pieces as dummyClose has to
        // dummyFlip.
        Vector3 offset = dummyClose.transform.position - dummyFlip.transform.position;

        Vector3 p = lastFlip.transform.position + offset;
        places.Add(Spawn(ss.prefab, p, dummyClose.transform.rotation));
        // Two more copies sit one prefab width either side along z.
        places.Add(Spawn(ss.prefab, p + new Vector3(0, 0, sizeX), dummyClose.transform.rotation));
        places.Add(Spawn(ss.prefab, p + new Vector3(0, 0, -sizeX), dummyClose.transform.rotation));

        // Mirrors the x offset for the opposite end, where the pieces are also turned 180 degrees
        // about the forward axis.
        offset.x *= -1;
        p = firstFlip.transform.position + offset;
        places.Add(Spawn(ss.prefab, p, dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
        places.Add(Spawn(ss.prefab, p + new Vector3(0, 0, sizeX), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));
        places.Add(Spawn(ss.prefab, p + new Vector3(0, 0, -sizeX), dummyClose.transform.rotation * Quaternion.AngleAxis(180, Vector3.forward)));

        UpdateLightmap(ss.prefab, places, ss, false);
    }
}
