/*
 * Animates an OLDTVScreen filter on the same object: each physics step scrolls its static band
 * vertically, wrapping at 1, and every 100 steps picks a new random distortion and scroll rate.
 */
using UnityEngine;
using System;

/**
 * Monitor FX animation controller script.
 */
public class MonitorFxAnim : MonoBehaviour{

	private OLDTVScreen tvFilter;
	private float verticalRate = 0.001f;
	private int counter = 0;
	private float distortion = 0f;

	private void Awake(){
		tvFilter = GetComponent<OLDTVScreen>();
	}

	private void FixedUpdate(){
		tvFilter.staticVertical = (tvFilter.staticVertical + verticalRate)%1f;
		tvFilter.staticMagnetude = distortion;
		counter++;
		if(counter == 100){
			counter = 0;
			distortion = UnityEngine.Random.Range(0f, 0.01f);
			verticalRate = UnityEngine.Random.Range(-0.01f, 0.01f);
		}
	}
}
