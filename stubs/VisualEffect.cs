// Stand-in for Unity's Visual Effect Graph component (UnityEngine.Experimental.VFX). It renders
// particles on the graphics card, which can't be had here, so it only keeps what it is told.
using System;
using System.Collections.Generic;

namespace UnityEngine.Experimental.VFX
{
    public class VisualEffect : Behaviour
    {
        static readonly Random seeds = new Random();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public bool pause { get; set; }
        public bool resetSeedOnPlay { get; set; } = true;
        public uint startSeed { get; set; }
        /// <summary>Whether it was last told to play or to stop.</summary>
        public bool playing { get; private set; } = true;
        /// <summary>Seconds stepped by Simulate since the last Reinit.</summary>
        public float simulatedTime { get; private set; }

        public void Play() => playing = true;
        public void Stop() => playing = false;

        /// <summary>Starts over, with a new seed unless resetSeedOnPlay is off.</summary>
        public void Reinit()
        {
            if (resetSeedOnPlay)
            {
                startSeed = (uint)seeds.Next();
            }
            simulatedTime = 0;
        }

        public void Simulate(float stepDeltaTime, uint stepCount = 1) => simulatedTime += stepDeltaTime * stepCount;

        public void SetFloat(string name, float f) => floats[name] = f;
        public void SetInt(string name, int i) => ints[name] = i;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public int GetInt(string name) => ints.TryGetValue(name, out int i) ? i : 0;
    }
}
