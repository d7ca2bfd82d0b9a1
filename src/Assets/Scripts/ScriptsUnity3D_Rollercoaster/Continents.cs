namespace Rollercoaster
{
    // The continents of the world map, in level order (Player.levelsPerContinent)
    public enum Continents
    {
        NONE = -1,
        EUROPE = 0,
        NAMERICA,
        SAMERICA,
        AFRICA,
        ASIA
    }
}
