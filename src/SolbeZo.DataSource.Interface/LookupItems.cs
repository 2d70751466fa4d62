/*
 * Album parts to load, combinable as flags: BasicInfo | Tracks is 5.
 */
using System;

namespace SolbeZo.DataSource.Interface
{
    [Flags]
    public enum LookupItems
    {
        BasicInfo = 0x1,
        Covers = 0x2,
        Tracks = 0x4,
        All = BasicInfo | Covers | Tracks
    }
}
