namespace Rollercoaster
{
    // How a path is bounded for intersection tests
    public enum BoundsType
    {
        AllSegments = 0,    // one OBB for each segment
        SingleBox           // one OBB around the whole path
    }
}
