/*
 * Core match-3 tests, plus the helpers that other test classes import statically. The helpers form
 * a chain: a seeded scene is built and settled, and its pieces are read back into an x,y array.
 * The run check and swap finder inspect that array, and Drag feeds the chosen swap to the grid as
 * a mouse press and release. Because the random generator is seeded before the grid spawns
 * anything, a given seed always yields the same board and the same swap, which the assertions rely
 * on.
 */
using System.Linq;
using Match3;
using StandIn;
using UnityEngine;
using Xunit;

public class Match3Tests
{
    // The match-3 scene: a main camera, a grid over its origin, one prefab per piece type.
    internal static Match3Grid BuildScene(int types = 4, int size = 6, int seed = 1)
    {
        Host.Reset();
        // Seeding before the grid spawns pieces makes the board, and therefore what FindSwap
        // returns, the same on every run for a given seed.
        UnityEngine.Random.InitState(seed);
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        cam.orthographic = true;
        cam.transform.position = new Vector3(0f, 0f, -10f);
        var grid = new GameObject("Grid").AddComponent<Match3Grid>();
        // Width and height are both set to size; the default of 6 gives the 36 pieces that the
        // tests count.
        grid.width = grid.height = size;
        grid.gridOrigin = new GameObject("Origin").transform;
        grid.mainCamera = cam;
        grid.piecePrefabs = Enumerable.Range(0, types).Select(i =>
        {
            var prefab = Host.Prefab("Gem" + i);
            prefab.AddComponent<BoxCollider>();
            return prefab.AddComponent<Match3Piece>();
        }).ToArray();
        return grid;
    }

    internal static void Settle(Match3Grid grid)
    {
        // Runs at least one 0.5 s step, then repeats while a swap or cascade is still in progress.
        do Host.Run(0.5f); while (grid.IsResolving());
    }

    internal static Match3Piece[,] Cells(Match3Grid grid)
    {
        var cells = new Match3Piece[grid.width, grid.height];
        // Pieces are placed by their own xIndex and yIndex, not by position; a cell whose piece is
        // gone stays null.
        foreach (var p in grid.gridOrigin.GetComponentsInChildren<Match3Piece>()) cells[p.xIndex, p.yIndex] = p;
        return cells;
    }

    internal static bool HasRun(Match3Piece[,] c)
    {
        // Only checks the three cells going right and going up from each cell, which is enough
        // because any run of three or more contains such a start. Every cell must be filled, since
        // a null cell throws.
        int w = c.GetLength(0), h = c.GetLength(1);
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
            {
                if (x + 2 < w && c[x, y].pieceType == c[x + 1, y].pieceType && c[x, y].pieceType == c[x + 2, y].pieceType) return true;
                if (y + 2 < h && c[x, y].pieceType == c[x, y + 1].pieceType && c[x, y].pieceType == c[x, y + 2].pieceType) return true;
            }
        return false;
    }

    // A neighbour swap (a, b) that makes a run of three when wanted, or none when not.
    internal static ((int x, int y) a, (int x, int y) b) FindSwap(Match3Piece[,] c, bool makesRun)
    {
        // Tries the right and up neighbour of each cell in x-then-y order. It swaps them in place,
        // tests, and swaps back, so the caller's array ends unchanged and the first pair of the
        // wanted kind is returned.
        for (int x = 0; x < c.GetLength(0); x++)
            for (int y = 0; y < c.GetLength(1); y++)
                foreach (var d in new[] { (x: 1, y: 0), (x: 0, y: 1) })
                {
                    int x2 = x + d.x, y2 = y + d.y;
                    if (x2 >= c.GetLength(0) || y2 >= c.GetLength(1)) continue;
                    (c[x, y], c[x2, y2]) = (c[x2, y2], c[x, y]);
                    bool run = HasRun(c);
                    (c[x, y], c[x2, y2]) = (c[x2, y2], c[x, y]);
                    if (run == makesRun) return ((x, y), (x2, y2));
                }
        // Thrown when no neighbour swap of the requested kind exists on the board.
        throw new Xunit.Sdk.XunitException("no such swap");
    }

    internal static void Drag(Match3Grid grid, (int x, int y) from, (int x, int y) to)
    {
        var cam = Camera.main;
        // The cell's world centre is turned into a screen point through the main camera, so the
        // press lands on the piece in that cell.
        Host.MousePosition = cam.WorldToScreenPoint(grid.GetWorldPosition(from.x, from.y));
        Host.Mouse(0, true);
        // The press gets its own frame, so the grid sees the button go down over a before the
        // pointer moves to b and is released.
        Host.Frame();
        Host.MousePosition = cam.WorldToScreenPoint(grid.GetWorldPosition(to.x, to.y));
        Host.Mouse(0, false);
        Host.Frame();
    }

    [Fact]
    public void StartFillsTheBoardWithNoRunAndDropsPiecesIntoTheirCells()
    {
        var grid = BuildScene();
        // One frame after start the pieces exist but are still falling, each above its own cell.
        Host.Frame();
        var dropping = grid.gridOrigin.GetComponentsInChildren<Match3Piece>();
        Assert.All(dropping, p => Assert.True(p.transform.position.y > grid.GetWorldPosition(p.xIndex, p.yIndex).y));

        Settle(grid);
        var cells = Cells(grid);
        Assert.Equal(36, grid.gridOrigin.childCount);
        Assert.All(cells.Cast<Match3Piece>(), p => Assert.NotNull(p));
        Assert.False(HasRun(cells));
        // After settling, every piece rests exactly on its cell's world position.
        Assert.All(cells.Cast<Match3Piece>(), p => Assert.Equal(0f, Vector3.Distance(grid.GetWorldPosition(p.xIndex, p.yIndex), p.transform.position), 4));
    }

    [Fact]
    public void ASwapWithoutAMatchComesBack()
    {
        var grid = BuildScene();
        Settle(grid);
        var before = Cells(grid);
        var (a, b) = FindSwap(before, makesRun: false);
        Drag(grid, a, b);
        Assert.True(grid.IsResolving());
        // After one moveDuration, piece a sits where b was; that is the outward half of the swap
        // before it comes back.
        Host.Run(before[a.x, a.y].moveDuration);
        Assert.Equal(0f, Vector3.Distance(grid.GetWorldPosition(b.x, b.y), before[a.x, a.y].transform.position), 4);

        Settle(grid);
        // These are arrays of references, so equality means the same piece objects are back in the
        // same cells.
        Assert.Equal(before, Cells(grid));
        Assert.Equal(0f, Vector3.Distance(grid.GetWorldPosition(a.x, a.y), before[a.x, a.y].transform.position), 4);
    }

    [Fact]
    public void ASwapThatMatchesClearsAndRefills()
    {
        var grid = BuildScene();
        Settle(grid);
        var before = Cells(grid);
        var (a, b) = FindSwap(before, makesRun: true);
        Drag(grid, a, b);
        Settle(grid);

        var after = Cells(grid);
        Assert.Equal(36, grid.gridOrigin.childCount);
        Assert.All(after.Cast<Match3Piece>(), p => Assert.NotNull(p));
        Assert.False(HasRun(after));
        // At least one original piece has been destroyed, which Unity reports as null.
        Assert.Contains(before.Cast<Match3Piece>(), p => p == null);
    }
}
