/*
 * Asset holding a list of meshes, each tagged with one Axis value per face, in the order left,
 * right, bottom, top, back, front.
 */
using System;
using UnityEngine;
using Wfc;

public class ModuleSet : ScriptableObject
{
    [Serializable]
    public struct Connectivity
    {
        public Axis Left;
        public Axis Right;
        public Axis Bottom;
        public Axis Top;
        public Axis Back;
        public Axis Front;
    }

    [Serializable]
    public struct Module
    {
        public Mesh Mesh;
        public Connectivity Connectivity;
    }

    public Module[] modules;
}
