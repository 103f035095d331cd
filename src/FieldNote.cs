/*
 * Serializable note entry (a header, body text and where it came from) with a linear lookup that
 * finds entries by header.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FieldNote
{
    public bool filled;
    public string header = "";
    public string text = "";
    public string downloadedFrom = "";

    /// <summary>
    /// Returns the first index whose header matches exactly and case-sensitively, or -1 when
    /// nothing matches, including on an empty list.
    /// </summary>
    public static int findFieldNoteByName(string name, List<FieldNote> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if(list[i].header == name)
            {
                return i;
            }
        }
        return -1;
    }
}
