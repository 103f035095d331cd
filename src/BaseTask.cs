/*
 * Queued-task base: doRun forwards to the overridable run, and creators attach a callback.
 */
using UnityEngine;

public class BaseTask{
    public delegate void TaskCallback();

    public bool executeInMenuMode;
    public bool isDone;
    public int enlapsedFrames;
    public TaskCallback callback;

    public BaseTask(){

    }

    public void doRun(){
        run();
    }

    public virtual void run(){
    }
}
