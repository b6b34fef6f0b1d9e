using System.Collections.Generic;
using JalleZo.Common;

namespace JalleZo.Game
{
    /// <summary>
    /// Game manager, responsible for state changing and any other
    /// game stuff
    /// </summary>
    public class GameManager
    {
        private Dictionary<string, IGameState> states;	///< List of regitered game states
        private Stack<IGameState> gameStack;		///< Game states stack

        /// <summary>
        /// Represents atcive (on top of stack) GameState - last inserted game state
        /// </summary>
        public IGameState ActiveState
        {
            get
            {
                // Peek throws on an empty stack; Run checks the count first.
                return gameStack.Peek();
            }
        }

        /// <summary>
        /// Default constructor - initiates states list and game stack
        /// </summary>
        public GameManager()
        {
            states = new Dictionary<string, IGameState>();
            gameStack = new Stack<IGameState>();

            Logger.Send("GameManager initialized");
        }

        /// <summary>
        /// Registers game state with specified name
        /// </summary>
        /// <param name="name">Game state name</param>
        /// <param name="state">Game state</param>
        public void RegisterState(string name, IGameState state)
        {
            states.Add(name, state);
            Logger.Send("GameState " + name + " registered");
        }

        /// <summary>
        /// Puts state on the top of stack of the state on the top
        /// will stop execution
        /// </summary>
        /// <param name="name">Name of state to set</param>
        public void PushState(string name)
        {
            // An unregistered name throws KeyNotFoundException; the same state may be pushed more
            // than once.
            gameStack.Push(states[name]);
        }

        /// <summary>
        /// Exits current game state. State on the top of stack (next state) will
        /// continue execution
        /// </summary>
        public void PopState()
        {
            // Popping an empty stack throws InvalidOperationException.
            gameStack.Pop();
        }

        /// <summary>
        /// Retrievess atate by name
        /// </summary>
        /// <param name="name">State name</param>
        /// <returns>Game state</returns>
        public IGameState GetState(string name)
        {
            return states[name];
        }

        /// <summary>
        /// Loads (if neccessary) resources for every game state
        /// </summary>
        public void LoadResources()
        {
            Logger.Send("Loading resources:");
            foreach (string state in states.Keys)
            {
                Logger.Send("State " + state + " loading resources:");
                // Every registered state loads, whether or not it is on the stack.
                states[state].LoadResources(this);
            }
        }

        /// <summary>
        /// Runs active game state, if any
        /// </summary>
        public bool Run()
        {
            // Returns false once the stack is empty, which callers can use to stop the loop.
            if (gameStack.Count > 0)
            {
                ActiveState.Run(this);
                return true;
            }
            return false;
        }
    }
}
