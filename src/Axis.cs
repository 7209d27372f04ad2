using System;

namespace Wfc
{
    /// <summary>
    /// How a module face connects: faces with the same connector fit together.
    /// </summary>
    [Serializable]
    public struct Axis
    {
        public int connector;
    }
}
