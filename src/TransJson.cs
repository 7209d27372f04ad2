using System;
using UnityEngine;

/// <summary>
/// The capture's pose for one recorded frame.
/// </summary>
[Serializable]
public class TransJson
{
    public Vector3 pos;
    public Quaternion rot;
    public float size;
}
