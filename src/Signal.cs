/*
 * Lets components subscribe to named slots of another component's Signal. connect adds the
 * subscribing Signal to the target's list for that slot, and emit on the target calls each
 * subscriber's callback in subscription order. A Signal holds a single callback, so connecting it
 * again, to any slot, replaces the callback that all of its subscriptions will run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;

/**
 * Simple class to connect multiple components
 * */
public class Signal {
    public delegate void SignalCallback();
    SignalCallback callback;

    public Dictionary<string, List<Signal>> connections = new Dictionary<string, List<Signal>>();

    public Signal() {
    }

    public void emit(string name) {
        if(!connections.ContainsKey(name))
            return;
        List<Signal> signals = connections[name];
        for(int i=0;i<signals.Count;i++) {
            signals[i].triggerCallback();
        }
    }

    void triggerCallback() {
        callback.Invoke();
    }

    /**
     * Connect other signal to this
     * */
    public void connect(Signal otherSignal, string slotName, SignalCallback callback) {
        if(!otherSignal.connections.ContainsKey(slotName))
            otherSignal.connections[slotName] = new List<Signal>();
        List<Signal> slot = otherSignal.connections[slotName];
        // The Contains check keeps one entry per subscriber per slot, so emit calls each
        // subscriber once.
        if(!slot.Contains(this))
            slot.Add(this);
        this.callback = callback;
    }

    /**
     * Example : (call in component that exposes the signal)
     * mySignal.connect("OtherGameObject.OtherComponent.SlotName", OnTriggered);
     * -> OtherComponent.getSignal().emit("SlotName"); //in OtherGameObject
     * = executes OnTriggered from the caller
     * */
    public void connect(string signal, SignalCallback callback) {
        // Expects "ObjectName.ComponentName.SlotName". The component found needs a public
        // getSignal method that returns a Signal; otherwise an exception is logged and nothing is
        // connected.
        string[] parts = signal.Split(new char[] { '.' });
        Component ownedComponent = GameObject.Find(parts[0]).GetComponent(parts[1]);
        string slotName = parts[2];
        MethodInfo getSignalMethod = ownedComponent.GetType().GetMethod("getSignal");
        if(getSignalMethod == null) {
            Debug.LogException(new Exception("component missing getSignal method:" + signal));
            return;
        }
        Signal otherSignal = (Signal) getSignalMethod.Invoke(ownedComponent, null);
        if(!otherSignal.connections.ContainsKey(slotName))
            otherSignal.connections[slotName] = new List<Signal>();
        List<Signal> slot = otherSignal.connections[slotName];
        if(!slot.Contains(this))
            slot.Add(this);
        this.callback = callback;
    }
}
