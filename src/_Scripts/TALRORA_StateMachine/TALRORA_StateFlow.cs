/*
 * Holds serializable data for a state-flow asset. Each state has a name, a path and a node rect.
 * Each transition links two states by int, sets out and in times, names its effects, and by
 * default disables the starting state. firstScene is stored as an int.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableState
{
    public string Name;
    public string Path;

    public Rect nodeRect;
}

[System.Serializable]
public class SerializableTransition
{
    public string Name;
    public int fromState;
    public int toState;

    public float outTransitionTime;
    public float inTransitionTime;

    public string outTransitionEffect;
    public string inTransitionEffect;

    public bool disableStartingState = true;
}

public class TALRORA_StateFlow : ScriptableObject
{
    public int firstScene;
    public List<SerializableState> states = new List<SerializableState>();
    public List<SerializableTransition> transitions = new List<SerializableTransition>();
}
