namespace Rollercoaster
{
    // Which end of a path a point merges with
    public enum MergeType
    {
        NONE = 0,
        FIRSTPOINT,
        LASTPOINT
    }
}
