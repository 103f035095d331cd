/*
 * Serializable record entry keyed by an integer id, with a linear search that returns the first
 * index whose id matches, or -1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Record
{
    public int id;
    public string header = "";
    public bool completed = false;
    public string text = "";
    public string downloadedFrom = "";

    public static int findRecordById(int id, List<Record> list)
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
