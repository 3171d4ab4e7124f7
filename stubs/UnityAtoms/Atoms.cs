// Stand-in for Unity Atoms (UnityAtoms, UnityAtoms.BaseAtoms): events and the int variable and
// reference the scripts use. Assets are ScriptableObjects; listeners live on each event asset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityAtoms
{
    public abstract class AtomEvent<T> : ScriptableObject
    {
        [NonSerialized] readonly List<Action<T>> m_Listeners = new List<Action<T>>();

        public void Register(Action<T> listener) { if (listener != null) m_Listeners.Add(listener); }
        public void Unregister(Action<T> listener) => m_Listeners.Remove(listener);
        public void Raise(T item) { foreach (var l in m_Listeners.ToArray()) l(item); }
    }
}

namespace UnityAtoms.BaseAtoms
{
    public sealed class IntEvent : UnityAtoms.AtomEvent<int> { }

    // Setting a new value raises Changed with it; setting the same value raises nothing.
    public sealed class IntVariable : ScriptableObject
    {
        [SerializeField] int _value;
        public IntEvent Changed = CreateInstance<IntEvent>();

        public int Value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                if (Changed != null) Changed.Raise(value);
            }
        }
    }

    // Either a constant or a variable's value.
    [Serializable]
    public class IntReference
    {
        public bool UseConstant = true;
        public int Constant;
        public IntVariable Variable;

        public IntReference() { }
        public IntReference(int value) { Constant = value; }
        public IntReference(IntVariable variable) { UseConstant = false; Variable = variable; }

        public int Value
        {
            get => UseConstant || Variable == null ? Constant : Variable.Value;
            set { if (UseConstant || Variable == null) Constant = value; else Variable.Value = value; }
        }
    }
}
