/*
 * Tests the match-3 grid's feedback effects (camera shake, accent and pop sounds, pop and accent
 * particles), and also preview generation, clearing, outline colours and rejected drags. Each test
 * builds a seeded scene with BuildScene and lets the opening drop finish with Settle. It then
 * drives input through Drag or calls grid methods directly, and finds the results by searching the
 * scene for objects by name. The first test polls every frame until the grid stops resolving and
 * every accent particle has been destroyed, so it can time particle lifetimes against Time.time.
 */
using System.Collections.Generic;
using System.Linq;
using Match3;
using StandIn;
using UnityEngine;
using Xunit;
using static Match3Tests;

public class Match3JuiceTests
{
    /// <summary>
    /// Lifetime is a two-constant curve (min, max), so the accent assertion below can tell that the
    /// longer bound, not the shorter, sets how long spawned copies live: with 0.2 instead of 0.3
    /// the span would be about 0.95 s and fall outside 1.04–1.08.
    /// </summary>
    static ParticleSystem ParticlePrefab(string name, float duration, float lifeMin, float lifeMax)
    {
        var ps = Host.Prefab(name).AddComponent<ParticleSystem>();
        ps.duration = duration;
        ps.startLifetime = new ParticleSystem.MinMaxCurve(lifeMin, lifeMax);
        return ps;
    }

    [Fact]
    public void AMatchShakesTheCameraAndPlaysAccentsAndParticlesPerWave()
    {
        // Seed 1 with three types cascades over three waves after its first matching swap.
        var grid = BuildScene(types: 3, seed: 1);
        // A threshold of 3 makes even a plain three-piece first wave count as a large burst, which
        // is why accents[0] is the large-burst clip.
        grid.largeBurstAccentThreshold = 3;
        grid.comboAccentParticlesPrefab = ParticlePrefab("Accent", 0.5f, 0.2f, 0.3f);
        foreach (var piece in grid.piecePrefabs)
        {
            // Every piece type shares the same pop particles and a clip named "pop", so pop sounds
            // can be picked out among one-shot sources by clip name alone.
            piece.popParticlesPrefab = ParticlePrefab("Pop", 0.1f, 0.1f, 0.1f);
            piece.destroyClip = AudioClip.Create("pop", 800, 1, 8000, false);
        }
        Settle(grid);
        // Read after settling, so both the shake maximum and the final rest check measure against
        // the camera's resting position.
        var camStart = grid.mainCamera.transform.position;
        var (a, b) = FindSwap(Cells(grid), makesRun: true);
        Drag(grid, a, b);

        var accents = new List<AudioSource>();
        var pops = new List<ParticleSystem>();
        var popSounds = new List<AudioSource>();
        var accentParticles = new Dictionary<ParticleSystem, (float born, float gone)>();
        float shake = 0f;
        // Keeps looping after the cascade ends while any recorded accent particle still has gone =
        // -1, that is, has not yet been destroyed.
        while (grid.IsResolving() || accentParticles.Values.Any(v => v.gone < 0f))
        {
            Host.Frame();
            // Only the largest offset seen on any frame is kept, because the camera is back at its
            // start by the end of the loop.
            shake = Mathf.Max(shake, Vector3.Distance(camStart, grid.mainCamera.transform.position));
            foreach (var s in Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            {
                // Each source is added once, in order of first sighting; the accents[0] and
                // accents[1] asserts depend on that order.
                if (s.name == "_ComboAccentOneShot" && !accents.Contains(s)) accents.Add(s);
                if (s.name == "One shot audio" && s.clip.name == "pop" && !popSounds.Contains(s)) popSounds.Add(s);
            }
            foreach (var ps in Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None))
            {
                // Birth time is the first frame the clone is found; -1 marks it as still alive.
                if (ps.name == "Accent(Clone)" && !accentParticles.ContainsKey(ps)) accentParticles[ps] = (Time.time, -1f);
                if (ps.name == "Pop(Clone)" && !pops.Contains(ps)) pops.Add(ps);
            }
            // A destroyed Unity object compares equal to null through Unity's overloaded ==, yet
            // the same reference still works as a dictionary key, so the first frame it reads as
            // null is stored as its death time.
            foreach (var ps in accentParticles.Keys.ToList())
                if (ps == null && accentParticles[ps].gone < 0f) accentParticles[ps] = (accentParticles[ps].born, Time.time);
        }

        // 0.01 units rules out float noise as "shake"; the camera must then be back at its start
        // to 4 decimals.
        Assert.True(shake > 0.01f);
        Assert.Equal(0f, Vector3.Distance(camStart, grid.mainCamera.transform.position), 4);
        // Wave 1: the large burst only; the chain accent joins from wave 2, its pitch falling after.
        Assert.Equal("LargeBurstAccent", accents[0].clip.name);
        Assert.Equal(1f, accents[0].pitch);
        Assert.Equal("ComboChainAccent", accents[1].clip.name);
        Assert.Equal(1f, accents[1].pitch);
        Assert.Contains(accents.Skip(2), s => s.clip.name == "ComboChainAccent" && s.pitch < 1f);
        // Accent particles live for duration + longest lifetime + padding: 0.5 + 0.3 + 0.25.
        Assert.All(accentParticles.Values, v => Assert.InRange(v.gone - v.born, 1.04f, 1.08f));
        // Pops are scaled and voiced per wave: 1 and 0.91 for a plain first wave, bigger later.
        Assert.Equal(1f, pops[0].transform.localScale.x, 3);
        // At least one later-wave pop must grow past 1.1; the exact growth per wave is left open.
        Assert.True(pops.Max(p => p.transform.localScale.x) > 1.1f);
        Assert.Equal(0.91f, popSounds[0].volume, 3);
    }

    [Fact]
    public void PreviewFillsOutsideTheGridAndClearGridEmptiesTheOrigin()
    {
        var grid = BuildScene();
        Settle(grid);
        grid.GeneratePreviewGrid();
        Host.Frame();
        var names = grid.gridOrigin.Cast<Transform>().Select(t => t.name).ToList();
        // 36 children on a 6 × 6 grid means the preview took the place of the 36 settled pieces;
        // keeping them as well would give 72.
        Assert.Equal(36, names.Count);
        Assert.Contains("Preview_5_0", names);
        var preview = grid.gridOrigin.Cast<Transform>().First(t => t.name == "Preview_5_0");
        // Each preview object sits exactly at the world position of the cell its name gives, here
        // the last column of the first row.
        Assert.Equal(0f, Vector3.Distance(grid.GetWorldPosition(5, 0), preview.position), 4);
        // The grid holds no pieces now, so a swap has nothing to move.
        grid.SwapPieces(0, 0, 1, 0);
        Assert.False(grid.IsResolving());

        // The frame after ClearGrid lets any deferred destruction finish before childCount is
        // read.
        grid.ClearGrid();
        Host.Frame();
        Assert.Equal(0, grid.gridOrigin.childCount);
    }

    [Fact]
    public void OutlineColoursFollowThePieceType()
    {
        // Types 0–3 each have their own tint at alpha 0.34; type 4 is white at the lower alpha of
        // 0.28.
        Assert.Equal(new Color(1f, 0.42f, 0.42f, 0.34f), Match3GemPalette.OutlineColorForPieceType(0));
        Assert.Equal(new Color(0.42f, 0.62f, 1f, 0.34f), Match3GemPalette.OutlineColorForPieceType(1));
        Assert.Equal(new Color(0.48f, 0.95f, 0.52f, 0.34f), Match3GemPalette.OutlineColorForPieceType(2));
        Assert.Equal(new Color(1f, 0.72f, 0.38f, 0.34f), Match3GemPalette.OutlineColorForPieceType(3));
        Assert.Equal(new Color(1f, 1f, 1f, 0.28f), Match3GemPalette.OutlineColorForPieceType(4));
    }

    [Fact]
    public void DragsOntoNoNeighbourOffTheBoardOrWhileResolvingSwapNothing()
    {
        var grid = BuildScene();
        // 8000 samples at 800 Hz make a 10 s clip, long enough to still be playing when checked
        // after Settle.
        grid.failedSwapClip = AudioClip.Create("fail", 8000, 1, 800, false);
        Settle(grid);
        var before = Cells(grid);
        // A diagonal neighbour is not adjacent, so the drag is rejected.
        Drag(grid, (2, 2), (3, 3));
        // Two cells apart is not a neighbour either.
        Drag(grid, (2, 2), (4, 2));
        // x = 6 lies off the 6-wide board, whose indices run 0–5.
        Drag(grid, (5, 0), (6, 0));
        Assert.False(grid.IsResolving());

        // This neighbour swap makes no run, so it is carried out, comes back, and plays the
        // failed-swap clip.
        var (a, b) = FindSwap(before, makesRun: false);
        Drag(grid, a, b);
        // Seed 1: this swap matches, with or without (a, b) swapped, and leaves a and b alone.
        var (c, d) = FindSwap(before, makesRun: true);
        // The grid is still resolving the previous swap, so this matching drag is ignored and the
        // board settles back to before.
        Drag(grid, c, d);
        Settle(grid);
        Assert.Equal(before, Cells(grid));
        // Exactly one failed-swap sound is playing, from the non-matching swap; the ignored drag
        // added none.
        Assert.Single(Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None), s => s.clip == grid.failedSwapClip && s.isPlaying);
    }
}
