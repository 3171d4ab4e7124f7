// The example: does the host's part for the match-3 scene. It builds the scene in code (a main
// camera, a Match3Grid over a gridOrigin, four piece prefabs), runs frames until the board settles,
// prints it, drags one piece onto a neighbour with the mouse, and prints the board after the cascade.
using System;
using System.Linq;
using Match3;
using StandIn;
using UnityEngine;

static class Example
{
    const string Letters = "RBGA";

    static void Main()
    {
        Host.Reset();
        UnityEngine.Random.InitState(2026);

        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        var camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 6f;
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);

        var prefabs = new Match3Piece[Letters.Length];
        for (int i = 0; i < prefabs.Length; i++)
        {
            var prefab = Host.Prefab("Gem" + Letters[i]);
            prefab.AddComponent<BoxCollider>();
            prefabs[i] = prefab.AddComponent<Match3Piece>();
        }

        var gridOrigin = new GameObject("GridOrigin").transform;
        var grid = new GameObject("Match3Grid").AddComponent<Match3Grid>();
        grid.width = 6;
        grid.height = 6;
        grid.piecePrefabs = prefabs;
        grid.gridOrigin = gridOrigin;
        grid.mainCamera = camera;

        Settle(grid);
        Console.WriteLine("Board after Start:");
        Console.WriteLine(Board(grid, out var cells));

        var (from, to) = FindMatchingSwap(cells);
        Console.WriteLine($"Dragging ({from.x},{from.y}) onto ({to.x},{to.y})");
        Host.MousePosition = camera.WorldToScreenPoint(grid.GetWorldPosition(from.x, from.y));
        Host.Mouse(0, true);
        Host.Frame();
        Host.MousePosition = camera.WorldToScreenPoint(grid.GetWorldPosition(to.x, to.y));
        Host.Mouse(0, false);
        Host.Frame();

        Settle(grid);
        Console.WriteLine("Board after the swap and its cascade:");
        Console.WriteLine(Board(grid, out _));
    }

    static void Settle(Match3Grid grid)
    {
        do Host.Run(0.5f); while (grid.IsResolving());
    }

    // Top row first, as the board is seen; '.' marks an empty cell.
    static string Board(Match3Grid grid, out int[,] cells)
    {
        var c = new int[grid.width, grid.height];
        for (int x = 0; x < grid.width; x++) for (int y = 0; y < grid.height; y++) c[x, y] = -1;
        foreach (var piece in grid.gridOrigin.GetComponentsInChildren<Match3Piece>())
            c[piece.xIndex, piece.yIndex] = piece.pieceType;
        cells = c;
        var rows = Enumerable.Range(0, grid.height).Reverse().Select(y =>
            string.Concat(Enumerable.Range(0, grid.width).Select(x => c[x, y] < 0 ? ". " : Letters[c[x, y]] + " ")));
        return string.Join(Environment.NewLine, rows);
    }

    // The player's part: look for a neighbour swap that lines up three.
    static ((int x, int y), (int x, int y)) FindMatchingSwap(int[,] cells)
    {
        int w = cells.GetLength(0), h = cells.GetLength(1);
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                foreach (var (dx, dy) in new[] { (1, 0), (0, 1) })
                {
                    int x2 = x + dx, y2 = y + dy;
                    if (x2 >= w || y2 >= h) continue;
                    var swapped = (int[,])cells.Clone();
                    (swapped[x, y], swapped[x2, y2]) = (swapped[x2, y2], swapped[x, y]);
                    if (HasRun(swapped)) return ((x, y), (x2, y2));
                }
        throw new InvalidOperationException("no swap makes a match");
    }

    static bool HasRun(int[,] c)
    {
        int w = c.GetLength(0), h = c.GetLength(1);
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
            {
                if (x + 2 < w && c[x, y] == c[x + 1, y] && c[x, y] == c[x + 2, y]) return true;
                if (y + 2 < h && c[x, y] == c[x, y + 1] && c[x, y] == c[x, y + 2]) return true;
            }
        return false;
    }
}
