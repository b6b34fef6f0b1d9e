/*
 * Checks the board rules: finding lines, finding paths, scoring and ranking high scores. FindLine
 * and FindPath both work on a 9 by 9 CellState grid, where default cells count as empty. A path
 * must be found by FindPath before GetAnimator can turn it into a timed animation. Private scoring
 * and high-score data are reached through reflection and User.Get.
 */
using System.Linq;
using System.Reflection;
using CLines;
using JalleZo.Common;
using JalleZo.Game;
using Xunit;
using CellState = CLines.Game.CellState;
using CellCoord = CLines.Game.CellCoord;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void LinesCountInEveryDirectionFromFiveBalls()
        {
            Algorithms algorithms = new Algorithms();
            CellState[,] cells = new CellState[9, 9];
            for (int i = 0; i < 4; i++)
                cells[2 + i, 6 - i] = CellState.Green;
            // Four green cells on a diagonal, from (2,6) to (5,3), are one short of a line, so
            // nothing is found.
            Assert.Empty(algorithms.FindLine(cells, new CellCoord(3, 5)));

            cells[6, 2] = CellState.Green;
            // The red cell ends the diagonal, so exactly the five greens count.
            cells[7, 1] = CellState.Red;
            Assert.Equal(5, algorithms.FindLine(cells, new CellCoord(4, 4)).Count);

            for (int x = 0; x < 6; x++)
                cells[x, 8] = CellState.Pink;
            // Distinct shows that the six pink cells come back with no repeats.
            Assert.Equal(6, algorithms.FindLine(cells, new CellCoord(2, 8)).Distinct().Count());
        }

        [Fact]
        public void PathIsTheShortestFreeOneAndAnimatesCellByCell()
        {
            Algorithms algorithms = new Algorithms();
            CellState[,] cells = new CellState[9, 9];
            cells[0, 0] = CellState.Blue;
            for (int y = 0; y < 8; y++)
                cells[1, y] = CellState.Red;
            // The red wall fills column 1 from y 0 to 7. The route therefore runs 8 cells down, 2
            // across through (1,8) and 8 up, which makes 18 moves.
            algorithms.Init(cells, new CellCoord(0, 0), new CellCoord(2, 0));
            Assert.True(algorithms.FindPath());
            int start = Timer.CurrentTimeMs;
            RectAnimator animator = algorithms.GetAnimator();
            // Each move lasts 80 ms, so the animation is active up to 18 × 80 = 1440 ms and ends
            // right after it.
            Assert.True(animator.IsActive(start + 18 * 80));
            Assert.False(animator.IsActive(start + 18 * 80 + 1));
            // At 40 ms the ball is halfway through its first move.
            URect halfway = animator.Animate(start + 40).rect;
            Assert.Equal(new[] { 216f, 38f + 33 }, new[] { halfway.pos.X, halfway.pos.Y });

            cells[1, 8] = CellState.Red;
            algorithms.Init(cells, new CellCoord(0, 0), new CellCoord(2, 0));
            // Closing (1,8) seals the wall, so no path exists and GetAnimator throws.
            Assert.False(algorithms.FindPath());
            Assert.Throws<ZennerixException>(() => algorithms.GetAnimator());
        }

        [Fact]
        public void LongerLinesScoreMore()
        {
            MethodInfo points = typeof(Game).GetMethod("BallsToPoints", BindingFlags.NonPublic | BindingFlags.Instance);
            Game game = new Game(null, null);
            // Scores rise from 5 points for five balls to 30 for nine; four balls and ten balls
            // both score 0.
            Assert.Equal(new[] { 0, 5, 7, 10, 15, 30, 0 }, new[] { 4, 5, 6, 7, 8, 9, 10 }.Select(n => (int)points.Invoke(game, new object[] { n })));
        }

        [Fact]
        public void HigherScoreThenShorterTimeThenFewerTurnsRankFirst()
        {
            using (Session session = new Session())
            {
                Highscores highscores = (Highscores)session.manager.GetState("highscores");
                highscores.AddScore(new Highscores.Score("slow", 20, 9000, 15));
                highscores.AddScore(new Highscores.Score("fast", 20, 5000, 15));
                highscores.AddScore(new Highscores.Score("low", 5, 1000, 10));
                highscores.AddScore(new Highscores.Score("few", 10, 5000, 15));
                // The fifth entry has an empty name, so slots that were never filled hold empty
                // scores.
                Assert.Equal(new[] { "few", "fast", "slow", "low", "" }, User.Get<Highscores.Score[]>(highscores, "scores").Take(5).Select(s => s.name));
                Assert.False(highscores.IsHighscore(new Highscores.Score("none", 0, 0, 0)));
                // 125000 ms is 125 seconds, which shows as 2 minutes and 5 seconds.
                Assert.Equal("02:05", Timer.TimeToString(125000));
            }
        }
    }
}
