/*
 * Maps a class name string to a new encounter instance and returns null for any name other than
 * the two known types.
 */
using UnityEngine;

public class EncountersCatalogue {
	public static BaseEncounter instanceEncounter(string className) {
		if(className == typeof(InformerEncounter).Name) {
			return new InformerEncounter();
		} else if(className == typeof(PiratesEncounter).Name) {
			return new PiratesEncounter();
		}
		return null;
	}
}
