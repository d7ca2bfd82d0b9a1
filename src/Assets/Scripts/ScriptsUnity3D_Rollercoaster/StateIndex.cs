namespace Rollercoaster
{
    // Indices of states in the state flow
    public static class StateIndex
    {
        // The state the game starts in: the main menu
        public const int INDEX_STATE_GAME = 0;
    }
}
