using System;
using System.Collections.Generic;

namespace torrirex.common
{
    /// <summary>
    ///     Hands out independent System.Random streams; Reset(seed)
    ///     recreates streams deterministically from seed.
    /// </summary>
    public class MultiStreamRandomHost : UnityEngine.MonoBehaviour
    {
        private readonly List<int> _saltPerSlot = new List<int>();
        private readonly List<System.Random> _streams = new List<System.Random>();

        private int _masterSeed;
        private bool _receivedReset;
        private readonly Dictionary<int, int> _saltToSlotIndex = new Dictionary<int, int>();

        /// <param name="streamSalt">
        ///     Optional. Same salt → same slot and stream.
        ///     Omit for a fresh slot every call.
        /// </param>
        public RngStream RequestStream(int? streamSalt = null)
        {
            if (streamSalt.HasValue)
            {
                var salt = streamSalt.Value;
                if (_saltToSlotIndex.TryGetValue(salt, out var existing))
                    return new RngStream(this, existing);

                var index = _streams.Count;
                _saltToSlotIndex.Add(salt, index);
                // Salted slots take even offsets and unsalted ones odd, so the two never share a seed.
                var offset = unchecked(salt * 2);
                _saltPerSlot.Add(offset);
                // Before any Reset, a stream is seeded from its offset alone. Reset later reseeds
                // every slot with masterSeed plus the same per-slot value.
                var baseSeed = _receivedReset ? _masterSeed : 0;
                // unchecked lets the sum wrap instead of throwing in checked builds.
                _streams.Add(new System.Random(unchecked(baseSeed + offset)));
                return new RngStream(this, index);
            }

            {
                var index = _streams.Count;
                // Unsalted slots use an odd offset made from their own index.
                var offset = unchecked(index * 2 + 1);
                _saltPerSlot.Add(offset);
                var baseSeed = _receivedReset ? _masterSeed : 0;
                _streams.Add(new System.Random(unchecked(baseSeed + offset)));
                return new RngStream(this, index);
            }
        }

        public void Reset(int masterSeed)
        {
            _masterSeed = masterSeed;
            _receivedReset = true;
            // Existing handles stay valid because only the Random in each slot is replaced; their
            // sequences restart.
            for (var i = 0; i < _streams.Count; i++)
                _streams[i] = new System.Random(unchecked(masterSeed + _saltPerSlot[i]));
        }

        public readonly struct RngStream
        {
            private readonly MultiStreamRandomHost _host;
            private readonly int _index;

            internal RngStream(MultiStreamRandomHost host, int index)
            {
                _host = host;
                _index = index;
            }

            private System.Random Rng
            {
                get
                {
                    var list = _host._streams;
                    // The uint cast rejects negative and too-large indexes in one compare.
                    if ((uint)_index >= (uint)list.Count)
                        throw new ArgumentOutOfRangeException(nameof(_index));
                    return list[_index];
                }
            }

            public float Range(float minInclusive, float maxInclusive)
            {
                // An empty or inverted range returns min without drawing, so the stream does not
                // advance.
                if (maxInclusive <= minInclusive) return minInclusive;
                var sample = Rng.NextDouble();
                // NextDouble is below 1, so results run from min up to, but not reaching, max.
                return (float)(minInclusive + sample * (maxInclusive - minInclusive));
            }

            public int Next(int minInclusive, int maxExclusive)
            {
                // System.Random throws if min exceeds max and returns min when they are equal.
                return Rng.Next(minInclusive, maxExclusive);
            }

            public System.Random BackingRandom => Rng;
        }
    }
}
