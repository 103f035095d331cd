/*
 * Fades the scene's "titleText" UI text from alpha start to end over fadeFrames, after waiting
 * delayFrames. If chapter is not empty, it replaces the text first.
 */
using UnityEngine;
using UnityEngine.UI;


//================================
public class ShowChapterTask : BaseTask
{
	public string chapter = "";
	public int delayFrames;
	public int fadeFrames;
	public float start;
	public float end;

	private Text guiText;
	
	//=============
	public override void run()
	{
		if (enlapsedFrames == 0)
		{
			// The lookup runs only on the first frame; later frames reuse the cached Text.
			guiText = GameObject.Find ("titleText").GetComponent<Text>();
			// An empty chapter keeps whatever text the object already shows.
			if (chapter != "")
				guiText.text = chapter;
			guiText.color = new Color (guiText.color.r, guiText.color.g, guiText.color.b, start);
		}

		if (enlapsedFrames > delayFrames)
		{
			float val = GameUtils.remap ((1f / fadeFrames) * (enlapsedFrames - delayFrames), 0f, 1f, start, end);
			guiText.color = new Color (guiText.color.r, guiText.color.g, guiText.color.b, val);
		}

		if (enlapsedFrames == (delayFrames + fadeFrames))
			isDone = true;
	}
}
