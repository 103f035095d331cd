/*
 * Serializable signal entry tied to an encounter class name. It has two lookups that each return
 * the first index whose encounterClassName matches exactly, or -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ZeppelinSignal
{
    public int id;
    public string codeStr = "";
    public string encounterClassName = "";
    public string label = "";
    public string description = "";

    public static int findSignal(string encounterClassName, List<ZeppelinSignal> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].encounterClassName == encounterClassName)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Compares the same field, encounterClassName, in the same way as findSignal.
    /// </summary>
    public static int findSignalByClassName(string className, List<ZeppelinSignal> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].encounterClassName == className)
            {
                return i;
            }
        }
        return -1;
    }
}
