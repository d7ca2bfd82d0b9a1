namespace Rollercoaster
{
    // The path, and the end of it, that a point being drawn merges with (PathBuilder.CheckMergeIntersection)
    public class MergeIntersection
    {
        public MergeType type = MergeType.NONE;
        public BezierRailPath mergeTo = null;
    }
}
