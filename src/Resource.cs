/*
 * Serializable item description with flags for equipping, using, discarding and uniqueness, plus a
 * lookup by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Resource
{
    public string name = "";
    public bool equipable = false;
    public bool canBeUsed = true;
    public float power = 0;
    public int weight;
    public string description;
    public bool canBeDiscarded = true;
    public bool equipped = false;
    public string equipMethod;
    public string useMethod;
    public bool unique = false;

    /// <summary>
    /// Returns the first index whose name equals the argument exactly and case-sensitively, or -1
    /// when none matches or the list is empty.
    /// </summary>
    public static int findResourceByName(string name, List<Resource> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].name == name)
            {
                return i;
            }
        }
        return -1;
    }
}
