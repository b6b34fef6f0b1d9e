/*
 * Grid algorithms for a 9 by 9 ball board. FindLine detects five or more same-state cells in a row
 * through a start cell, and a breadth-first search finds a shortest four-way path between two
 * cells. Path search needs a fixed order of calls: Init marks free and blocked cells and records
 * start and end, FindPath runs the search into the shared board and directions arrays, and
 * GetAnimator walks directions back from end to start to build timed screen-rect keys. FindLine
 * reads only the states array it is given and touches none of that shared state.
 */
using System;
using System.Collections.Generic;
using JalleZo;
using JalleZo.Common;

namespace CLines
{
    /// <summary>
    /// One instance can be reused for many searches because Init rewrites every board cell;
    /// directions is never cleared, but GetAnimator only follows cells whose value was set in the
    /// current search, and each of those had its direction set at the same moment.
    /// </summary>
    class Algorithms
    {
        /// <summary>
        /// Each value points from a reached cell back toward the cell it was reached from.
        /// </summary>
        private enum Direction {Up, Down, Left, Right};

        /// <summary>
        /// Holds 1000000 for a free unreached cell, -1 for a blocked one, and after a search the
        /// step count from start.
        /// </summary>
        private int[,] board;    //The value of each cell on the board, used with dynamic programming
        /// <summary>
        /// Read by GetAnimator: Down means the previous cell is at y+1, Up at y-1, Left at x-1,
        /// Right at x+1.
        /// </summary>
        private Direction[,] directions;    //The direction we last came when setting a cell's value
        private Queue<Game.CellCoord> queue;    //Cells to visit (bfs)
        
        private Game.CellCoord start, end;  //Start and stop cells
        /// <summary>
        /// Set by FindPath; GetAnimator refuses to build a path unless the last search set this to
        /// true.
        /// </summary>
        private bool success;   //true if a path have been found

        public Algorithms()
        {
            board = new int[9,9];
            directions = new Direction[9,9];
            queue = new Queue<Game.CellCoord>();
        }

        /// <summary>
        /// Must run before each FindPath, since a search leaves step counts in board and a later
        /// search would treat those cells as already reached. states is indexed [x,y] and must
        /// cover 0..8 on both axes.
        /// </summary>
        public void Init(Game.CellState[,] states, Game.CellCoord start, Game.CellCoord end)
        {
            //Setup board using information about cell states
            for (int y=0; y < 9; y++)
            {
                for (int x=0; x < 9; x++)
                {
                    if (states[x,y] == Game.CellState.Empty)
                    {
                        // Stands for unreached: larger than any step count possible on 81 cells,
                        // so the first offer from a neighbour always lowers it.
                        board[x,y] = 1000000;
                    }
                    else
                    {
                        // A start cell that is not Empty is marked -1 here, and FindPath then
                        // overwrites it with 0, so the search still grows from it. An end cell
                        // that is not Empty stays -1 and can never be reached.
                        board[x, y] = -1;   //Blocked cell
                    }
                }
            }

            //Setup parameters
            this.start = start;
            this.end = end;
        }

        /**
         * Finds a line, or the empty list if non is available
         */
        public List<Game.CellCoord> FindLine(Game.CellState[,] states, Game.CellCoord start)
        {
            //Find number in each direction
            Game.CellState startState = states[start.x,start.y];
            // Counts, per axis, how many cells next to start share its state with no gap, not
            // counting start itself. hor sums the right and left runs, ver the down and up runs,
            // diag the down-right and up-left runs, diag2 the up-right and down-left runs.
            Game.CellCoord orig = start;
            int hor=0;
            int ver=0;
            int diag=0;
            int diag2=0;

            //Search right
            Game.CellCoord cur = orig;
            // Each walk stops at the board edge, as reported by Game.ValidCoord, or at the first
            // cell whose state differs from start's.
            while (Game.ValidCoord(cur.x+1, cur.y))
            {
                if (states[cur.x+1, cur.y] != startState)
                    break;
                hor++;
                cur.x++;
            }

            //Search left
            cur = orig;
            while (Game.ValidCoord(cur.x-1, cur.y))
            {
                if (states[cur.x-1, cur.y] != startState)
                    break;
                hor++;
                cur.x--;
            }

            //Search down
            cur = orig;
            while (Game.ValidCoord(cur.x, cur.y+1))
            {
                if (states[cur.x, cur.y+1] != startState)
                    break;
                ver++;
                cur.y++;
            }

            //Search up
            cur = orig;
            while (Game.ValidCoord(cur.x, cur.y-1))
            {
                if (states[cur.x, cur.y-1] != startState)
                    break;
                ver++;
                cur.y--;
            }

            //Search down right
            cur = orig;
            while (Game.ValidCoord(cur.x+1, cur.y+1))
            {
                if (states[cur.x+1, cur.y+1] != startState)
                    break;
                diag++;
                cur.y++;
                cur.x++;
            }

            //Search up left
            cur = orig;
            while (Game.ValidCoord(cur.x-1, cur.y-1))
            {
                if (states[cur.x-1, cur.y-1] != startState)
                    break;
                diag++;
                cur.y--;
                cur.x--;
            }

            //Search up right
            cur = orig;
            while (Game.ValidCoord(cur.x+1, cur.y-1))
            {
                if (states[cur.x+1, cur.y-1] != startState)
                    break;
                diag2++;
                cur.y--;
                cur.x++;
            }

            //Search down left
            cur = orig;
            while (Game.ValidCoord(cur.x-1, cur.y+1))
            {
                if (states[cur.x-1, cur.y+1] != startState)
                    break;
                diag2++;
                cur.y++;
                cur.x--;
            }

            //Summarize maximum number of balls in a row
            int maxNeighbours = Math.Max(Math.Max(hor, ver), Math.Max(diag, diag2));

            //Exit if there are not enough
            if (maxNeighbours < 4)
            {
                //Not enough balls to form a line
                return new List<Game.CellCoord>();
            }

            //Get all balls in the row
            List<Game.CellCoord> res = new List<Game.CellCoord>();
            // Reached only when some axis has at least four matches, which makes five in a row
            // counting start. The result lists start first, then cells going one way, then the
            // other; with two matches right and two left it is start, x+1, x+2, x-1, x-2.
            res.Add(start);
            // Only one axis is returned even if several reach four. Ties go to horizontal, then
            // vertical, then diag, then diag2, by the order of these checks.
            if (maxNeighbours == hor)
            {
                orig = start;

                cur = orig;
                // Re-walks the same runs that were counted above, this time recording their
                // coordinates.
                while (Game.ValidCoord(cur.x+1, cur.y))
                {
                    if (states[cur.x+1, cur.y] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x+1, cur.y));
                    cur.x++;
                }
                cur = orig;
                while (Game.ValidCoord(cur.x-1, cur.y))
                {
                    if (states[cur.x-1, cur.y] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x-1, cur.y));
                    cur.x--;
                }
                return res;
            }
            if (maxNeighbours == ver)
            {
                orig = start;

                cur = orig;
                while (Game.ValidCoord(cur.x, cur.y+1))
                {
                    if (states[cur.x, cur.y+1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x, cur.y+1));
                    cur.y++;
                }
                cur = orig;
                while (Game.ValidCoord(cur.x, cur.y-1))
                {
                    if (states[cur.x, cur.y-1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x, cur.y-1));
                    cur.y--;
                }
                return res;
            }
            if (maxNeighbours == diag)
            {
                orig = start;

                cur = orig;
                while (Game.ValidCoord(cur.x+1, cur.y+1))
                {
                    if (states[cur.x+1, cur.y+1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x+1, cur.y+1));
                    cur.y++;
                    cur.x++;
                }
                cur = orig;
                while (Game.ValidCoord(cur.x-1, cur.y-1))
                {
                    if (states[cur.x-1, cur.y-1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x-1, cur.y-1));
                    cur.y--;
                    cur.x--;
                }
                return res;
            }
            if (maxNeighbours == diag2)
            {
                orig = start;

                cur = orig;
                while (Game.ValidCoord(cur.x+1, cur.y-1))
                {
                    if (states[cur.x+1, cur.y-1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x+1, cur.y-1));
                    cur.y--;
                    cur.x++;
                }
                cur = orig;
                while (Game.ValidCoord(cur.x-1, cur.y+1))
                {
                    if (states[cur.x-1, cur.y+1] != startState)
                        break;
                    res.Add(new Game.CellCoord(cur.x-1, cur.y+1));
                    cur.y++;
                    cur.x--;
                }
                return res;
            }
            return new List<Game.CellCoord>();
        }

        /// <summary>
        /// Breadth-first search from the queued start. Each dequeued cell offers curValue+1 to its
        /// in-bounds, non-blocked neighbours and enqueues any whose value drops, recording the way
        /// back in directions. Since every step costs 1, a cell's first value is its shortest
        /// distance, and the strict &gt; test keeps it from being enqueued again. Returns true when
        /// end is dequeued, or false when the queue empties first; if start equals end the loop
        /// body never runs and the result is true.
        /// </summary>
        private bool Search()
        {
            Game.CellCoord cur = queue.Dequeue();
            while (cur.x != end.x || cur.y != end.y)
            {
                int curValue = board[cur.x, cur.y];

                //Find the four neighbours
                Game.CellCoord up = new Game.CellCoord(cur.x,cur.y-1);
                Game.CellCoord down = new Game.CellCoord(cur.x,cur.y+1);
                Game.CellCoord left = new Game.CellCoord(cur.x-1,cur.y);
                Game.CellCoord right = new Game.CellCoord(cur.x+1,cur.y);

                //Check coords
                bool canUp = up.x >= 0 && up.x <= 8 && up.y >= 0 && up.y <= 8;
                // In each test below the can* flag comes first, so && never indexes board outside
                // 0..8.
                bool canDown = down.x >= 0 && down.x <= 8 && down.y >= 0 && down.y <= 8;
                bool canLeft = left.x >= 0 && left.x <= 8 && left.y >= 0 && left.y <= 8;
                bool canRight = right.x >= 0 && right.x <= 8 && right.y >= 0 && right.y <= 8;
                
                //check all for validity and visit status
                if (canUp && board[up.x, up.y] != -1 && board[up.x, up.y] > curValue + 1)
                {
                    // The cell above cur records Down because its predecessor, cur, lies one row
                    // below it.
                    directions[up.x,up.y] = Direction.Down;
                    board[up.x,up.y] = curValue+1;
                    queue.Enqueue(up);
                }
                if (canDown && board[down.x, down.y] != -1 && board[down.x, down.y] > curValue + 1)
                {
                    directions[down.x,down.y] = Direction.Up;
                    board[down.x,down.y] = curValue+1;
                    queue.Enqueue(down);
                }
                if (canLeft && board[left.x, left.y] != -1 && board[left.x, left.y] > curValue + 1)
                {
                    directions[left.x,left.y] = Direction.Right;
                    board[left.x,left.y] = curValue+1;
                    queue.Enqueue(left);
                }
                if (canRight && board[right.x, right.y] != -1 && board[right.x, right.y] > curValue + 1)
                {
                    directions[right.x,right.y] = Direction.Left;
                    board[right.x,right.y] = curValue+1;
                    queue.Enqueue(right);
                }

                // Checked after cur is expanded, so a start with no free neighbours ends here with
                // false.
                if (queue.Count <= 0)
                {
                    break;  //No path found
                }
                cur = queue.Dequeue();
            }
            if (cur.x == end.x && cur.y == end.y)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Uses the start and end from the last Init. Setting start to 0 makes it the source even
        /// when Init marked it blocked, and clearing the queue drops cells left over from an
        /// earlier search.
        /// </summary>
        public bool FindPath()
        {
            success = false;
            queue.Clear();
            board[start.x, start.y] = 0;
            queue.Enqueue(start);

            success = Search();
            return success;
        }

        /// <summary>
        /// Follows directions from end back to start, then reverses the list so it runs from start
        /// to end and holds both. Each cell gets one key, 80 ms after the one before, beginning at
        /// the current time; a 5-cell path spans 320 ms. Throws if the last FindPath failed or
        /// never ran.
        /// </summary>
        public RectAnimator GetAnimator()
        {
            if (success)
            {
                List<Game.CellCoord> path = new List<Game.CellCoord>();
                Game.CellCoord cur = end;
                // Each step moves to the cell the current one was reached from, whose step count
                // is one lower, so the walk ends at start, which has count 0.
                while (cur.x != start.x || cur.y != start.y)
                {
                    path.Add(cur);
                    switch (directions[cur.x, cur.y])
                    {
                        case Direction.Down:
                            cur.y++;
                            break;
                        case Direction.Up:
                            cur.y--;
                            break;
                        case Direction.Left:
                            cur.x--;
                            break;
                        case Direction.Right:
                            cur.x++;
                            break;
                    }
                }
                // The loop stops before adding start, so start is added here.
                path.Add(cur);
                path.Reverse();

                RectAnimator anim = new RectAnimator(path.Count);
                int time = Timer.CurrentTimeMs;
                foreach (Game.CellCoord c in path)
                {
                    URect pos = Game.GetScreenRectFromCellCoord(c);
                    anim.AddKey(pos, time);
                    time += 80;
                }
                return anim;
            }
            else
            {
                throw new ZennerixException("Can't get animator for invalid path!");
            }
        }
    }
}
