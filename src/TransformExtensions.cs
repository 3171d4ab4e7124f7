/*
 * Extension methods on Transform: an approximate world-space box for local bounds, setting scale
 * by briefly detaching from the parent, and a name search plus early-exit visitors over the child
 * hierarchy, breadth-first or depth-first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

internal static class TransformExtensions
{
    [Obsolete("Don't use this - not accurate")]
    public static Bounds TransformBounds(this Transform t, Bounds b)
    {
        var center = t.TransformPoint(b.center);
        var ext = b.extents;

        // Each local half-extent axis is mapped to world space, and the world half-extent per axis
        // is the sum of the three absolute components; a 45° turn about Y makes a unit cube's x
        // half-extent about 1.41.
        var axisX = t.TransformVector(ext.x, 0, 0);
        var axisY = t.TransformVector(0, ext.y, 0);
        var axisZ = t.TransformVector(0, 0, ext.z);

        ext = new Vector3(
            Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x),
            Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y),
            Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z)
        );
        return new Bounds(center, ext * 2f);
    }

    public static void SetLossyScale(this Transform t, Vector3 scale)
    {
        // With no parent, localScale equals world scale; setting parent back keeps the world
        // transform, so this scale becomes the lossy scale under the old parent.
        var tmp = t.parent;
        t.parent = null;
        t.localScale = scale;
        t.parent = tmp;
    }

    public static Transform FindDeep(this Transform aParent, string aName)
    {
        // Breadth-first, so the match nearest the top wins; the start transform is tested first
        // and null means no match.
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(aParent);
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            if (c.name == aName)
            {
                return c;
            }
                
            foreach(Transform t in c)
            {
                queue.Enqueue(t);
            }
        }
        return null;
    }

    /// <summary>
    /// Depth-first, each parent before its children; stops as soon as action returns true and
    /// reports whether it ever did.
    /// </summary>
    public static bool ApplyDFS(this Transform t, Func<Transform, bool> action)
    {
        if (action(t))
        {
            return true;
        }
        foreach(Transform tf in t)
        {
            if (tf.ApplyDFS(action))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same contract as ApplyDFS, but level by level through a queue.
    /// </summary>
    public static bool ApplyBFS(this Transform t, Func<Transform, bool> action)
    {
        Queue<Transform> queue = new Queue<Transform>();
        queue.Enqueue(t);
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            if (action(c))
            {
                return true;
            }
            foreach (Transform tf in c)
            {
                queue.Enqueue(tf);
            }
        }
        return false;
    }
}
