/*
 * Serializable weapon configuration: an id and code string, a four-element code array, a type
 * chosen from the static type constants, and maxDist, firePower and precision values, with a
 * lookup by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class WeaponCode
{
    //for the simulation
    public int id = 1;
    public string codeStr = "";
    public bool secret = false;

    //for the player
    //typed by the player visualizing the weapon
    public int[] code = new int[] { 0, 1, 2, 3 };

    public static int RandomConfigType = 0;
    public static int NullConfigType = 1;
    public static int SimpleShootType = 2;
    public static int BombType = 3;
    public static int FreezeType = 4;
    public static int CircularShootType = 5;

    /// <summary>
    /// New instances start at NullConfigType, value 1. The constants are plain static ints, so any
    /// int can be stored here.
    /// </summary>
    public int type = NullConfigType;
    public float maxDist;
    public float firePower;
    public float precision;

    /// <summary>
    /// Returns the first index with the given id, or -1.
    /// </summary>
    public static int findWeaponCodeById(int id, List<WeaponCode> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == id)
            {
                return i;
            }
        }
        return -1;
    }
}
