using System;
using UnityEngine;

/// <summary>
/// Something that needs preparing (such as loading a video) before it is shown. onPrepareComplete
/// runs once the preparation has finished.
/// </summary>
public abstract class Preparable : MonoBehaviour
{
    public abstract void Prepare(Action onPrepareComplete);
}
