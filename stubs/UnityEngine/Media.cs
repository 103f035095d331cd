// Stand-in for the Unity engine (UnityEngine): legacy Animation and audio (Animation, AnimationClip, AnimationState, AudioSource, AudioClip, AudioListener), timed by Time.time.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 30f;
		/// <summary>
		/// Does nothing here; Unity's SampleAnimation poses the object as the clip stands at that
		/// time.
		/// </summary>
		public void SampleAnimation(GameObject go, float time) { }
	}

	// Time runs from the moment of Play at `speed` clip seconds per second.
	public class AnimationState
	{
		float baseTime, startTime, spd = 1f;
		internal bool playing;

		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float length => clip.length;

		public float speed
		{
			get => spd;
			set { baseTime = time; startTime = Time.time; spd = value; }
		}

		public float time
		{
			get => playing ? baseTime + (Time.time - startTime) * spd : baseTime;
			set { baseTime = value; startTime = Time.time; }
		}

		internal bool running => playing && (spd > 0f ? time < length : spd < 0f ? time > 0f : true);

		internal void play()
		{
			if (running) return;
			if (spd >= 0f && baseTime >= length) baseTime = 0f;
			if (spd < 0f && baseTime <= 0f) baseTime = length;
			playing = true;
			startTime = Time.time;
		}

		internal void stop() { playing = false; baseTime = 0f; }
		internal AnimationState copy() => (AnimationState)MemberwiseClone();
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState { clip = clip, name = newName };
		}

		// A clip name never added gets a placeholder clip (1 s, 30 fps).
		public AnimationState this[string name]
		{
			get
			{
				// For a name never added, Unity returns null, and Unity's Play returns false. Here
				// Play always returns true.
				if (!states.ContainsKey(name)) AddClip(new AnimationClip { name = name }, name);
				return states[name];
			}
		}

		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			foreach (AnimationState o in states.Values) if (o != s) o.playing = false;
			s.play();
			return true;
		}

		public void Stop() { foreach (AnimationState s in states.Values) s.stop(); }

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states.Values) if (s.running) return true;
				return false;
			}
		}

		internal override void onCloned()
		{
			var n = new Dictionary<string, AnimationState>();
			foreach (var kv in states) n[kv.Key] = kv.Value.copy();
			states = n;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		float startTime;
		bool playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public void Play() { playing = clip != null; startTime = Time.time; }
		public void Stop() { playing = false; }
		/// <summary>
		/// pitch is ignored here: a non-looping clip counts as finished clip.length seconds after
		/// Play at any pitch, whereas Unity's pitch changes the playback speed.
		/// </summary>
		public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
