using System;
using UnityEngine;

/// <summary>
/// Save-data form of a Vector3 (and of a colour's r, g, b): primitive fields only, so the save
/// binder accepts it. Compared by value, as the spawn-point lists look copies up.
/// </summary>
[Serializable]
public class Vector3Data
{
    public float x;
    public float y;
    public float z;

    public Vector3Data()
    {
    }

    public Vector3Data(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public static implicit operator Vector3Data(Vector3 v)
    {
        return new Vector3Data(v);
    }

    public static implicit operator Vector3(Vector3Data d)
    {
        return new Vector3(d.x, d.y, d.z);
    }

    // The alpha of the colour is not saved.
    public static explicit operator Vector3Data(Color c)
    {
        return new Vector3Data(new Vector3(c.r, c.g, c.b));
    }

    public static explicit operator Color(Vector3Data d)
    {
        return new Color(d.x, d.y, d.z);
    }

    public override bool Equals(object obj)
    {
        Vector3Data other = obj as Vector3Data;
        return other != null && x == other.x && y == other.y && z == other.z;
    }

    public override int GetHashCode()
    {
        return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
    }
}
