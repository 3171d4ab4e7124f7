/*
 * Static helpers: a delayed callback run through a coroutine, random points inside a box, on its
 * surface and on a rectangle's perimeter, bounding boxes, per-component vector operations, and 3D
 * noise built from pairs of 2D Perlin samples.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

using Random = UnityEngine.Random;

public static class Utility
{
    public static void SetTimeout(MonoBehaviour mb, Action action, float seconds)
    {
        // The coroutine runs on mb, so deactivating or destroying its GameObject before the delay
        // ends cancels the action.
        mb.StartCoroutine(_SetTimeout(action, seconds));
    }

    static IEnumerator _SetTimeout(Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static Vector3 RandomPointInBounds(Bounds bounds)
    {
        return new Vector3(
            Random.Range(bounds.min.x, bounds.max.x),
            Random.Range(bounds.min.y, bounds.max.y),
            Random.Range(bounds.min.z, bounds.max.z)
        );
    }

    public static Vector3 RandomPointOnBounds(Bounds bounds)
    {
        var x = Random.Range(bounds.min.x, bounds.max.x);
        var y = Random.Range(bounds.min.y, bounds.max.y);
        var z = Random.Range(bounds.min.z, bounds.max.z);

        // Picks a face pair in proportion to area so points spread evenly over the surface: a
        // 1×2×3 box sums to 22, and the two x faces take 12 of it.
        var yz = bounds.size.y * bounds.size.z;
        var xz = bounds.size.x * bounds.size.z;
        var xy = bounds.size.x * bounds.size.y;
        var sum = 2 * (yz + xz + xy);
        float rng = Random.value * sum;
        if (rng < 2 * yz)
        {
            // The chosen axis snaps to its min or max face at random; the other two coordinates
            // stay uniform over that face.
            x = Random.value < 0.5f ? bounds.min.x : bounds.max.x;
        } else if (rng < 2 * yz + 2 * xz)
        {
            y = Random.value < 0.5f ? bounds.min.y : bounds.max.y;
        }
        else
        {
            z = Random.value < 0.5f ? bounds.min.z : bounds.max.z;
        }

        return new Vector3(x, y, z);
    }

    public static Vector2 RandomPointOnRectPerimeter(Rect rect)
    {
        // Walks the perimeter from rect.min: bottom edge rightward, right edge up, top edge
        // leftward from max, left edge down. A 4×2 rect has length 12, and n = 7 lands 1 unit left
        // of max on the top edge.
        var sum = 2 * (rect.width + rect.height);
        var n = Random.Range(0f, sum);
        Vector2 p;
        if (n < rect.width)
        {
            p = rect.min + n * Vector2.right;
        } else if (n < rect.width + rect.height)
        {
            n -= rect.width;
            p = rect.min + rect.width * Vector2.right + n * Vector2.up;
        } else if (n < 2 * rect.width + rect.height)
        {
            n -= rect.width + rect.height;
            p = rect.max - n * Vector2.right;
        } else
        {
            n -= 2 * rect.width + rect.height;
            p = rect.min + (rect.height - n) * Vector2.up;
        }
        return p;
    }

    public static Bounds UnionOfBounds(IEnumerable<Bounds> allBounds)
    {
        Bounds res = default(Bounds);
        // Setting max then min on the default box leaves one spanning from the smallest min to the
        // largest max of all inputs.
        res.max = allBounds.Aggregate(Vector3.negativeInfinity, (Vector3 v, Bounds b) => Vector3.Max(v, b.max));
        res.min = allBounds.Aggregate(Vector3.positiveInfinity, (Vector3 v, Bounds b) => Vector3.Min(v, b.min));
        res.size = Vector3Abs(res.size);
        return res;
    }

    public static Rect BoundingRect(IEnumerable<Vector2> points)
    {
        // Each call enumerates points again, and with no points Min throws
        // InvalidOperationException.
        float minX = points.Min(p => p.x);
        float maxX = points.Max(p => p.x);
        float minY = points.Min(p => p.y);
        float maxY = points.Max(p => p.y);
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    public static Vector3 Vector3Abs(Vector3 v)
    {
        return new Vector3(
            Mathf.Abs(v.x),
            Mathf.Abs(v.y),
            Mathf.Abs(v.z)
        );
    }

    public static Vector3 Vector3Map(Vector3 v, Func<float, float> f)
    {
        return new Vector3(
            f(v.x),
            f(v.y),
            f(v.z)
        );
    }

    /// <summary>
    /// A zero component gives infinity under float division.
    /// </summary>
    public static Vector3 Vector3Inverse(Vector3 v)
    {
        return new Vector3(
            1 / v.x,
            1 / v.y,
            1 / v.z
        );
    }

    /// <summary>
    /// Component-wise division, which undoes Vector3.Scale by the same scale vector.
    /// </summary>
    public static Vector3 Vector3InverseScale(Vector3 v, Vector3 scale)
    {
        return new Vector3(
            v.x / scale.x,
            v.y / scale.y,
            v.z / scale.z
        );
    }

    /// <summary>
    /// The offsets stop the six samples collapsing to one value when x, y and z are equal.
    /// </summary>
    public static float PerlinNoise3D_2(float x, float y, float z)
    {
        y += 1;
        z += 2;
        float xy = _perlin3DFixed(x, y);
        float xz = _perlin3DFixed(x, z);
        float yz = _perlin3DFixed(y, z);
        float yx = _perlin3DFixed(y, x);
        float zx = _perlin3DFixed(z, x);
        float zy = _perlin3DFixed(z, y);

        return xy * xz * yz * yx * zx * zy;
    }

    /// <summary>
    /// Maps a Perlin value p through sin(πp): 1 at p = 0.5 and falling to 0 toward 0 and 1, so the
    /// six-way product above is mostly small.
    /// </summary>
    static float _perlin3DFixed(float a, float b)
    {
        return Mathf.Sin(Mathf.PI * Mathf.PerlinNoise(a, b));
    }

    /// <summary>
    /// Averages six 2D samples over every ordered pair; swapped pairs such as (x, y) and (y, x) are
    /// distinct samples.
    /// </summary>
    public static float PerlinNoise3D(float x, float y, float z)
    {
        float xy = Mathf.PerlinNoise(x, y);
        float xz = Mathf.PerlinNoise(x, z);
        float yz = Mathf.PerlinNoise(y, z);
        float yx = Mathf.PerlinNoise(y, x);
        float zx = Mathf.PerlinNoise(z, x);
        float zy = Mathf.PerlinNoise(z, y);

        return (xy + xz + yz + yx + zx + zy) / 6;
    }
}
