using UnityEngine;

namespace Match3 {
    /// <summary>
    /// Unity <see cref="ParticleSystem.main"/> uses <see cref="ParticleSystem.MainModule.duration"/> for emission length and
    /// the lifetime range for individual particle lifetime. Delayed <see cref="UnityEngine.Object.Destroy(UnityEngine.Object)"/>
    /// should wait until both clear.
    /// </summary>
    public static class Match3ComboJuiceParticles {
        /// <summary>
        /// Returns seconds to wait before destroying a particle object: emission duration plus the
        /// longest particle lifetime plus padding. Example: duration 1, lifetime 0.5 to 0.8,
        /// padding 0.25 gives 2.05.
        /// </summary>
        public static float AutoDestroyDelay(ParticleSystem ps, float paddingSeconds)
        {
            var main = ps.main;
            float life = Mathf.Max(main.startLifetime.constantMin, main.startLifetime.constantMax);
            // A constant-mode lifetime can leave both range ends near zero, so the single constant
            // value is used instead.
            if (life < 0.0001f)
                life = main.startLifetime.constant;
            return main.duration + life + paddingSeconds;
        }
    }
}
