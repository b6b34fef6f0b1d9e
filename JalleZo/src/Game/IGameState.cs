namespace JalleZo.Game
{
    /// <summary>
    /// Game state (screen), run by the GameManager
    /// </summary>
    public interface IGameState
    {
        /// <summary>
        /// Loads resources. Called once for every registered state
        /// </summary>
        void LoadResources(GameManager manager);

        /// <summary>
        /// Runs one frame, while the state is on top of the stack
        /// </summary>
        void Run(GameManager manager);
    }
}
